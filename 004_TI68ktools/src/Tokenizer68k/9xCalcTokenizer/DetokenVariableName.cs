/*
 * Reads a variable name stored as a zero tag with the name bytes below it, up to the next zero
 * byte. The bytes are converted to PC text for output.
 */
using System;
using System.Text;
using TITokensAndFonts;

namespace Tokenizer68k
{
	/// <summary>
	/// Summary description for DetokenVariableName.
	/// </summary>
	public class DetokenVariableName: DetokenBase
	{
		protected string _varName;
		public DetokenVariableName()
		{
		}


		public override int ReadInitialInfo(byte[] bArray, int nPosition)
		{
			if(bArray[nPosition] != 0)
				throw new Exception("DetokenVariableName read bad initial tag");
			int nCount = 0;

			//count the length
			while(nPosition - 1 - nCount >= 0)
			{
				if(bArray[nPosition-1-nCount] == 0)
					break;
				nCount++;
			}

			//convert to string
			byte[] nameBytes = new byte[nCount];
			
			Array.Copy(bArray, (nPosition - nCount), nameBytes, 0, nCount);
			_varName = TokensAndFonts.ConvertInternalToPC(nameBytes, 0, nCount, TIInternalCharacterSet.ARGOS_V1, TIPCFont.FONTID_FULL_CHARACTER);
			// The name spans nPosition-nCount up to nPosition-1; the return counts both zeros plus
			// the name.
			return 2 + nCount;
		}
		public override void OutputToken(StringBuilder sb)
		{
			sb.Append(_varName);
		}
	}
}
