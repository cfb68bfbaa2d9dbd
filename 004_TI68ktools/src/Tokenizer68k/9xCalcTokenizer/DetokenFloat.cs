/*
 * Turns a tag-35 floating-point token back into calculator text. ReadInitialInfo reads the BCD
 * number stored directly below the tag, and DecideFormat turns it into _formatted once.
 * OutputToken later rewrites that text character by character, swapping in converted exponent and
 * minus characters. Whether the text carries an exponent also sets PrecedenceLevel, which a parent
 * operator reads before printing.
 */
using System;
using System.Text;
using System.Globalization;
using Utility68k;

namespace Tokenizer68k
{
	/// <summary>
	/// Summary description for DetokenFloat.
	/// </summary>
	public class DetokenFloat: DetokenBase
	{

		#region Members
		protected BCD_Number  _value;
		protected bool        _bUseENotation;
		protected int         _precision;
		protected string      _formatted;

		#endregion

		public DetokenFloat()
		{
			_value = null;
		}

		#region Public Interface
		public override int PrecedenceLevel
		{
			get
			{
				// Exponent form reports 8, so an operator with a lower level wraps the number in
				// parentheses; plain decimals report 0.
				if(_bUseENotation)
					return 8;
				else
					return 0;
			}
		}
		public override int ReadInitialInfo(byte[] bArray, int nPosition)
		{
			if(bArray[nPosition] != 35)
				throw new Exception("DetokenFloat read bad tag");
			_value = new BCD_Number(bArray, nPosition-BCD_Number.Length); //first is the tag
			DecideFormat();	
			// The count covers the tag plus the BCD bytes that sit directly below it.
			return 1+BCD_Number.Length;
		}

		protected void DecideFormat()
		{
			_precision = _value.GetUsedDecimalPrecision();
			// The precision is raised to at least 2 before it goes into the format info.
			if(_precision < 2)
				_precision = 2;

			NumberFormatInfo info = new NumberFormatInfo();
			info.NumberDecimalDigits = _precision;
			_formatted = _value.GetValue().ToString(info);
			if(_formatted.IndexOf('E') >= 0 || _formatted.IndexOf('e') >= 0)
			{
				_bUseENotation = true;
			}
			else
			{
				// Without an exponent, text lacking a decimal point gets one appended, so 5
				// becomes "5.".
				if(_formatted.IndexOf(".") == -1)
					_formatted += ".";

				_bUseENotation = false;
			}
		}

		public override void OutputToken(StringBuilder sb)
		{
			//deal with exponential notation and negatives
			for(int i = 0; i < _formatted.Length; i++)
			{
				if(_formatted[i] == 'E' || _formatted[i] == 'e')
				{
					byte[] exponentBytes = new byte[] { 150 };
					// Byte 150 is converted from the system default code page to UTF-16, whose
					// bytes come in little-endian pairs; the loop rebuilds each char from its
					// pair.
					byte[] unicodeBytes = Encoding.Convert(Encoding.Default, Encoding.Unicode, exponentBytes);
					for(int j = 0; j < unicodeBytes.Length; j += 2)
					{
						int nChar = unicodeBytes[j + 1];
						nChar <<= 8;
						nChar += unicodeBytes[j];
						sb.Append((char)nChar);
					}
				}
				else if(_formatted[i] == '-')
				{
					// Every '-' is replaced the same way, using byte 170, and a '+' is dropped, so
					// "-1.5E+20" prints as the converted minus, 1.5, the converted exponent
					// character and 20.
					byte[] minusBytes = new byte[] { 170 };
					byte[] unicodeBytes = Encoding.Convert(Encoding.Default, Encoding.Unicode, minusBytes);
					for(int j = 0; j < unicodeBytes.Length; j += 2)
					{
						int nChar = unicodeBytes[j + 1];
						nChar <<= 8;
						nChar += unicodeBytes[j];
						sb.Append((char)nChar);
					}
				}
				else if(_formatted[i] == '+')
					continue;
				else
					sb.Append(_formatted[i]); //we don't have to convert anything first, since numbers are basic
			}
		}

		#endregion


	}
}
