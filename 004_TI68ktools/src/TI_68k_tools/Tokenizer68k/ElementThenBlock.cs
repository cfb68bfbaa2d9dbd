namespace Tokenizer68k
{
	/// <summary>
	/// "Old style If, Else, or ElseIf" block. Statement block followed by
	/// either an Else, ElseIf, or EndIf.
	/// </summary>
	public class ElementThenBlock : ElementBase
	{
		protected ElementBase	_statements;
		protected ElementBase	_finally;

		public ElementThenBlock(ElementBlock statements, ElementEndIf endif)
		{
			_statements = statements;
			_finally = endif;
		}
		public ElementThenBlock(ElementBlock statements, ElementElseBlock elseblock)
		{
			_statements = statements;
			_finally = elseblock;
		}
		public ElementThenBlock(ElementBlock statements, ElementElseIfBlock elseifblock)
		{
			_statements = statements;
			_finally = elseifblock;
		}

		public override uint Length
		{
			get
			{
				return _statements.Length + _finally.Length;
			}
		}

		public override void WriteElement(byte[] buffer, uint nStartPosition)
		{
			// write our part and also hand to next element

			_statements.WriteElement(buffer, nStartPosition);
			nStartPosition -= _statements.Length;
			_finally.WriteElement(buffer, nStartPosition);
			nStartPosition -= _finally.Length;
		}
	}
}
