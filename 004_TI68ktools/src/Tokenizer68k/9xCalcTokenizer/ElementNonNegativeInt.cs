/*
 * Holds a non-negative integer parsed from decimal digits. It writes tag 31, a byte count, then
 * the BigInt's binary bytes, ending directly below the count byte. DetokenNonNegativeInt reads the
 * same layout.
 */
using System;

using Utility68k;

namespace Tokenizer68k
{
	/// <summary>
	/// Summary description for ElementNonNegativeInt.
	/// </summary>
	public class ElementNonNegativeInt: ElementBase
	{
		protected BigInt        _bigValue;
		protected uint          _length;
		protected byte[]        _binaryValue;

		public override uint Length {
			get
			{
				return _length;
			}
		}

		public override void WriteElement(byte[] buffer, uint nStartPosition)
		{
			uint     nCurrentPosition = nStartPosition;

			buffer[nCurrentPosition] = 31;
			nCurrentPosition--;
			// The byte cast keeps only the low 8 bits of the length.
			buffer[nCurrentPosition] = (byte)_binaryValue.Length;
			nCurrentPosition--;

			// The bytes fill nCurrentPosition-len+1 up to nCurrentPosition, in array order.
			Array.Copy(_binaryValue, 0, buffer, nCurrentPosition - _binaryValue.Length + 1, _binaryValue.Length);

		}

		public ElementNonNegativeInt(string strDigits)
		{
			_bigValue = new BigInt(strDigits);
			_binaryValue = _bigValue.BinaryValue;

			_length = (uint)_binaryValue.Length;
			_length += 2;
		}

		public override string ToString()
		{
			return _bigValue.ToString();
		}

		public uint Value
		{
			get
			{
				string str = ToString();
				// Anything longer than 9 characters returns 999999999 without parsing, so
				// "1234567890" yields 999999999; 9 digits always fit a uint.
				if(str.Length > 9)
					return 999999999;

				return uint.Parse(ToString());
			}
		}
	}
}
