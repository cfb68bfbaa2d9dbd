/*
 * Wraps the one child that follows a tag-240 token and prints only that child's text, so the tag
 * itself leaves no mark in the output.
 */
using System;
using System.Text;

namespace Tokenizer68k
{
	/// <summary>
	/// Summary description for DetokenLocalVariable.
	/// </summary>
	public class DetokenLocalVariable: DetokenBase
	{


		protected   DetokenBase _child;
		public DetokenLocalVariable()
		{
			_child = null;
		}
		public override void AddChild(DetokenBase child)
		{
			if(_child != null)
				throw new Exception("DetokenLocalVariable already has a child");
			_child = child;
		}


		/// <summary>
		/// Done as soon as the single child arrives. OutputToken dereferences _child, so it must
		/// not run before AddChild.
		/// </summary>
		public override bool IsDone(byte nextTag)
		{
			if(_child != null)
				return true;
			else
				return false;
		}
		public override int ReadInitialInfo(byte[] bArray, int nPosition)
		{
			if(bArray[nPosition] != 240)
				throw new Exception("DetokenVariableName read bad initial tag");
			return 1;
		}
		public override void OutputToken(StringBuilder sb)
		{
			_child.OutputToken(sb);
		}
	
	}
}
