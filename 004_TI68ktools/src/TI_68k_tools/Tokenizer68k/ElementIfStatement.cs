using Utility68k;
namespace Tokenizer68k
{
	/// <summary>
	/// Command line for the "If condition:" statement. This can form part of a 
	/// valid If:Then:EndIf logic or can dribble into an IfThen version.
	/// </summary>
	public class ElementIfStatement : ElementBase
	{
		protected ElementBase		_condition;

		protected ElementSeparator	_separator;		// \n separator before the Then block
		protected ElementThenBlock	_thenBlock;

		protected uint				_nLength;
		protected int				_nIndentAmount;

		public ElementIfStatement(int nIndentAmount, ElementBase condition)
		{
			_nIndentAmount = nIndentAmount;
			_condition = condition;

			_separator = null;
			_thenBlock = null;

			_nLength = 3 + condition.Length;
		}

		// construct the "old style" IfThen element
		public ElementIfStatement(int nIndentAmount, ElementBase condition, ElementSeparator separator, ElementThenBlock thenBlock)
		{
			_nIndentAmount = nIndentAmount;
			_condition = condition;

			_separator = separator;
			_thenBlock = thenBlock;

			_nLength = (uint)(3 + _condition.Length + _separator.Length + _thenBlock.Length);
		}

		// IfTag:Condition:\n
		public override uint Length
		{
			get
			{
				return _nLength;
			}
		}

		public override void WriteElement(byte[] buffer, uint nStartPosition)
		{
			buffer[nStartPosition] = (byte)_nIndentAmount;
			--nStartPosition;
			if (_thenBlock == null)
			{
				buffer[nStartPosition] = (byte)CommandTags.IF_STATEMENT_TAG;						// sec tag
				--nStartPosition;
				buffer[nStartPosition] = (byte)CommandTags.IF_NO_THEN_BLOCK_TAG;
				--nStartPosition;
				_condition.WriteElement(buffer, nStartPosition);
				nStartPosition -= _condition.Length;
			}
			else
			{
				buffer[nStartPosition] = (byte)CommandTags.IF_STATEMENT_TAG;						// sec tag
				--nStartPosition;

				buffer[nStartPosition] = (byte)CommandTags.IF_WITH_THEN_BLOCK_TAG;
				--nStartPosition;

				_condition.WriteElement(buffer, nStartPosition);
				nStartPosition -= _condition.Length;

				_separator.WriteElement(buffer, nStartPosition);
				nStartPosition -= _separator.Length;

				_thenBlock.WriteElement(buffer, nStartPosition);
			}
		}
	}
}
