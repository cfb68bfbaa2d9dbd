/*
 * Wraps one element between a lead byte 0xdc followed by three zero bytes, and a trailing 0xe9.
 */
using System;

namespace Tokenizer68k
{
	public class ElementUserDefined : ElementBase
	{
        protected UInt32 _nLength;
        protected ElementBase _encapsulatedElement;

		public ElementUserDefined(ElementBase encapsulatedElement)
		{
            _encapsulatedElement = encapsulatedElement;
            _nLength = _encapsulatedElement.Length + 5; // user function def +3 bytes, + trailer
		}

		public override UInt32 Length
		{
			get { return _nLength; }
		}

		/// <summary>
		/// Writes downward, so a 6-byte inner element gives 11 bytes in total, with 0xe9 at
		/// nStartPosition - 10.
		/// </summary>
		public override void WriteElement(byte[] buffer, UInt32 nStartPosition)
		{
			buffer[nStartPosition] = 0xdc;
			nStartPosition--;
			buffer[nStartPosition] = 0;
			nStartPosition--;
			buffer[nStartPosition] = 0;
			nStartPosition--;
			buffer[nStartPosition] = 0;
			nStartPosition--;
            _encapsulatedElement.WriteElement(buffer, nStartPosition);
            nStartPosition -= _encapsulatedElement.Length;
			buffer[nStartPosition] = 0xe9;
			nStartPosition--;
		}
	}
}
