namespace Tokenizer68k
{
	/// <summary>
	/// The Infinite "Loop" loop. Just runs the code over and over with a separator between
	/// the header and code block parts.
	/// </summary>
	public class ElementLoopLoop : ElementLoop
	{
		protected ElementBlock		_code;
		protected ElementSeparator	_separator;
		protected ElementEndLoop    _endLoop;
		protected int				_nIndentAmount;

		public ElementLoopLoop(int indentAmount, ElementSeparator separator, ElementBlock code, ElementEndLoop endLoop)
		{
			_nIndentAmount = indentAmount;
			_separator = separator;
			_code = code;
			_endLoop = endLoop;
		}

		public override uint Length
		{
			get
			{
				return 3 + _separator.Length + _code.Length + _endLoop.Length +
						2; // jumper variable
			}
		}

		public override void WriteElement(byte[] buffer, uint nStartPosition)
		{
			_nStartPosition = nStartPosition; // mark position in stack

			_nStartPosition = nStartPosition; // mark position in stack

			buffer[nStartPosition] = (byte)_nIndentAmount;
			--nStartPosition;
			buffer[nStartPosition] = (byte)CommandTags.IF_STATEMENT_TAG;
			--nStartPosition;
			buffer[nStartPosition] = (byte)CommandTags.LOOP_LOOP_TAG;
			--nStartPosition;

			// write out the separator
			_separator.WriteElement(buffer, nStartPosition);
			nStartPosition -= _separator.Length;

			_code.WriteElement(buffer, nStartPosition);
			nStartPosition -= _code.Length;

			_endLoop.WriteElement(buffer, nStartPosition);
			nStartPosition -= _endLoop.Length;

			// writes to previous tags to store how much to jump by
			ushort nCheckpointTag = (ushort)(Length - 3);
			buffer[nStartPosition] = (byte) (nCheckpointTag >> 8);
			--nStartPosition;
			buffer[nStartPosition] = (byte) (nCheckpointTag & 0xFF);
			--nStartPosition;
		}
	}
}
