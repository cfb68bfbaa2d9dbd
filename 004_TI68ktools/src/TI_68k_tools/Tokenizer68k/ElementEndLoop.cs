namespace Tokenizer68k
{
	/// <summary>
	/// End for the Loop-loop. Not much to talk about, need it for indent amount.
	/// </summary>
	public class ElementEndLoop : ElementBase
	{
		protected int _nIndentAmount;

		public ElementEndLoop(int indentAmount)
		{
			_nIndentAmount = indentAmount;
		}

		public override uint Length
		{
			get
			{
				return 3;
			}
		}

		public override void WriteElement(byte[] buffer, uint nStartPosition)
		{
			buffer[nStartPosition] = (byte)_nIndentAmount;
			--nStartPosition;
			buffer[nStartPosition] = (byte)CommandTags.IF_STATEMENT_TAG;	// parent tag
			--nStartPosition;
			buffer[nStartPosition] = (byte)CommandTags.END_LOOP_TAG;
			--nStartPosition;
		}
	}
}
