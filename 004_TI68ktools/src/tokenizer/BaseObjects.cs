using System;
using System.Text;

namespace Tokenizer68k
{
    public abstract class ElementBase
    {
        public abstract uint Length { get; }
        public abstract void WriteElement(byte [] buffer, uint nStartPosition);


        protected ElementBase()
        {
        }
    }

    public abstract class DetokenBase
    {
        /// <summary>
        /// Add a child to a detoken.  By default an exception is thrown as most objects should not be adding a child
        /// </summary>
        /// <param name="child">the child to add.</param>
        public virtual void AddChild(DetokenBase child)
        {
            throw new Exception("DetokenBase not expecting children");
        }

        /// <summary>
        /// Determin if we have found out final tag in the base object.
        /// </summary>
        /// <param name="nextTag">Indicates the next tag in the stream</param>
        /// <returns>return true if we've found all tags that we expect to find</returns>
        public virtual bool IsDone(byte nextTag)
        {
            return true;
        }

        public virtual bool IsEatingLastTag
        {
            get { return false; }
        }

        /// <summary>
        /// Receives all tags from the stream and allows the object to eat up any tags that apply
        /// </summary>
        /// <param name="bArray">Array containing bytecode at the current position</param>
        /// <param name="nPosition">Position that we are currently reading from</param>
        /// <returns>The mumber of bytes eaten up by the detoken </returns>
        public abstract int ReadInitialInfo(byte [] bArray, int nPosition);
        /// <summary>
        /// Outputs the detoken to text.
        /// </summary>
        /// <param name="sb">Buffer to append text to</param>
        public abstract void OutputToken(StringBuilder sb);

        public virtual int PrecedenceLevel
        {
            get { return 0; }
        }

        /// <summary>
        /// Used by DetokenExpression to determine if we've hit an object we really need to encapsulate
        /// </summary>
        /// <returns></returns>
        public virtual DetokenBase GetChildTypeOverride()
        {
            return null;
        }

        protected DetokenBase()
        {
        }
    }
}
