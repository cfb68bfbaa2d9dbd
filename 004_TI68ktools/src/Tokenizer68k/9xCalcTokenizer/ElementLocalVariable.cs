/*
 * Wraps another variable element behind tag 240 and passes ToString through to it;
 * DetokenLocalVariable reads this back.
 */
namespace Tokenizer68k
{
	/// <summary>
	/// Summary description for ElementLocalVariable.
	/// </summary>
	public class ElementLocalVariable: ElementVariable
	{
		protected ElementVariable _varEncapsulated;
		protected uint            _nLength;

		public ElementLocalVariable(ElementVariable encapsulatedVar)
		{
			_varEncapsulated = encapsulatedVar;
			// This is one byte for the tag plus the wrapped variable, whose length is read only
			// once, here.
			_nLength = 1 + _varEncapsulated.Length;
		}
		
		public override uint Length {
			get {
				return _nLength;
			}
		}

		public override void WriteElement(byte[] buffer, uint nStartPosition)
		{
			buffer[nStartPosition] = 240;
			nStartPosition--;
			// The wrapped variable starts directly below the tag.
			_varEncapsulated.WriteElement(buffer, nStartPosition);
		}
		
		public override string ToString()
		{
			return _varEncapsulated.ToString();
		}
	}
}
