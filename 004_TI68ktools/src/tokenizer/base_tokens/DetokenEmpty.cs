/*
 * A token that consumes one byte and prints nothing.
 */
using System.Text;

namespace Tokenizer68k
{
    public class DetokenEmpty : DetokenBase
    {
        public DetokenEmpty() { }
        public override int ReadInitialInfo(byte[] bArray, int nPosition)
        {
            return 1;
        }

        public override void OutputToken(StringBuilder sb)
        {

        }
    }
}
