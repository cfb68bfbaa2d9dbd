/*
 * Two binary-operator elements that write an operator tag followed by its two operands, moving
 * downward from a start position. They differ only in which operand sits directly below the tag:
 * ElementBinaryOperator puts the right one there, ElementRBinaryOperator the left one. Length is
 * computed once in the constructor from the children's lengths, so the children must be complete
 * before construction.
 */
namespace Tokenizer68k
{
	/// <summary>
	/// Summary description for ElementBinaryOperator.
	/// </summary>
	public class ElementBinaryOperator: ElementBase
	{
		protected ElementBase _leftElement;
		protected ElementBase _rightElement;
		protected ushort      _operatorTag;

		protected void CalculateLength()
		{
			// Tags above 255 take two bytes. Example: a one-byte tag with operands of 2 and 10
			// bytes gives a length of 13.
			if(_operatorTag > 255)
			{
				_length = 1 + 1 + _leftElement.Length + _rightElement.Length;
			}
			else
			{
				_length = 1 + _leftElement.Length + _rightElement.Length;
			}
		}

		public override uint Length {
			get {
				return _length;
			}
		}

		protected uint    _length = 0;

		public ElementBinaryOperator(BinaryOperatorTag tag, ElementBase leftElement, ElementBase rightElement)
		{
			_operatorTag = (ushort)tag;
			
			_leftElement = leftElement;
			_rightElement = rightElement;

			CalculateLength();
		}

		public override void WriteElement(byte[] buffer, uint nStartPosition)
		{
			//element base
			if(_operatorTag > 255)
			{
				// The high byte goes at the start position and the low byte below it, matching
				// DetokenOperator.ReadInitialInfo; tag 0x1234 writes 0x12 and then 0x34.
				buffer[nStartPosition] = (byte)(_operatorTag >> 8);
				nStartPosition--;
			}
			buffer[nStartPosition] = (byte)(_operatorTag & 0x00FF);
			nStartPosition--;

			// Each child writes from the current position downward, and the position then drops by
			// that child's Length, so the next child starts just below it.
			_rightElement.WriteElement(buffer, nStartPosition);
			nStartPosition -= _rightElement.Length;
			_leftElement.WriteElement(buffer, nStartPosition);
			nStartPosition -= _leftElement.Length;
			
		}
		
	}
	/// <summary>
	/// Summary description for ElementRBinaryOperator.
	/// </summary>
	public class ElementRBinaryOperator: ElementBase
	{
		
		protected ElementBase _leftElement;
		protected ElementBase _rightElement;
		protected ushort      _operatorTag;

		protected void CalculateLength()
		{
			if(_operatorTag > 255)
			{
				_length = 1 + 1 + _leftElement.Length + _rightElement.Length;
			}
			else
			{
				_length = 1 + _leftElement.Length + _rightElement.Length;
			}
		}

		public override uint Length {
			get {
				return _length;
			}
		}

		protected uint    _length = 0;

		public ElementRBinaryOperator(BinaryOperatorTag tag, ElementBase leftElement, ElementBase rightElement)
		{
			_operatorTag = (ushort)tag;
			
			_leftElement = leftElement;
			_rightElement = rightElement;

			CalculateLength();
		}

		public override void WriteElement(byte[] buffer, uint nStartPosition)
		{
			//element base
			if(_operatorTag > 255)
			{
				buffer[nStartPosition] = (byte)(_operatorTag >> 8);
				nStartPosition--;
			}
			buffer[nStartPosition] = (byte)(_operatorTag & 0x00FF);
			nStartPosition--;

			// Here the left operand goes first, directly below the tag, the reverse of
			// ElementBinaryOperator.
			_leftElement.WriteElement(buffer, nStartPosition);
			nStartPosition -= _leftElement.Length;
			_rightElement.WriteElement(buffer, nStartPosition);
			nStartPosition -= _rightElement.Length;
		}
		
	}
}
