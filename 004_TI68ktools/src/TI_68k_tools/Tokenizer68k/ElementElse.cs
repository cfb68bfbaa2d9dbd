/*
 * Writes an Else line into a buffer filled toward lower indexes: the indent byte, the If tag, the
 * Else tag, then the separator that follows. Its Length is those 3 bytes plus the separator's
 * length.
 */
namespace Tokenizer68k
{
	/// <summary>
	/// Else command from "Old style" If block.
	/// </summary>
	public class ElementElse : ElementBase
	{
		protected ElementSeparator	_separator;
		protected int				_nIndentAmount;

		public ElementElse(int indentAmount, ElementSeparator postSeparator)
		{
			_nIndentAmount = indentAmount;
			_separator = postSeparator;
		}

		public override uint Length
		{
			get
			{
				return 3 + _separator.Length;
			}
		}

		public override void WriteElement(byte[] buffer, uint nStartPosition)
		{
			buffer[nStartPosition] = (byte)_nIndentAmount;
			--nStartPosition;
			// Each write moves one index lower, so the indent byte ends up at the highest index of
			// this element.
			buffer[nStartPosition] = (byte)CommandTags.IF_STATEMENT_TAG;
			--nStartPosition;
			buffer[nStartPosition] = (byte)CommandTags.IF_STATEMENT_ELSE_TAG;
			--nStartPosition;
			_separator.WriteElement(buffer, nStartPosition);
		}
	}
}
