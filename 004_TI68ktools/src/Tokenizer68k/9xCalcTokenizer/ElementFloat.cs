using System;
using Utility68k;

namespace Tokenizer68k
{
	/// <summary>
	/// Summary description for ElementFloat.
	/// </summary>
	public class ElementFloat: ElementBase
	{
		protected double _value;

		public override uint Length {
			get
			{
				return 10;
			}
		}
		public ElementFloat(double number)
		{
			_value = number;
		}

		public override void WriteElement(byte[] buffer, uint nStartPosition)
		{
			uint nPos = nStartPosition;
			buffer[nPos] = 35;
			nPos --;
			byte[] bcdBytes = new byte[9];

			//will fill the rest of the buffer with the BCD encoding of the number
			BCD_Number.WriteValueToBuffer(_value, bcdBytes);
			
			//now copy it to the output
			nPos -= 9;
			Array.Copy(bcdBytes, 0, buffer,  nPos + 1, 9);
			
		}

		public override string ToString()
		{
			return _value.ToString();
		}

		public double Value{
			get{
				return _value;
			}
		}
	}
}
