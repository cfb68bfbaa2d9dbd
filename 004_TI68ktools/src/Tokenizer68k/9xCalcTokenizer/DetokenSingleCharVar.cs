/*
 * Maps a one-byte variable tag to a lowercase letter and prints it. Tags 2 to 10 give r to z, and
 * tags 11 to 27 give a to q; ElementSingleCharVar does the reverse mapping.
 */
using System;
using System.Text;

namespace Tokenizer68k
{
	/// <summary>
	/// Summary description for DetokenSingleCharVar.
	/// </summary>
	public class DetokenSingleCharVar: DetokenBase
	{
		#region Constants
		
		public const int MIN_SINGLECHARVAR = 2;
		public const int MAX_SINGLECHARVAR = 27;
		public const int Z_SINGLECHARVAR   = 10;

		#endregion

		protected char _varName;

		public DetokenSingleCharVar()
		{
		}

		protected void Create(byte tag)
		{
			// Tags outside 2..27 throw. ReadInitialInfo makes no other check, so this is the only
			// validation.
			if(tag < DetokenSingleCharVar.MIN_SINGLECHARVAR || tag > DetokenSingleCharVar.MAX_SINGLECHARVAR)
			{
				throw new Exception("Invalid tag value given to DetokenSingleCharVar");
			}
			else if(tag <= DetokenSingleCharVar.Z_SINGLECHARVAR)
			{
                _varName = 'z';
                // This counts back from 'z': tag 10 gives 'z', and tag 2 gives 'z' minus 8, which
                // is 'r'.
                _varName -= (char)(DetokenSingleCharVar.Z_SINGLECHARVAR - tag);
			}
			else
			{
                _varName = 'a';
                // Tag 11 gives 'a', and tag 27 gives 'a' plus 16, which is 'q'.
                _varName += (char)(tag - DetokenSingleCharVar.Z_SINGLECHARVAR - 1);
			}
		}

		#region Public Interface

		public override int ReadInitialInfo(byte[] bArray, int nPosition)
		{
			byte nTag;
			nTag = bArray[nPosition];
			Create(nTag);

			return 1;
		}

		public override void OutputToken(StringBuilder sb)
		{
			sb.Append(_varName);
		}

		#endregion
		
	}
}
