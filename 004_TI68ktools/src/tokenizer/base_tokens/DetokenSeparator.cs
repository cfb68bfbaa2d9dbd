/*
 * Writes and reads the separator that ends a statement, either a colon or an end of line,
 * optionally preceded by a comment. ElementSeparator puts the comment bytes first, at the higher
 * indices, then 0xE8 for end of line or 0xE7 for colon. DetokenSeparator reads backward in the
 * same order, so it meets the comment first and the separator byte after it.
 */
using System;
using System.Text;

namespace Tokenizer68k
{
    public class ElementSeparator : ElementBase
    {
        private SeparatorType _separator;
        private ElementComment _comment;

        public ElementSeparator(SeparatorType separator)
        {
            _separator = separator;
        }

        /// <summary>
        /// A comment is always paired with an end-of-line separator.
        /// </summary>
        public ElementSeparator(ElementComment comment)
        {
            _comment = comment;
            _separator = SeparatorType.SEPARATOR_EOL;
        }

        /// <summary>
        /// One separator byte, plus the comment's length when there is a comment.
        /// </summary>
        public override uint Length
        {
            get
            {
                if (_comment == null)
                    return 1;
                else
                    return (1 + _comment.Length);
            }
        }

        public override void WriteElement(byte[] buffer, uint nStartPosition)
        {
            if (_comment != null)
            {
                _comment.WriteElement(buffer, nStartPosition);
                nStartPosition -= _comment.Length;
            }

			if (_separator == SeparatorType.SEPARATOR_EOL)
			{
				buffer[nStartPosition] = 0xE8;
			}
			else if (_separator == SeparatorType.SEPARATOR_COLON)
			{
				buffer[nStartPosition] = 0xE7;
			}
        }
    }

    public class DetokenSeparator : DetokenBase
    {
        protected SeparatorType _separator;
        protected DetokenComment _comment;
        protected bool bExpectingChild;

        public DetokenSeparator()
        {
            _separator = SeparatorType.SEPARATOR_UNDEFINED;
            _comment = null;
        }

        /// <summary>
        /// Returns the bytes consumed: 1 for a plain 0xE7 or 0xE8, or 1 plus the comment's count
        /// after 0xE6. Any other leading byte throws, and so does anything other than 0xE7 or 0xE8
        /// after the comment.
        /// </summary>
        public override int ReadInitialInfo(byte[] bArray, int nPosition)
        {
            if (bArray[nPosition] == 0xE7)
            {
                _separator = SeparatorType.SEPARATOR_COLON;
            }
            else if (bArray[nPosition] == 0xE8)
            {
                _separator = SeparatorType.SEPARATOR_EOL;
            }
            else if (bArray[nPosition] == 0xE6)
            {
                _comment = new DetokenComment();
                // The comment reader starts at the 0xE6 byte itself; the position is then moved
                // past what it consumed so the separator byte can be checked.
                int nRet = _comment.ReadInitialInfo(bArray, nPosition);
                nPosition -= nRet;
                if (bArray[nPosition] == 0xE7)
                {
                    _separator = SeparatorType.SEPARATOR_COLON;
                }
                else if (bArray[nPosition] == 0xE8)
                {
                    _separator = SeparatorType.SEPARATOR_EOL;
                }
                else
                {
                    throw new Exception("Unexpected tag when trying to read separator");
                }
                return 1 + nRet;
            }
            else
                throw new Exception("Unexpected tag when trying to read separator");
            return 1;
        }

        /// <summary>
        /// Comment text comes before the colon or newline; an undefined separator prints nothing.
        /// </summary>
        public override void OutputToken(StringBuilder sb)
        {
            if (_comment != null)
            {
                _comment.OutputToken(sb);
            }
            if (_separator == SeparatorType.SEPARATOR_COLON)
            {
                sb.Append(":");
            }
            else if (_separator == SeparatorType.SEPARATOR_EOL)
            {
                sb.Append("\n");
            }
        }
    }
}
