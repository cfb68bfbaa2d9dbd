/*
 * Writes an ElseIf line into a buffer filled toward lower indexes: the indent byte, the If tag,
 * the ElseIf tag, the condition, then the separator. Its Length adds those 3 fixed bytes to the
 * lengths of the condition and the separator.
 */
namespace Tokenizer68k
{
	/// <summary>
	/// ElseIf for use in a "Old style" If-block
	/// </summary>
	public class ElementElseIf : ElementBase
	{
		protected ElementSeparator	_separator;
		protected ElementBase		_condition;
		protected int				_nIndentAmount;

		public ElementElseIf(int indentAmount, ElementBase condition, ElementSeparator postSeparator)
		{
			_nIndentAmount = indentAmount;
			_condition = condition;
			_separator = postSeparator;
		}

		public override uint Length
		{
			get
			{
				return 3 + _separator.Length + _condition.Length;
			}
		}

		public override void WriteElement(byte[] buffer, uint nStartPosition)
		{
			buffer[nStartPosition] = (byte)_nIndentAmount;
			--nStartPosition;
			buffer[nStartPosition] = (byte)CommandTags.IF_STATEMENT_TAG;
			--nStartPosition;
			buffer[nStartPosition] = (byte)CommandTags.IF_STATEMENT_ELSE_IF_TAG;
			--nStartPosition;
			_condition.WriteElement(buffer, nStartPosition);
			// The separator starts just past the condition's bytes, so a condition Length that
			// differs from what it writes would misplace the separator.
			nStartPosition -= _condition.Length;
			_separator.WriteElement(buffer, nStartPosition);
		}
	}
}
