using System;
using System.Text;

namespace Tokenizer68k
{
	/// <summary>
	/// Command to end a For-loop. Is needed because of the 4 byte tags :)
	/// </summary>
	public class DetokenEndFor : DetokenBase
	{
		public DetokenEndFor()
		{
		}

		public override void OutputToken(StringBuilder sb)
		{
			sb.Append(DetokenForLoop.EndForString);
		}

		public override int ReadInitialInfo(byte[] bArray, int nPosition)
		{
			// verify that it's an EndFor
			if ((byte)CommandTags.IF_STATEMENT_TAG != bArray[nPosition])
				throw new Exception("Couldn't verify EndFor tag");
			--nPosition;
			if ((byte)CommandTags.END_FOR_TAG != bArray[nPosition])
				throw new Exception("Couldn't verify EndFor tag");

			return 4; // 4 byte tag
		}
	}
}
