/*
 * Turns a rowaug call back into text of the form AugmentString(first;second). ReadInitialInfo
 * checks a two-byte tag and returns 2. AddChild then fills exactly two child slots, and IsDone
 * becomes true once the second slot is set.
 */
using System;
using System.Text;

namespace Tokenizer68k
{
	/// <summary>
	/// DetokenBase class to handle the rowaug function. Could be done generically
	/// in FunctionDictionary, but better performance this way.
	/// </summary>
	public class DetokenRowaug : DetokenBase
	{
		protected DetokenBase	_child1;
		protected DetokenBase	_child2;

		protected static string strAugment;
		public static string AugmentString
		{
			get
			{
				return strAugment;
			}
			set
			{
				strAugment = value;
			}
		}

		public DetokenRowaug()
		{
			_child1 = null;
			_child2 = null;
		}

		public override void AddChild(DetokenBase child)
		{
			// Children are taken in arrival order, and a third one throws.
			if (_child1 == null)
				_child1 = child;
			else if (_child2 == null)
				_child2 = child;
			else
				throw new Exception("DetokenRowaug can't accept more children");
		}

		public override bool IsDone(byte nextTag)
		{
			if (_child2 == null)
				return false;
			else
				return true;
		}

		public override Int32 PrecedenceLevel
		{
			get
			{
				// The level is a constant and does not depend on the children.
				return 2;
			}
		}

		public override int ReadInitialInfo(byte[] bArray, int nPosition)
		{
			// verify that it's rowaug
			if ((byte)CommandTags.ROWAUG_TAG != bArray[nPosition])
				throw new Exception("Couldn't verify rowaug tag");
			nPosition--;
			// The byte before ROWAUG_TAG must equal 0x35, or the tag is rejected.
			if (0x35 != bArray[nPosition])
				throw new Exception("Couldn't verify rowaug tag");

			return 2;
		}

		public override void OutputToken(StringBuilder sb)
		{
			sb.Append(AugmentString);
			sb.Append(Globals._cLeftParen);
			_child1.OutputToken(sb);
			// The two operands are separated by a semicolon, not a comma.
			sb.Append(Globals._cSemicolon);
			_child2.OutputToken(sb);
			sb.Append(Globals._cRightParen);
		}
	}
}
