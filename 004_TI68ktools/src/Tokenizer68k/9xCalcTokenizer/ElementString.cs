/*
 * Writes raw bytes as a string token: tag 45 and a zero byte at the top, the bytes in ascending
 * order below, and a zero byte under them.
 */
namespace Tokenizer68k
{
	/// <summary>
	/// Summary description for ElementString.
	/// </summary>
	public class ElementString: ElementBase
	{
		protected byte[] _bytes;
		public ElementString(byte[] bytes)
		{
			_bytes = bytes;
		}

		#region IToken methods:
		public override uint Length {
			get {
				return (uint)(2 + _bytes.Length + 1);
			}
		}

		public override void WriteElement(byte[] buffer, uint nStartPosition)
		{
			buffer[nStartPosition] = 45;
			nStartPosition--;
			buffer[nStartPosition] = (byte)0;
			nStartPosition--;
			// The position jumps to the bottom to write the lower zero, then climbs back writing
			// the bytes upward. Example: two bytes at start 10 fill positions 7 and 8, with a zero
			// at 6.
			nStartPosition -= (uint)_bytes.Length;
			buffer[nStartPosition] = 0;
			nStartPosition++;
			for(int i = 0; i < _bytes.Length; i++)
			{
				buffer[nStartPosition] = _bytes[i];
				nStartPosition++;
			}
		}
		#endregion
	}
}
