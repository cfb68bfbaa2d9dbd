/*
 * Holds a variable name as bytes and writes it between two zero bytes: the upper zero at the start
 * position, the name below in ascending order, then the lower zero. DetokenVariableName reads this
 * back.
 */
using System;
using System.Text;

namespace Tokenizer68k
{
	/// <summary>
	/// Summary description for ElementVariableName.
	/// </summary>
	public class ElementVariableName : ElementVariable
	{
		protected byte[] _bytes;
		protected string _strName;

		public ElementVariableName(byte []nameBytes)
		{
			_bytes = nameBytes; //should be ASCII
			StringBuilder b = new StringBuilder();
			for(int i = 0; i < _bytes.Length; i++)
			{
				// Each byte becomes the char with the same code value; no character-set conversion
				// is applied.
				b.Append((char)_bytes[i]);
			}
			_strName = b.ToString();
		}

		public override uint Length {
			get {
				return (uint)(_bytes.Length + 2);
			}
		}

		public override void  WriteElement(byte []buffer, uint nStartPosition)
		{
			buffer[nStartPosition] = 0;//element var
			nStartPosition--;
			// Example: a 3-byte name at start 10 puts zeros at 10 and 6 and the name at 7 to 9.
			Array.Copy(_bytes, 0, buffer, nStartPosition-_bytes.Length+1, _bytes.Length);
			nStartPosition-=(uint)_bytes.Length;
			buffer[nStartPosition] = 0;
		}


		public override string ToString()
		{
			return _strName;
		}
	
	}
}
