using System;
using System.Text;

namespace Tokenizer68k
{
	/// <summary>
	/// Command to end a While-loop. Is needed because of the 4 byte tags :)
	/// </summary>
	public class DetokenEndWhile : DetokenBase
	{
		public DetokenEndWhile()
		{
		}

		public override void OutputToken(StringBuilder sb)
		{
			sb.Append(DetokenWhileLoop.EndWhileString);
		}

		public override int ReadInitialInfo(byte[] bArray, int nPosition)
		{
			// verify that it's an EndWhile
			if ((byte)CommandTags.IF_STATEMENT_TAG != bArray[nPosition])
				throw new Exception("Couldn't verify EndWhile tag");
			--nPosition;
			if ((byte)CommandTags.END_WHILE_TAG != bArray[nPosition])
				throw new Exception("Couldn't verify EndWhile tag");

			return 4; // 4 byte tag
		}
	}
}
