using System;
using System.Text;

namespace Tokenizer68k
{
	/// <summary>
	/// Command to end a "Loop"-style loop. Is needed because of the 4 byte tags :)
	/// </summary>
	public class DetokenEndLoop : DetokenBase
	{
		protected static string strEndLoop;
		public static string EndLoopString
		{
			get
			{
				return strEndLoop;
			}
			set
			{
				strEndLoop = value;
			}
		}

		public DetokenEndLoop()
		{
		}

		public override void OutputToken(StringBuilder sb)
		{
			sb.Append(EndLoopString);
		}

		public override int ReadInitialInfo(byte[] bArray, int nPosition)
		{
			// verify that it's our stupid if
			if ((byte)CommandTags.IF_STATEMENT_TAG != bArray[nPosition])
				throw new Exception("Couldn't verify EndLoop tag");
			--nPosition;
			if ((byte)CommandTags.END_LOOP_TAG != bArray[nPosition])
				throw new Exception("Couldn't verify EndLoop tag");

			return 4; // 4 byte tag
		}
	}
}
