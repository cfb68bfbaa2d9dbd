namespace Tokenizer68k
{
	/// <summary>
	/// While loop for the TI-68k command line. Gets a condition and a command block to
	/// execute on the condition.
	/// </summary>
	public class ElementWhileLoop : ElementLoop
	{
		protected int				_nIndentAmount;
		protected ElementBase		_condition;
		protected ElementBlock		_code;
		protected ElementEndWhile	_endWhile;
		protected ElementSeparator	_separator;
		protected uint				_nLength;

		public ElementWhileLoop(int indentAmount, ElementBase condition, ElementSeparator separator, ElementBlock code, ElementEndWhile endWhile)
		{
			_condition = condition;
			_separator = separator;
			_code = code;
			_endWhile = endWhile;
			_nIndentAmount = indentAmount;

			_nLength = 5; // Tag, Tag then TwoTagOverhead
			_nLength += _condition.Length;
			_nLength += _separator.Length;
			_nLength += _code.Length;
			_nLength += _endWhile.Length;
		}

		public override uint Length
		{
			get
			{
				return _nLength;
			}
		}

		public override void WriteElement(byte [] buffer, uint nStartPosition)
		{
			_nStartPosition = nStartPosition; // mark position in stack

			buffer[nStartPosition] = (byte)_nIndentAmount;
			--nStartPosition;
			buffer[nStartPosition] = (byte)CommandTags.IF_STATEMENT_TAG;
			--nStartPosition;
			buffer[nStartPosition] = (byte)CommandTags.WHILE_LOOP_TAG;
			--nStartPosition;
			_condition.WriteElement(buffer, nStartPosition);
			nStartPosition -= _condition.Length;
			_separator.WriteElement(buffer, nStartPosition);
			nStartPosition -= _separator.Length;
			_code.WriteElement(buffer, nStartPosition);
			nStartPosition -= _code.Length;
			_endWhile.WriteElement(buffer, nStartPosition);
			nStartPosition -= _endWhile.Length;

			// writes to previous tags to store how much to jump by
			ushort nCheckpointTag = (ushort)(_nLength - 3);
			buffer[nStartPosition] = (byte) (nCheckpointTag >> 8);
			--nStartPosition;
			buffer[nStartPosition] = (byte) (nCheckpointTag & 0xFF);
			--nStartPosition;
		}
	}
}
