/*
 * Writes the 3-byte EndWhile marker downward: the indent byte, the If tag, then the EndWhile tag.
 */
using System.Collections;namespace Tokenizer68k
{
	/// <summary>
	/// Final While-loop component.
	/// </summary>
	public class ElementEndWhile : ElementBase
	{
		protected int	_nIndentAmount;

		public ElementEndWhile(int indentAmount)
		{
			_nIndentAmount = indentAmount;
		}

		public override uint Length
		{
			get
			{
				// This fixed 3 must equal the number of bytes WriteElement writes.
				return 3;
			}
		}

		public override void WriteElement(byte[] buffer, uint nStartPosition)
		{
			buffer[nStartPosition] = (byte)_nIndentAmount;
			--nStartPosition;
			buffer[nStartPosition] = (byte)CommandTags.IF_STATEMENT_TAG;	// parent tag
			--nStartPosition;
			buffer[nStartPosition] = (byte)CommandTags.END_WHILE_TAG;
			--nStartPosition;
		}
	}
}
