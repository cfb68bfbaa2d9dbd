/*
 * Handles function bodies. ElementFunctionBlock has two shapes: a parameter list followed directly
 * by a single operation, or a parameter list, the header bytes 0xe4 0x17, a separator, a body and
 * a footer of indent byte, 0xe4 and 0x0f. DetokenFunctionBlock reads the header of the second
 * shape and keeps the separator that follows as its first child. It then collects DetokenLine
 * children until 0xe9 and prints "Func" followed by each child in order.
 */
using System;
using System.Collections;
using System.Text;



namespace Tokenizer68k
{
    public class ElementFunctionBlock : ElementBase
	{
		protected ElementParameterList _parameters;
		protected ElementSeparator _separator;
        protected ElementBase _body;
        protected int _endFuncIndent;

        protected UInt32 _nLength;

        /// <summary>
        /// Short form with no separator and no footer; the length is just the two parts, and
        /// WriteElement returns right after the body.
        /// </summary>
        public ElementFunctionBlock(ElementParameterList plist, ElementBase operation)
		{            
			_body = operation;
		    _endFuncIndent = 0;
			_parameters = plist;
			_separator = null;
			_nLength = _parameters.Length + _body.Length;
		}

		public ElementFunctionBlock(ElementParameterList plist, ElementSeparator separator, ElementBase body, int endFuncIndent)
		{
			_body = body;
            _endFuncIndent = endFuncIndent;
			_parameters = plist;
			_separator = separator;
			// Two header bytes and three footer bytes surround the parts. An empty parameter list
			// (1 byte), a 1-byte separator and a 12-byte body give 1+2+1+12+3 = 19.
			_nLength = _parameters.Length + 2 + _separator.Length + _body.Length + 3;
			}

		public override UInt32 Length
		{
			get { return _nLength; }
		}

		public override void WriteElement(byte[] buffer, UInt32 nStartPosition)
		{
			_parameters.WriteElement(buffer, nStartPosition);
			nStartPosition -= _parameters.Length;
			// A null separator marks the short form built by the first constructor.
			if (_separator == null)
			{
				_body.WriteElement(buffer, nStartPosition);
				nStartPosition -= _body.Length;
				return;
			}
		
			buffer[nStartPosition] = 0xe4;
			nStartPosition--;
			buffer[nStartPosition] = 0x17;
			nStartPosition--;

			_separator.WriteElement(buffer, nStartPosition);
			nStartPosition -= _separator.Length;

			_body.WriteElement(buffer, nStartPosition);
			nStartPosition -= _body.Length;

			buffer[nStartPosition] = (byte) _endFuncIndent;
			nStartPosition--;
			buffer[nStartPosition] = 0xe4;
			nStartPosition--;
			buffer[nStartPosition] = 0xf;
			nStartPosition--;
		}
	}

    public class DetokenFunctionBlock : DetokenBase
    {
        protected ArrayList _children;
        public DetokenFunctionBlock()
        {
            _children = new ArrayList();
        }

        /// <summary>
        /// Every child after the initial separator is read as a line.
        /// </summary>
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
            if (nextTag == 0xe9)
                return true;

            return false;
        }

        public override bool IsEatingLastTag
        {
            get { return true; }
        }

        /// <summary>
        /// Returns the two header bytes plus whatever the separator consumed, such as 1 for a bare
        /// colon or end of line.
        /// </summary>
        public override int ReadInitialInfo(byte[] bArray, int nPosition)
        {
            if (bArray[nPosition] != 0xe4)
                throw new Exception("DetokenFunctionBlock: Command tag expected");
            nPosition--;

            if (bArray[nPosition] != 0x17)
                throw new Exception("DetokenProgramBlock: Function tag expected");
            nPosition--;
            DetokenSeparator detokenInitialSeparator = new DetokenSeparator();
            int nRest = detokenInitialSeparator.ReadInitialInfo(bArray, nPosition);
            _children.Add(detokenInitialSeparator);
            return 2 + nRest;
        }

        /// <summary>
        /// The first child is the separator, so its colon or newline lands directly after Func.
        /// </summary>
        public override void OutputToken(StringBuilder sb)
        {
            sb.Append("Func");
            foreach (DetokenBase detoken in _children)
            {
                detoken.OutputToken(sb);
            }
        }
    }
}
