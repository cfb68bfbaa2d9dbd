using System;
using System.Text;

namespace Tokenizer68k
{
    public class ElementLine : ElementBase
    {
        protected UInt32 _nLength;
        protected ElementBase _encapsulatedThing;
        protected byte _bIndentCount;

        public ElementLine(ElementBase encapsulatedElement, byte nIndentCount)
        {
            _encapsulatedThing = encapsulatedElement;
            _nLength = 1 + _encapsulatedThing.Length;
            _bIndentCount = nIndentCount;
        }

        public ElementBase Encapsulated
        {
            get { return _encapsulatedThing; }
        }

        public override UInt32 Length
        {
            get { return _nLength; }
        }

        public override void WriteElement(byte[] buffer, UInt32 nStartPosition)
        {
			buffer[nStartPosition] = _bIndentCount;
			nStartPosition--;

            _encapsulatedThing.WriteElement(buffer,nStartPosition);
			nStartPosition-=_encapsulatedThing.Length;
		}
    }

    public class DetokenLine : DetokenBase
    {
        protected DetokenBase _childOperation;
        protected DetokenSeparator _separator;
        protected int _indentCount;

        public DetokenLine()
        {
            _childOperation = null;
            _separator = null;
            _indentCount = 0;
        }

        public override int PrecedenceLevel
        {
            get { return 0; }
        }

        /// <summary>
        /// For Line tokens, IsDone is always evaluated for a tag, rather than the initial token, meaning that
        /// anything put here must first return false from an IsDone call, so subsequent code can evaulate the nextTag
        /// when it is valid.
        /// Most times we're done when we get to a Line Terminitator
        /// </summary>
        /// <param name="nextTag"></param>
        /// <returns></returns>
        public override bool IsDone(byte nextTag)
        {
            if (nextTag == 0xe9)
                return true;

            // if we've had a separator fed to us then we know we're done
            if (_separator != null) return true;

            return false;
        }

        public override void AddChild(DetokenBase child)
        {
            if (_childOperation == null)
            {
                if (child as DetokenSeparator == null)
                {
                    _childOperation = child;
                    return;
                }
            }
            _separator = (DetokenSeparator) child;
        }

        public override int ReadInitialInfo(byte[] bArray, int nPosition)
        {
            _indentCount = bArray[nPosition];
            return 1;
        }

        public override void OutputToken(StringBuilder sb)
        {
            if (_indentCount > 0)
                sb.Append(' ', _indentCount);

            if (null != _childOperation)
                _childOperation.OutputToken(sb);
            if (null != _separator)
                _separator.OutputToken(sb);
        }
    }
}
