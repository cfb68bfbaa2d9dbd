/*
 * Writes a list as tag 217, each member in ArrayList order, then closing tag 229 below them.
 */
using System.Collections;

namespace Tokenizer68k
{
	/// <summary>
	/// Summary description for ElementList.
	/// </summary>
	public class ElementList : ElementBase
	{
		protected ArrayList _children;
		protected uint     _nLength;
		public ElementList(ArrayList membersOfList)
		{
			_children = membersOfList;
			// The 2 covers the two tags, so an empty list takes two bytes. Lengths are summed
			// once, and the ArrayList is kept by reference, so it must not change afterwards; a
			// member that is not an ElementBase throws InvalidCastException.
			_nLength = 2;
			foreach(ElementBase t in _children)
			{
				_nLength += t.Length;
			}
		}

		public override uint Length {
			get {
				return _nLength;
			}
		}

		public int Count
		{
			get
			{
				return _children.Count;
			}
		}

		public override void WriteElement(byte[] buffer, uint nStartPosition)
		{
			buffer[nStartPosition] = 217;
			nStartPosition--;
			foreach(ElementBase t in _children)
			{
				t.WriteElement(buffer, nStartPosition);
				nStartPosition -= t.Length;
			}
			buffer[nStartPosition] = 229;
			nStartPosition--;
		}
	}
}
