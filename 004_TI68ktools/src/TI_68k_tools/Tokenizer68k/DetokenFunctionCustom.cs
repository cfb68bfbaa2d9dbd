using System;
using System.Collections;
using System.Text;

using TIFunctionDictionary;

namespace Tokenizer68k
{
	/// <summary>
	/// DetokenBase class that writes User Functions as string names. Tag is 218, then the
	///	function name and its parameters, up to the closing right paren.
	/// </summary>
	public class DetokenFunctionCustom : DetokenBase
	{
		protected ArrayList			_children;
		protected DetokenBase		_name;

		public DetokenFunctionCustom()
		{
			_children = new ArrayList(3);
			_name = null;
		}

		public override bool IsEatingLastTag
		{
			get
			{
				return true;	// we're eating the right paren here!!
			}
		}

		public override int ReadInitialInfo(byte[] bArray, int nPosition)
		{
			// verify that it's a custom function
			if ( ((byte)CommandTags.CUSTOM_FUNCTION_TAG) != bArray[nPosition])
				throw new Exception("Couldn't verify User Function tag");
			return 1;
		}

		public override void AddChild(DetokenBase child)
		{
			if (_name == null)
				_name = child;
			else
				_children.Add(child);
		}

		public override bool IsDone(byte nextTag)
		{
			// if the next tag is a RIGHT_PAREN_TAG, we're done
			if ( ((byte)CommandTags.RIGHT_PAREN_TAG) == nextTag)
				return true;
			return false;
		}

		public override void OutputToken(StringBuilder sb)
		{
			_name.OutputToken(sb);
			sb.Append(Globals._cLeftParen);
			if (_children.Count > 0)
			{
				((DetokenBase)_children[0]).OutputToken(sb);
				for (int i = 1; i < _children.Count; i++)
				{
					sb.Append(Globals._cComma);
					((DetokenBase)_children[i]).OutputToken(sb);
				}
			}
			sb.Append(Globals._cRightParen);
		}
	}
}
