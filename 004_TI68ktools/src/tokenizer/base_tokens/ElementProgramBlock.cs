/*
 * Handles program bodies. ElementProgramBlock writes the parameter list, the header bytes 0xe4
 * 0x19, a separator, the body block and a footer of indent byte, 0xe4 and 0x12.
 * DetokenProgramBlock checks the header and keeps the separator after it as its first child. It
 * reads each further child as a DetokenLine until 0xe9 is next, then prints "Prgm" followed by the
 * children.
 */
using System;
using System.Collections;
using System.Text;

namespace Tokenizer68k
{
    public class ElementProgramBlock : ElementBase
    {
		protected UInt32 _nLength;
        protected ElementParameterList _plist;
        protected ElementBlock _block;
        protected ElementSeparator _separator;
        protected byte _nIndentBeforeEndPrgm;

        public ElementProgramBlock(ElementParameterList plist, ElementSeparator separator, ElementBlock body,
                                   int nIndentBeforeEndPrgm)
        {
            _separator = separator;
            _block = body;
            _plist = plist;
            // The cast to byte keeps only the low eight bits of the indent.
            _nIndentBeforeEndPrgm = (byte) nIndentBeforeEndPrgm;
            // Two header bytes and three footer bytes surround the parts. A 1-byte list, a 1-byte
            // separator and a 10-byte body give 1+1+10+2+3 = 17.
            _nLength = (uint)(_separator.Length + _block.Length + _plist.Length + 2 + 3);
        }

        public override UInt32 Length
        {
            get { return _nLength; }
        }

        /// <summary>
        /// The order must match DetokenProgramBlock.ReadInitialInfo, which expects 0xe4 then 0x19
        /// directly below the list.
        /// </summary>
        public override void WriteElement(byte[] buffer, UInt32 nStartPosition)
        {
			_plist.WriteElement(buffer, nStartPosition);
			nStartPosition -= _plist.Length;

			buffer[nStartPosition] = 0xe4;
			nStartPosition--;
			buffer[nStartPosition] = 0x19;
			nStartPosition--;

			_separator.WriteElement(buffer, nStartPosition);
			nStartPosition-= _separator.Length;

			_block.WriteElement(buffer, nStartPosition);
			nStartPosition-=_block.Length;

			buffer[nStartPosition] = _nIndentBeforeEndPrgm;
			nStartPosition--;
			buffer[nStartPosition] = 0xe4;
			nStartPosition--;
			buffer[nStartPosition] = 0x12;
			nStartPosition--;
		}
    }


    public class DetokenProgramBlock : DetokenBase
    {
        protected ArrayList _children;
        public DetokenProgramBlock()
        {
            _children = new ArrayList();
        }

        public override DetokenBase GetChildTypeOverride()
        {
            return new DetokenLine();
        }

        public override void AddChild(DetokenBase child)
        {
            _children.Add(child);
        }

        public override bool IsDone(byte nextTag)
        {
            if(nextTag == 0xe9)
                return true;

            return false;
        }

        public override bool IsEatingLastTag
        {
            get { return true; }
        }

        /// <summary>
        /// Returns 2 for the header plus the separator's count; a wrong header byte throws.
        /// </summary>
        public override int ReadInitialInfo(byte[] bArray, int nPosition)
        {
            if (bArray[nPosition] != 0xe4)
                throw new Exception("DetokenProgramBlock: Command tag expected");
            nPosition --;
            
            if (bArray[nPosition] != 0x19)
                throw new Exception("DetokenProgramBlock: Program tag expected");
            nPosition--;
            DetokenSeparator detokenInitialSeparator = new DetokenSeparator();
            int nRest = detokenInitialSeparator.ReadInitialInfo(bArray, nPosition);
            _children.Add(detokenInitialSeparator);
            return 2 + nRest;
        }

        /// <summary>
        /// The separator is the first child, so its colon or newline follows Prgm directly.
        /// </summary>
        public override void OutputToken(StringBuilder sb)
        {
            sb.Append("Prgm");
            foreach (DetokenBase detoken in _children)
            {
                detoken.OutputToken(sb);
            }
        }
    }
}
