/*
 * Chains an ElseIf line and its statements to whatever follows. The three constructors allow that
 * to be an EndIf, another ElseIfBlock or an ElseBlock, so a long ElseIf chain becomes nested
 * blocks. For example, ElseIf, ElseIf, Else, EndIf is built as block1 whose _finally is block2,
 * whose _finally is an ElseBlock. Length sums the three parts, and so it adds up recursively
 * through the chain.
 */
namespace Tokenizer68k
{
	/// <summary>
	/// Acts as the concatenation of the "old style" ElseIf and one of (EndIf, Else, or ElseIf)
	/// </summary>
	public class ElementElseIfBlock : ElementBase
	{
		protected ElementBlock	_statements;
		/// <summary>
		/// Typed as ElementBase so any of the three closing forms can be held here.
		/// </summary>
		protected ElementBase	_finally;
		protected ElementElseIf	_elseif;

		public ElementElseIfBlock(ElementElseIf elseif, ElementBlock statements, ElementEndIf endIf)
		{
			_elseif = elseif;
			_statements = statements;
			_finally = endIf;
		}
		public ElementElseIfBlock(ElementElseIf elseif, ElementBlock statements, ElementElseIfBlock moreElseIf)
		{
			_elseif = elseif;
			_statements = statements;
			_finally = moreElseIf;
		}
		public ElementElseIfBlock(ElementElseIf elseif, ElementBlock statements, ElementElseBlock elseBlock)
		{
			_elseif = elseif;
			_statements = statements;
			_finally = elseBlock;
		}

		public override void WriteElement(byte[] buffer, uint nStartPosition)
		{
			_elseif.WriteElement(buffer, nStartPosition);
			nStartPosition -= _elseif.Length;
			_statements.WriteElement(buffer, nStartPosition);
			nStartPosition -= _statements.Length;
			// The closing part starts just below the statements, where the position was left after
			// the ElseIf and its statements were written.
			_finally.WriteElement(buffer, nStartPosition);
			nStartPosition -= _finally.Length;
		}

		public override uint Length
		{
			get
			{
				return _statements.Length + _finally.Length + _elseif.Length;
			}
		}
	}
}
