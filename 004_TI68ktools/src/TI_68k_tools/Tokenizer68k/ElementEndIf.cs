namespace Tokenizer68k
{
	/// <summary>
	/// Final element of If-block. Includes an indentation thing.
	/// </summary>
	public class ElementEndIf : ElementBase
	{
		protected int _nIndentAmount;

		public ElementEndIf(int indentAmount)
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
			buffer[nStartPosition] = (byte)CommandTags.IF_STATEMENT_TAG;					// Tag for If statement
			--nStartPosition;
			buffer[nStartPosition] = (byte)CommandTags.F_ENDIF_TAG;
			--nStartPosition;
		}
	}
}
