/*
 * Reads a tag-45 string token and prints it in double quotes. Below the tag come a zero byte, the
 * text bytes in ascending order and another zero, the layout ElementString writes.
 */
using System;
using System.Text;
using TITokensAndFonts;

namespace Tokenizer68k
{
	/// <summary>
	/// Summary description for DetokenString.
	/// </summary>
	public class DetokenString: DetokenBase
	{

		private string _strValue;

		public DetokenString()
		{
		}

		#region Public Interface

		public override int ReadInitialInfo(byte[] bArray, int nPosition)
		{
			if(bArray[nPosition] != 45)
				throw new Exception("Couldn't verify string tag");
			
			nPosition--;
			if(bArray[nPosition] != 0x00)
				throw new Exception("Couldn't verify string data");
			nPosition--;
			//else, begin the transfer
			//get the length
			int nLength = 0;
			// The scan runs downward to the next zero; for an empty string it stops at once with
			// length 0.
			while(bArray[nPosition] != 0)
			{
				nPosition --;
				nLength++;
			}

			//build the string
			nPosition++;
			
			// The scan stopped on the zero below the text, so the position was moved up one to the
			// first text byte. Example: with the tag at 10 and the text at 7 and 8, the copy
			// starts at 7.
			byte[] nameBytes = new byte[nLength];
			Array.Copy(bArray, nPosition, nameBytes, 0, nLength);
			_strValue = TokensAndFonts.ConvertInternalToPC(nameBytes, 0, nLength, TIInternalCharacterSet.ARGOS_V1, TIPCFont.FONTID_FULL_CHARACTER);
						
			// The text is counted by the converted string's length.
			return 2 + _strValue.Length + 1; // ["] strValue ["]
		}
		public override void OutputToken(StringBuilder sb)
		{
			sb.Append("\"");
			sb.Append(_strValue);
			sb.Append("\"");
		}

		#endregion
	}
}
