/*
 * Converts between double values and a 9-byte packed decimal record: a 16-bit word holding a sign
 * bit and an exponent biased by 16384, followed by 14 BCD digits, two per byte. WriteValueToBuffer
 * formats the double as text and packs its significant digits, SetValue stores a record or copies
 * one, GetValue rebuilds the double from the mantissa and exponent, and GetUsedDecimalPrecision
 * inspects the digit bytes.
 */
using System;
using System.Globalization;


namespace Utility68k
{
	public class BCD_Number
	{
		/// <summary>
		/// Number of BCD digits in the mantissa, filling the 7 digit bytes at two digits per byte.
		/// </summary>
		public const int decimalPrecision=14;
		protected	byte[]	_buffer;
		protected static NumberFormatInfo	numberFormatter=null;
		
		/// <summary>
		/// Lazily builds the shared formatter. Its "." separator lets WriteValueToBuffer look for
		/// '.' whatever the current culture.
		/// </summary>
		protected static void CreateNumberFormatter()
		{
			if(numberFormatter==null)
			{
				numberFormatter=new NumberFormatInfo();
				numberFormatter.NumberDecimalDigits=decimalPrecision;
				numberFormatter.NumberDecimalSeparator=".";
			}
		}

        public BCD_Number(double initialValue)
		{
			SetValue(initialValue);
		}

		public BCD_Number(byte[] bArray,int nPosition)
		{
			SetValue(bArray,nPosition);
		}

		public void SetValue(double newvalue)
		{
			_buffer=new byte[BCD_Number.Length];
			BCD_Number.WriteValueToBuffer(newvalue,_buffer);
		}

		public void SetValue(byte[] bArray,int nPosition)
		{
			_buffer=new byte[BCD_Number.Length];
			// Needs at least Length bytes from nPosition in bArray.
			Array.Copy(bArray,nPosition,_buffer,0,BCD_Number.Length);
		}

		/// <summary>
		/// 2 exponent bytes plus 7 digit bytes.
		/// </summary>
		public static int Length
		{
			get
			{
				return 9;
			}
		}

		public	static	void	WriteValueToBuffer(double	number,	byte[] dest_buffer)
		{
			int	nBufferPos=2;
			BCD_Number.CreateNumberFormatter();
			// Exponent bias; GetValue subtracts the same 16384.
			int	scientific=16384;//Magic Number

			string		sval=number.ToString(BCD_Number.numberFormatter);
			int			nStrPosition=0;
			int			nDigitsWritten=0;
			int			nDecimalPointPosition=-1;
			
			// A leading minus sets bit 15 of the exponent word, which GetValue clears and uses to
			// negate the mantissa.
			if(sval[nStrPosition]=='-')
			{
				nStrPosition++;
				scientific|=0x8000;
			}
			byte	newdig=0;
			bool	bign=false;
			while(nStrPosition<sval.Length && ( (sval[nStrPosition]>='0' && sval[nStrPosition]<='9' ) || sval[nStrPosition]=='.')  )
			{				
				if(sval[nStrPosition]=='.')
				{
					nDecimalPointPosition=nDigitsWritten;
					nStrPosition++;
					continue;
				}
				

				if(sval[nStrPosition]=='0')
				{
					// Zeros before the first nonzero digit are dropped. Those after the decimal
					// point lower the exponent, so "0.05" ends at 16382, exponent -2.
					if(!bign)
					{
						nStrPosition++;
						if(nDecimalPointPosition==-1)
						{//Don't adjust for sci notation if no decimal pt
							continue;
						}
						scientific--;
						continue;
					}
				}
				else
				{
					bign=true;
				}
				// Digit index 0 goes in byte 2's high nybble; the byte is stored once its
				// odd-indexed partner is added.
				if((nDigitsWritten & 1)==0)	//Even digits in high nybble
				{
					newdig=(byte)((sval[nStrPosition]-48) << 4);
				}
				else
				{
					newdig+=(byte)(sval[nStrPosition]-48);
					dest_buffer[nBufferPos]=newdig;
					nBufferPos++;
				}
				nDigitsWritten++;
				nStrPosition++;
			}

			// Exponent = bias - 1 + digits before the point, so "12.5" gives 16385, read back as
			// 1.25e13 * 10^-12.
			scientific--;
			if(nDecimalPointPosition==-1)
			{
				nDecimalPointPosition=nDigitsWritten;
				// An all-zero value like "0" resets the word to the bare bias, dropping any sign
				// bit.
				if(nDigitsWritten==0)
				{
					scientific=16384;
				}
			}
			scientific+=nDecimalPointPosition;

			// Exponent notation adds or subtracts the parsed power, so "1.5E+20" gives 16384 + 20.
			if(nStrPosition<sval.Length && sval[nStrPosition]=='E')
			{
				string exp_str;
				
				switch(sval[nStrPosition+1])
				{
					case '+':
						exp_str=sval.Substring(nStrPosition+2);
						ushort	pos_exp=ushort.Parse(exp_str);
						scientific+=pos_exp;
						break;
					case '-':
						exp_str=sval.Substring(nStrPosition+2);
						ushort	neg_exp=ushort.Parse(exp_str);
						scientific-=neg_exp;
						break;
				}
			}
			// Pads to 14 digits with zeros, and stores a half-filled byte left by an odd digit
			// count.
			while(nDigitsWritten<decimalPrecision)
			{
				if((nDigitsWritten & 1)==0)	//Even digits in high nybble
				{
					newdig=0;
				}
				else
				{
					newdig|=0;
					dest_buffer[nBufferPos]=newdig;
					nBufferPos++;
				}
				nDigitsWritten++;
			}
			dest_buffer[0]=(byte)((scientific>>8) & 0xff);
			dest_buffer[1]=(byte)((scientific) & 0xff);
		}


		public double GetValue()
		{
			bool	bNegative=false;
			ushort	scientific=0;
			scientific+=this._buffer[0];
			scientific<<=8;
			scientific+=this._buffer[1];

			if((scientific&0x8000)!=0)
			{
				scientific-=0x8000;
				bNegative=true;
			}
			// Undoes the bias; the loop then reads the 14 digits as an integer, so the value is
			// mantissa * 10^(exponent - 13).
			int exponent=scientific-16384;
			long mant=0;
			for(int i=0;i<7;i++)
			{
				byte	digit;
				digit=(byte)((this._buffer[2+i]&0xF0)>>4);
				mant*=10;
				mant+=digit;
				digit=(byte)(this._buffer[2+i]&0x0F);
				mant*=10;
				mant+=digit;
			}
			if(bNegative)
			{
				mant*=-1;
			}
			double retval=mant;
			exponent-=13;
			retval*=Math.Pow(10,exponent);
			return(retval);
		}


		/// <summary>
		/// Returns 14 minus the count of leading zero digits, stopping at the first nonzero one; an
		/// all-zero mantissa gives 0.
		/// </summary>
		public int GetUsedDecimalPrecision()
		{
			int	usedDecis=decimalPrecision;
			for(int i=0;i<7;i++)
			{
				byte	digit;
				digit=(byte)((this._buffer[2+i]&0xF0)>>4);
				if(digit!=0)
					break;
				usedDecis--;
				digit=(byte)(this._buffer[2+i]&0x0F);
				if(digit!=0)
					break;
				usedDecis--;
			}
			return(usedDecis);
		}
	}
}
