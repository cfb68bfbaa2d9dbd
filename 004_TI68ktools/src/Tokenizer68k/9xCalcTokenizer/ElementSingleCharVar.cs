/*
 * Turns a lowercase letter into its one-byte variable tag, the reverse of DetokenSingleCharVar's
 * mapping, and writes that single byte.
 */
using System;
using Utility68k;

namespace Tokenizer68k
{
	/// <summary>
	/// Summary description for ElementSingleCharVar.
	/// </summary>
	public class ElementSingleCharVar: ElementVariable
	{
		
		protected byte    _tokenValue;
		protected char    _charValue;
		// construct based on user input
		public ElementSingleCharVar(char variableName)
		{
			// Only 'a' to 'z' are accepted; uppercase letters and other characters throw.
			if(variableName < 'a' || variableName > 'z')
				throw new Exception("Invalid character provided for ElementSingleCharVar");

			short charShorted = (short)variableName;
			// Letters r to z map to tags 2 to 10 ('r' gives 2, 'z' gives 10), and letters a to q
			// map to 11 to 27 ('a' gives 11, 'q' gives 27).
			if(charShorted >= (short)'r')
				_tokenValue = (byte)((charShorted - (short)'r') + DetokenSingleCharVar.MIN_SINGLECHARVAR);
			else
				_tokenValue = (byte)((charShorted - (short)'a') + DetokenSingleCharVar.Z_SINGLECHARVAR + 1);
			_charValue = variableName;
		}

		public override uint Length {
			get {
				return 1; //always 1 for this type of variable
			}
		}


		public override void WriteElement(byte[] buffer, uint nStartPosition)
		{
			buffer[nStartPosition] = _tokenValue;
		}

		public override string ToString()
		{
			return new string(_charValue, 1);
		}

	}
}
