/*
 * Writes a degree-minute-second value downward: tag 205, the degrees, the optional minutes and
 * seconds, then closing tag 229. DetokenDMS reads this layout back.
 */
using System;

namespace Tokenizer68k
{
	/// <summary>
	/// Summary description for ElementDMS.
	/// </summary>
	public class ElementDMS: ElementBase
	{
		
		protected ElementBase _degrees;
		protected ElementBase _minutes;
		protected ElementBase _seconds;
		protected uint        _nLength;
		
		public ElementDMS(ElementBase degrees)
		{
			_degrees = degrees;
			// The two 1s count the opening and closing tags; AddMinutes and AddSeconds grow the
			// length as those parts arrive.
			_nLength = 1 + _degrees.Length + 1;
			_minutes = null;
			_seconds = null;
		}
		/// <summary>
		/// Each part can be assigned only once; a second call throws.
		/// </summary>
		public void AddMinutes(ElementBase minutes)
		{
			if(_minutes != null)
			{
				throw new Exception("Minutes already assigned");
			}
			_minutes = minutes;
			_nLength += _minutes.Length;
		}

		public void AddSeconds(ElementBase seconds)
		{
			if(_seconds != null)
			{
				throw new Exception("Seconds already assigned");
			}
			_seconds = seconds;
			_nLength += _seconds.Length;
		}

		public override uint Length {
			get {
				return _nLength;
			}
		}
		public override void WriteElement(byte[] buffer, uint nStartPosition)
		{
			buffer[nStartPosition] = 205;
			nStartPosition--;
			_degrees.WriteElement(buffer, nStartPosition);
			nStartPosition -= _degrees.Length;
			if(_minutes != null)
			{
				_minutes.WriteElement(buffer, nStartPosition);
				nStartPosition -= _minutes.Length;
			}
			if(_seconds != null)
			{
				_seconds.WriteElement(buffer, nStartPosition);
				nStartPosition -= _seconds.Length;
			}
			// The closing tag lands just below whatever parts were written, for example at
			// start-1-degrees length when there are no minutes or seconds.
			buffer[nStartPosition] = 229;
			nStartPosition--;
		}
		
	}
}
