/*
 * Builds the byte form of a try construct. ElementTry writes an indent byte, 0xe4 and 0x1f, a
 * separator and an ElementTryEndBlock. That end block holds the guarded code followed by either a
 * bare ElementEndTry (indent, 0xe4, 0x14) or an ElementTryElse. ElementTryElse adds its own
 * indent, 0xe4, 0x87, a separator and code before the closing ElementEndTry. Lengths are computed
 * on each read rather than cached.
 */
using System;

namespace Tokenizer68k
{
    public class ElementTry : ElementBase
    {
        protected ElementBase _block;
		protected int _nIndentAmount;
		protected ElementSeparator _separator;

		public ElementTry(int indentAmount, ElementSeparator separator, ElementTryEndBlock block)
        {
			_nIndentAmount = indentAmount;
			_separator = separator;
            _block = block;
        }

		public override UInt32 Length
		{
			// For example, a 1-byte separator and an end block holding 8 bytes of code plus a
			// 3-byte end give 3+1+11 = 15.
			get { return (3 + (UInt32)_separator.Length + (UInt32)_block.Length); }
		}

		public override void WriteElement(byte[] buffer, UInt32 nStartPosition)
		{
			buffer[nStartPosition] = (byte)_nIndentAmount;
			nStartPosition--;
			buffer[nStartPosition] = 0xe4;
			nStartPosition--;
			buffer[nStartPosition] = 0x1f;
			nStartPosition--;

			_separator.WriteElement(buffer,nStartPosition);
			nStartPosition -= _separator.Length;

			_block.WriteElement(buffer, nStartPosition);
        }
    }

    public class ElementTryEndBlock : ElementBase
    {
        protected ElementBase _code;
        protected ElementBase _finally;

        /// <summary>
        /// The two constructors accept only the two allowed endings.
        /// </summary>
        public ElementTryEndBlock(ElementBlock code, ElementEndTry endtry)
        {
            _code = code;
            _finally = endtry;
		}

        public ElementTryEndBlock(ElementBlock code, ElementTryElse tryelse)
        {
            _code = code;
            _finally = tryelse;
        }

        public override UInt32 Length
        {
            // Code bytes plus the ending's bytes; the ending is written directly below the code.
            get { return _code.Length + _finally.Length; }
        }

		public override void WriteElement(byte[] buffer, UInt32 nStartPosition)
		{
			_code.WriteElement(buffer, nStartPosition);
			nStartPosition -= _code.Length;

			_finally.WriteElement(buffer, nStartPosition);
			nStartPosition -= _finally.Length;

		}
    }

    public class ElementEndTry : ElementBase
    {
		protected int _nIndentAmount;

		public ElementEndTry(int indentAmount)
        {
			_nIndentAmount = indentAmount;
		}

		/// <summary>
		/// Always the indent byte plus two tag bytes.
		/// </summary>
		public override UInt32 Length
		{
			get { return 3; }
		}

		public override void WriteElement(byte[] buffer, UInt32 nStartPosition)
		{
			buffer[nStartPosition] = (byte)_nIndentAmount;
			nStartPosition--;
			buffer[nStartPosition] = 0xe4;
			nStartPosition--;
			buffer[nStartPosition] = 0x14;
			nStartPosition--;

		}
	}

    public class ElementTryElse : ElementBase
    {
		protected int _indentAmount;
        protected ElementSeparator _separator;
        protected ElementBase _code;
        protected ElementEndTry _finally;

        public ElementTryElse(int indentAmount, ElementSeparator separator, ElementBlock code, ElementEndTry endtry)
        {
			_indentAmount = indentAmount;
            _separator = separator;
            _code = code;
            _finally = endtry;
        }

		public override UInt32 Length
		{
			// Three header bytes plus separator, code and the 3-byte end; with a 1-byte separator
			// and 6 bytes of code that is 3+1+6+3 = 13.
			get { return _separator.Length + _code.Length + _finally.Length + 3; }
		}

		public override void WriteElement(byte[] buffer, UInt32 nStartPosition)
		{
			buffer[nStartPosition] = (byte)_indentAmount;
			nStartPosition--;
			buffer[nStartPosition] = 0xe4;
			nStartPosition--;
			buffer[nStartPosition] = 0x87;
			nStartPosition--;

			_separator.WriteElement(buffer, nStartPosition);
			nStartPosition -= _separator.Length;

			_code.WriteElement(buffer, nStartPosition);
			nStartPosition -= _code.Length;

			_finally.WriteElement(buffer, nStartPosition);

		}
	}
}
