using System;
using System.Text;

namespace Tokenizer68k
{
    public class DetokenExpression : DetokenBase
    {
        private DetokenBase _child;
        public DetokenExpression()
        {
            _child = null;
        }

        public override bool IsDone(byte nextTag)
        {
            if (_child == null) return false; // assume we have a child called
            return true;
        }

        public override void AddChild(DetokenBase child)
        {
            if (_child != null)
                throw new Exception("DetokenExpression already has a child");

            _child = child;
        }

        public override int ReadInitialInfo(byte[] bArray, int nPosition)
        {
            return 0;

            // basically an expression tells us that we're done with the previous expression or operation.
        }

        public override void OutputToken(StringBuilder sb)
        {
            _child.OutputToken(sb);
        }
    }
}
