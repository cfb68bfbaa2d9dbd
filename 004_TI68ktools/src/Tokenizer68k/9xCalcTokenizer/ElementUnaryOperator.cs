/*
 * Writes a unary operator as its one- or two-byte tag, followed directly below by its operand.
 */
namespace Tokenizer68k
{
	/// <summary>
	/// Summary description for ElementUnaryOperator.
	/// </summary>
	public class ElementUnaryOperator: ElementBase
	{
		protected ElementBase _child;
		protected ushort      _tag;

		public ElementUnaryOperator(UnaryOperatorTag tag, ElementBase operrand)
		{
			_child = operrand;
			_tag = (ushort)tag;
		}

	
		/// <summary>
		/// This is computed on every access from the child's current Length, unlike the binary
		/// elements, which store theirs at construction.
		/// </summary>
		public override uint Length {
			get
			{
				if(_tag > 255)
				{
					return (uint)(1 + 1 + _child.Length);
				}
				else
				{
					return (uint)(1 + _child.Length);
				}
			}
		}
	

		public override void WriteElement(byte[] buffer, uint nStartPosition)
		{
			//element base
			if(_tag > 255)
			{
				// The high byte goes at the start position and the low byte below it, the order
				// DetokenOperator checks.
				buffer[nStartPosition] = (byte)(_tag >> 8);
				nStartPosition--;
			}
			buffer[nStartPosition] = (byte)(_tag & 0x00FF);
			nStartPosition--;

			_child.WriteElement(buffer, nStartPosition);
			nStartPosition -= _child.Length;
		}
		
	}
}
