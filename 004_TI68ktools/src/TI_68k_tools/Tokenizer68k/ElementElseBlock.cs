/*
 * Joins an Else line, its statement block and the closing EndIf into one element. Each part is
 * written starting where the previous one stopped. The position moves down by each part's Length,
 * so every part's Length must match the number of bytes it actually writes, or the next part
 * overlaps or leaves a gap.
 */
namespace Tokenizer68k
{
	/// <summary>
	/// Structure of an "Old style" Else block in an If-block
	/// </summary>
	public class ElementElseBlock : ElementBase
	{
		private ElementBlock	_statements;
		private ElementEndIf	_finally;
		private ElementElse		_else;

		public ElementElseBlock(ElementElse theElse, ElementBlock statements, ElementEndIf endIf)
		{
			_else = theElse;
			_statements = statements;
			_finally = endIf;

		}

		public override uint Length
		{
			get
			{
				return _else.Length + _statements.Length + _finally.Length;
			}
		}

		public override void  WriteElement(byte[] buffer, uint nStartPosition)
		{
			_else.WriteElement(buffer, nStartPosition);
			nStartPosition -= _else.Length;
			_statements.WriteElement(buffer, nStartPosition);
			nStartPosition -= _statements.Length;
			_finally.WriteElement(buffer, nStartPosition);
			nStartPosition -= _finally.Length;
		}
	}
}
