using System;
using System.Text;
namespace Tokenizer68k
{
	/// <summary>
	/// DetokenBase class for the Cycle function. The Token this corresponds to is a 4-byte
	/// sequence.
	/// </summary>
	public class DetokenCycle : DetokenBase
	{
		protected static string strCycle;
		public static string CycleString
		{
			get
			{
				return strCycle;
			}
			set
			{
				strCycle = value;
			}
		}

		public DetokenCycle()
		{
		}

		public override void OutputToken(StringBuilder sb)
		{
			sb.Append(CycleString);
		}

		public override int ReadInitialInfo(byte[] bArray, int nPosition)
		{
			// verify that it's our stupid if
			if ((byte)CommandTags.IF_STATEMENT_TAG != bArray[nPosition])
				throw new Exception("Couldn't verify Cycle tag");
			--nPosition;
			if ((byte)CommandTags.CYCLE_TAG != bArray[nPosition])
				throw new Exception("Couldn't verify Cycle tag");

			return 4; // 4 byte tag
		}
	}
}
