/*
 * Encodes and decodes a parameter list. ElementParameterList writes each variable in order
 * followed by a 0xe5 terminator. DetokenParameterList consumes no bytes itself; it collects
 * children until 0xe5 is next and prints them inside parentheses, separated by commas.
 */
using System;
using System.Collections;
using System.Text;

namespace Tokenizer68k
{
    public class ElementParameterList : ElementBase
    {
        protected UInt32 _nLength;
        protected ArrayList _aryParameters;

        public ElementParameterList()
        {
            _aryParameters = new ArrayList();
            // Starts at 1 for the terminator, so an empty list is the single byte 0xe5.
            _nLength = 1;
        }

        /// <summary>
        /// The parameter's length is added to the total when the parameter is added, so it must
        /// already be final.
        /// </summary>
        public void AddParameter(ElementVariable parameter)
        {
            _aryParameters.Add(parameter);
            _nLength += parameter.Length;
        }

        public override UInt32 Length
        {
            get { return _nLength; }
        }

        public override void WriteElement(byte[] buffer, UInt32 nStartPosition)
        {
            foreach (ElementBase element in _aryParameters)
            {
                element.WriteElement(buffer, nStartPosition);
                nStartPosition -= element.Length;
            }
            buffer[nStartPosition] = 0xe5;
			nStartPosition--;

        }

		public ArrayList Parameters
		{
			get { return _aryParameters; }
		}
    }


    public class DetokenParameterList : DetokenBase
    {
        private ArrayList _children;
        public DetokenParameterList()
        {
            _children = new ArrayList(3);
        }

        public override bool IsDone(byte nextTag)
        {
            if (nextTag == 0xe5)
                return true;
            return false;
        }

        public override bool IsEatingLastTag
        {
            get { return true; }
        }

        public override void AddChild(DetokenBase child)
        {
            _children.Add(child);
        }

        /// <summary>
        /// An empty list prints as "()", and two children print as "(a,b)".
        /// </summary>
        public override void OutputToken(StringBuilder sb)
        {
            sb.Append('(');
            if (_children.Count > 0)
            {
                ((DetokenBase) _children[0]).OutputToken(sb);
                for (int i = 1; i < _children.Count; ++i )
                {
                    sb.Append(',');
                    ((DetokenBase)_children[i]).OutputToken(sb);
                }
            }
            sb.Append(')');
        }

        /// <summary>
        /// Only marks the start of the list; the children read the bytes.
        /// </summary>
        public override int ReadInitialInfo(byte[] bArray, int nPosition)
        {
            return 0;
        }
    }
}
