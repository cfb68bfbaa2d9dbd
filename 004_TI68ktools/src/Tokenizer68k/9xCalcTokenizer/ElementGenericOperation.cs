/*
 * Writes an operation tag followed by zero to three operands, moving downward in the order child1,
 * child2, child3. Each constructor sets the tag size, one byte or two for tags above 255, and adds
 * the lengths of the children it receives, so Length is fixed at construction.
 */
namespace Tokenizer68k
{
	/// <summary>
	/// Summary description for ElementGenericOperation.
	/// </summary>
	public class ElementGenericOperation: ElementBase
	{
		protected ElementBase _child1;
		protected ElementBase _child2;
		protected ElementBase _child3;

		protected ushort      _tag;
		protected uint        _nLength;

		public ElementGenericOperation(ushort tag)
		{
			_tag = tag;
			_child1 = null;
			_child2 = null;
			_child3 = null;
			
			if(tag > 255)
				_nLength = 2;
			else
				_nLength = 1;
		}

		/// <summary>
		/// Passing null here throws NullReferenceException when its Length is read.
		/// </summary>
		public ElementGenericOperation(ushort tag, ElementBase child1)
		{
			_tag = tag;
			_child1 = child1;
			_child2 = null;
			_child3 = null;

			if(tag > 255)
				_nLength = 2;
			else
				_nLength = 1;
			_nLength += _child1.Length;
		}
		
		/// <summary>
		/// Example: a one-byte tag with children of 3 and 10 bytes gives a Length of 14.
		/// </summary>
		public ElementGenericOperation(ushort tag, ElementBase child1, ElementBase child2)
		{
			_tag = tag;
			_child1 = child1;
			_child2 = child2;
			_child3 = null;

			if(tag > 255)
				_nLength = 2;
			else
				_nLength = 1;

			_nLength += _child1.Length;
			_nLength += _child2.Length;
		}
		
		public ElementGenericOperation(ushort tag, ElementBase child1, ElementBase child2, ElementBase child3)
		{
			_tag = tag;
			_child1 = child1;
			_child2 = child2;
			_child3 = child3;

			if(tag > 255)
				_nLength = 2;
			else
				_nLength = 1;

			_nLength += _child1.Length;
			_nLength += _child2.Length;
			_nLength += _child3.Length;
		}

		public override uint Length {
			get {
				return _nLength;
			}
		}
		public override void WriteElement(byte[] buffer, uint nStartPosition)
		{
			//element base
			if(_tag > 255)
			{
				// The high byte goes first at the start position and the low byte below it, as in
				// the other operator elements.
				buffer[nStartPosition] = (byte)(_tag >> 8);
				nStartPosition--;
			}
			buffer[nStartPosition] = (byte)(_tag & 0x00FF);
			nStartPosition--;

			// Null children are skipped, which keeps the slots the shorter constructors leave
			// unset out of the output.
			if(_child1 != null)
			{
				_child1.WriteElement(buffer, nStartPosition);
				nStartPosition -= _child1.Length;
			}

			if(_child2 != null)
			{
				_child2.WriteElement(buffer, nStartPosition);
				nStartPosition -= _child2.Length;
			}

			if(_child3 != null)
			{
				_child3.WriteElement(buffer, nStartPosition);
				nStartPosition -= _child3.Length;
			}
		}

	}
}
