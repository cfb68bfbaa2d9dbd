namespace Tokenizer68k
{
	/// <summary>
	/// Command to end a For-loop. This is needed so its' a separate class for its' own
	/// info.
	/// </summary>
	public class ElementEndFor : ElementBase
	{
		protected int _nIndentAmount;

		public ElementEndFor(int indentAmount)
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
			buffer[nStartPosition] = (byte)CommandTags.END_FOR_TAG;
			--nStartPosition;
		}
	}
}
