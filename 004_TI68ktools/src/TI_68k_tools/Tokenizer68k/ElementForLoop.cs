using System.Collections;
namespace Tokenizer68k
{
	/// <summary>
	/// For-loop Element object. Uses a Normal Code Block as its loop and calls parameters.
	/// </summary>
	public class ElementForLoop : ElementLoop
	{
		protected int				_nIndentAmount;
		protected ArrayList			_parameters;
		protected ElementBlock		_code;
		protected ElementEndFor		_endFor;
		protected ElementSeparator	_separator;
		protected uint				_nLength;

		public ElementForLoop(int indentAmount, ArrayList parameters, ElementSeparator separator, ElementBlock code, ElementEndFor endFor)
		{
			_parameters = parameters;
			_separator = separator;
			_code = code;
			_endFor = endFor;
			_nIndentAmount = indentAmount;

			_nLength = 6 + separator.Length;
			_nLength += code.Length;
			_nLength += endFor.Length;
			foreach (ElementBase current in parameters)
				_nLength += current.Length;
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
			buffer[nStartPosition] = (byte)CommandTags.FOR_LOOP_TAG;
			--nStartPosition;

			// write all the parameters
			foreach (ElementBase current in _parameters)
			{
				current.WriteElement(buffer, nStartPosition);
				nStartPosition -= current.Length;
			}

			// end up with end paren
			buffer[nStartPosition] = (byte)CommandTags.RIGHT_PAREN_TAG;
			--nStartPosition;

			// write out the separator
			_separator.WriteElement(buffer, nStartPosition);
			nStartPosition -= _separator.Length;

			// write out the code, FROM THIS ELEMENT!
			_code.WriteElement(buffer, nStartPosition);
			nStartPosition -= _code.Length;

			_endFor.WriteElement(buffer, nStartPosition);
			nStartPosition -= _endFor.Length;

			#region write checkpoint
			// writes to previous tags to store how much to jump by
			ushort nCheckpointTag = (ushort)(_nLength - 3);
			buffer[nStartPosition] = (byte) (nCheckpointTag >> 8);
			--nStartPosition;
			buffer[nStartPosition] = (byte) (nCheckpointTag & 0xFF);
			--nStartPosition;
			#endregion
		}
	}
}
