/*
 * Reads a tag-32 integer whose digits are stored as a byte count followed by that many bytes below
 * it. It prints NegationString before the digits, and the digits are turned into a string once,
 * when read.
 */
using System;
using System.Text;
using Utility68k;

namespace Tokenizer68k
{
	/// <summary>
	/// Summary description for DetokenNegativeInt.
	/// </summary>
	public class DetokenNegativeInt: DetokenBase
	{
		#region Members
		protected string _value;
		private   static string strNegation;
		#endregion

		#region Public Properties
		public static string NegationString
		{
			get
			{
				return strNegation;
			}
			set
			{
				strNegation = value;
			}
		}


		#endregion

		public DetokenNegativeInt()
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
				// At level 60, an operator with a lower level wraps this value in parentheses.
				return 60;
			}
		}
		public override int ReadInitialInfo(byte[] bArray, int nPosition)
		{
			if(bArray[nPosition] != 32)
				throw new Exception("DetokenNegativeInt read invalid tag");

			nPosition--;
			int nLength = bArray[nPosition];
			nPosition--;

			// The nLength bytes end directly below the count byte, so they start at
			// nPosition-nLength+1. The return counts the tag, the count byte and the data.
			BigInt number = new BigInt(bArray, nPosition-nLength+1, nLength, false);
			_value = number.ToString();

			return 2+nLength;
		}

		public override void OutputToken(StringBuilder sb)
		{
			sb.Append(NegationString);
			sb.Append(_value);
		}

		#endregion
	}
}
