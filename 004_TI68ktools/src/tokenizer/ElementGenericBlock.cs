/*
 * Lays out a block bracketed by an opening symbol and a closing symbol, each preceded by its own
 * indent byte, with a separator and the body code between them.
 */
namespace Tokenizer68k
{
    public class ElementGenericBlock : ElementBase
    {
        protected int _firstIndent;
        protected ElementBase _firstSymbol;
        protected ElementSeparator _firstSeparator;
        protected ElementBlock _code;
        protected int _finalIndent;
        protected ElementBase _final;
        protected uint _nLength;

        public ElementGenericBlock(int firstIndent, ElementBase firstSymbol, ElementSeparator firstSeparator, ElementBlock code, int finalIndent, ElementBase finalSymbol)
        {
            _code = code;
            _final = finalSymbol;
            _finalIndent = finalIndent;
            _firstSymbol = firstSymbol;
            _firstSeparator = firstSeparator;
            _firstIndent = firstIndent;
            // Two indent bytes plus the parts. For example, 2-byte symbols, a 1-byte separator and
            // 8 bytes of code give 1+2+1+8+1+2 = 15. Parts are measured once here, so they must be
            // complete before construction.
            _nLength = (1 + _firstSymbol.Length + _firstSeparator.Length
                        + _code.Length + 1 + _final.Length);
        }

        public override uint Length
        {
            get { return _nLength; }
        }

        /// <summary>
        /// Writes downward in this order: indent, opening symbol, separator, code, indent, closing
        /// symbol.
        /// </summary>
        public override void WriteElement(byte[] buffer, uint nStartPosition)
        {
			buffer[nStartPosition] = (byte)_firstIndent;
			nStartPosition--;

			_firstSymbol.WriteElement(buffer, nStartPosition);
			nStartPosition -= _firstSymbol.Length;

			_firstSeparator.WriteElement(buffer, nStartPosition);
			nStartPosition -= _firstSeparator.Length;

			_code.WriteElement(buffer, nStartPosition);
			nStartPosition -= _code.Length;

			buffer[nStartPosition] = (byte)_finalIndent;
			nStartPosition--;

			_final.WriteElement(buffer, nStartPosition);
        }
    }
}
