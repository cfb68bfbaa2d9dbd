/*
 * Reads a tag-31 integer laid out as ElementNonNegativeInt writes it: the tag, a byte count, then
 * that many value bytes below. The bytes go to BigInt, whose decimal string is kept for output.
 */
using System;
using System.Text;
using Utility68k;

namespace Tokenizer68k
{
	/// <summary>
	/// Summary description for DetokenNonNegativeInt.
	/// </summary>
	public class DetokenNonNegativeInt: DetokenBase
	{
		#region Members
		protected string _value;
		#endregion

		public DetokenNonNegativeInt()
		{
		}


		#region Public Interface
		public override bool IsDone(byte nextTag)
		{
			return true;
		}

		public override int PrecedenceLevel
		{
			get
			{
				// With level 0, the value is wrapped only by an operator whose own level is below
				// 0.
				return 0;
			}
		}
		public override int ReadInitialInfo(byte[] bArray, int nPosition)
		{
			if(bArray[nPosition] != 31)
				throw new Exception("DetokenNonNegativeInt read invalid tag");

			nPosition--;
			int nLength = bArray[nPosition];
			nPosition--;
			BigInt number = new BigInt(bArray, nPosition-nLength+1, nLength, false);
			_value = number.ToString();

			return 2+nLength;
		}

		public override void OutputToken(StringBuilder sb)
		{
			sb.Append(_value);
		}
		#endregion
	}
}
