/*
 * Turns a While header back into text: the While keyword, a space and one condition child.
 * ReadInitialInfo checks the two-byte tag pair and returns 2. AddChild accepts only one condition,
 * and IsDone turns true as soon as that condition exists.
 */
using System;
using System.Text;

using TITokensAndFonts;
namespace Tokenizer68k
{
	/// <summary>
	/// Detokenizes the "While" loop construct in the TI-68k command line. Takes a single
	/// parameter of a loop condition.
	/// </summary>
	public class DetokenWhileLoop : DetokenBase
	{
		protected DetokenBase _condition;

		protected static string strWhile;
		public static string WhileString
		{
			get
			{
				return strWhile;
			}
			set
			{
				strWhile = value;
			}
		}
		/// <summary>
		/// EndWhileString is static so that DetokenEndWhile, which reads no condition, can write
		/// the closing keyword.
		/// </summary>
		protected static string strEndWhile;
		public static string EndWhileString
		{
			get
			{
				return strEndWhile;
			}
			set
			{
				strEndWhile = value;
			}
		}

		public DetokenWhileLoop()
		{
			_condition = null;
		}

		public override bool IsDone(byte nextTag)
		{
			// Completion does not depend on nextTag, only on whether the single condition has
			// arrived.
			if (_condition != null)
				return true;
			else
				return false;
		}

		public override void AddChild(DetokenBase child)
		{
			if (_condition != null)
				throw new Exception("DetokenWhileLoop already has a condition set");
			_condition = child;
		}

		public override int ReadInitialInfo(byte[] bArray, int nPosition)
		{
			if (bArray[nPosition] != (byte)CommandTags.IF_STATEMENT_TAG)
				throw new Exception("Couldn't verify While tag");
			--nPosition;
			if ((byte)CommandTags.WHILE_LOOP_TAG != bArray[nPosition])
				throw new Exception("Couldn't verify While tag");

			return 2; // read 2 tags
		}

		public override void OutputToken(StringBuilder sb)
		{
			sb.Append(WhileString);
			sb.Append(Globals._cSpace);
			_condition.OutputToken(sb);
		}
	}
}
