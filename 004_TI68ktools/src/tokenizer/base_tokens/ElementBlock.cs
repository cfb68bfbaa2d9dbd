/*
 * Concatenates statements in the order they are added, keeping their total length as a running
 * sum.
 */
using System;
using System.Collections;

namespace Tokenizer68k
{
    public class ElementBlock : ElementBase
    {
        protected ArrayList _aryStatements;
        protected UInt32 _nLength;

        public ArrayList Statements
        {
            get { return _aryStatements; }
        }

        public ElementBlock()
        {
            _aryStatements = new ArrayList();
            _nLength = 0; // no statements initially == zero bytes
        }

        /// <summary>
        /// The statement's length is read now and cached, so the statement must be complete before
        /// it is added. An empty block is 0 bytes and writes nothing.
        /// </summary>
        public void AddStatement(ElementBase statement)
        {
            _aryStatements.Add(statement);
            _nLength += statement.Length;
        }

        public override UInt32 Length
        {
            get { return _nLength; }
        }

        /// <summary>
        /// Each statement is placed directly below the previous one.
        /// </summary>
        public override void WriteElement(byte[] buffer, UInt32 nStartPosition)
        {
            foreach (ElementBase element in _aryStatements)
            {
                element.WriteElement(buffer,nStartPosition);
                nStartPosition-=element.Length;
            }
        }
    }
}
