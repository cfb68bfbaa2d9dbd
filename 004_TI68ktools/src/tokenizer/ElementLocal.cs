/*
 * Encodes and decodes a declaration of local variable names. ElementLocal writes an indent byte,
 * the bytes 0xe4 and 0x7d, each name in list order and a closing 0xe5. DetokenLocal checks the
 * 0xe4/0x7d pair and gathers one child per name until 0xe5 comes next. It then prints the keyword
 * held in LocalString followed by the names joined with commas.
 */
using System;
using System.Text;
using System.Collections;

namespace Tokenizer68k
{
    public class ElementLocal : ElementBase
    {
        protected UInt32 _nLength;
        protected ArrayList _vars; // ArrayList of elementbase objects
        protected int _nIndentAmount;

        public ElementLocal(int indentAmount, ArrayList vars)
        {
            _nIndentAmount = indentAmount;
            _vars = vars;
            _nIndentAmount = indentAmount;
            // Indent plus two header bytes, then the names and the terminator; two 2-byte names
            // give 3+4+1 = 8.
            _nLength = 3;
            foreach (ElementBase varName in _vars)
            {
                _nLength += varName.Length;
            }
            ++_nLength; // +1 for terminator
        }

        public override UInt32 Length
        {
            get { return _nLength; }
        }

        public override void WriteElement(byte[] buffer, UInt32 nStartPosition)
        {
			buffer[nStartPosition] = (byte) _nIndentAmount;
			nStartPosition--;
			buffer[nStartPosition] = 0xe4;
			nStartPosition--;
			buffer[nStartPosition] = 0x7d;
			nStartPosition--;

            foreach (ElementBase varName in _vars)
            {
                varName.WriteElement(buffer, nStartPosition);
                nStartPosition -= varName.Length;
            }
            buffer[nStartPosition] = 0xe5;
			nStartPosition--;

        }
	}

    public class DetokenLocal : DetokenBase
    {
        protected ArrayList _children;

        /// <summary>
        /// Static, so the same keyword is printed by every DetokenLocal.
        /// </summary>
        protected static string strLocal;
        public static string LocalString { get { return strLocal; } set { strLocal = value; } }


        public DetokenLocal()
        {
            _children = new ArrayList();
        }

        public override void AddChild(DetokenBase child)
        {
            _children.Add(child);
        }

        /// <summary>
        /// The list ends only when the next byte is 0xe5.
        /// </summary>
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

        /// <summary>
        /// Consumes exactly the two checked bytes; the indent byte is not included in this count.
        /// </summary>
        public override int ReadInitialInfo(byte[] bArray, int nPosition)
        {
            if (bArray[nPosition] != 0xe4)
                throw new Exception("Couldn't verify local tag");
            --nPosition;

            if (bArray[nPosition] != 0x7d)
                throw new Exception("Couldn't verify local tag");
            --nPosition;

            return 2;
        }

        /// <summary>
        /// With no children, the output is the keyword followed by a trailing space.
        /// </summary>
        public override void OutputToken(StringBuilder sb)
        {
            sb.Append(LocalString);
            sb.Append(' ');
            if (_children.Count >= 1)
            {
                ((DetokenBase)_children[0]).OutputToken(sb);
                for (int i = 1; i < _children.Count; ++i)
                {
                    sb.Append(',');
                    ((DetokenBase)_children[i]).OutputToken(sb);
                }
            }
        }
    }
}
