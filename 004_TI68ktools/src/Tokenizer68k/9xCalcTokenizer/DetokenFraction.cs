/*
 * Reads a tag-33 fraction token into two unsigned integers and prints them as numerator,
 * DivideString, denominator. The token is read downward from the tag: a numerator byte count, the
 * numerator bytes, a denominator byte count, then the denominator bytes.
 */
using System;
using System.Text;

namespace Tokenizer68k
{
	/// <summary>
	/// Summary description for DetokenFraction.
	/// </summary>
	public class DetokenFraction: DetokenBase
	{

		#region Members
		protected ulong _numeratorValue;
		protected ulong _denominatorValue;

		private static string strDivide;

		#endregion

		#region Public Properties
		public static string DivideString
		{
			get
			{
				return strDivide;
			}
			set
			{
				strDivide = value;
			}
		}

		#endregion

		public DetokenFraction()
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
				return 80;
			}
		}
		public override int ReadInitialInfo(byte[] bArray, int nPosition)
		{
			if(bArray[nPosition] != 33)
				throw new Exception("DetokenFraction read invalid tag");

			nPosition--;
			int nNumeratorSize = bArray[nPosition];
			nPosition--;

			_numeratorValue = 0;
			// The first byte read, the one at the highest index, ends up most significant; with a
			// size above 8, the earliest bytes are shifted out of the ulong.
			for(int i = 0; i < nNumeratorSize; i++)
			{
				_numeratorValue <<= 8;
				_numeratorValue += bArray[nPosition];
				nPosition --;
			}

			int nDenominatorSize = bArray[nPosition];
			nPosition--;
			_denominatorValue = 0;
			for(int i = 0; i < nDenominatorSize; i++)
			{
				_denominatorValue <<= 8;
				_denominatorValue += bArray[nPosition];
				nPosition --;
			}

			// Example: 33, 1, 3, 1, 4 read downward gives 3/4 and returns 2+1+1+1 = 5, counting
			// the tag, both size bytes and both value bytes.
			return 2 + nNumeratorSize + 1 + nDenominatorSize;
		}

		public override void OutputToken(StringBuilder sb)
		{
			sb.Append(_numeratorValue);
			sb.Append(DivideString);
			sb.Append(_denominatorValue);
		}
		#endregion
	}
}
