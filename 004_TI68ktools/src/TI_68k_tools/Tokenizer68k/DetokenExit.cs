using System;
using System.Text;

namespace Tokenizer68k
{
	/// <summary>
	/// DetokenBase class to show how the 4 byte Exit function. Not much needs to be said by this,
	/// since it corresponds with the DetokenBase Cycle object rather closely.
	/// </summary>
	public class DetokenExit : DetokenBase
	{
		protected static string strExit;
		public static string ExitString
		{
			get
			{
				return strExit;
			}
			set
			{
				strExit = value;
			}
		}

		public DetokenExit()
		{
		}

		public override void OutputToken(StringBuilder sb)
		{
			sb.Append(ExitString);
		}

		public override int ReadInitialInfo(byte[] bArray, int nPosition)
		{
			// verify that it's our stupid if
			if ((byte)CommandTags.IF_STATEMENT_TAG != bArray[nPosition])
				throw new Exception("Couldn't verify Exit tag");
			--nPosition;
			if ((byte)CommandTags.EXIT_TAG != bArray[nPosition])
				throw new Exception("Couldn't verify Exit tag");

			return 4; // 4 byte tag
		}
	}
}
