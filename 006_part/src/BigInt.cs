/*
 * Holds an unsigned integer as a string of decimal digits, built either directly or from bytes.
 * The byte constructors add a power of two for each set bit, using string addition to double the
 * power. BinaryValue goes the other way, repeatedly halving the decimal digits to collect bits and
 * returning the bytes least significant first.
 */
using System.IO;
using System.Text;


namespace Utility68k
{
	public class BigInt
	{
		private	string	_strDigits;

		public BigInt(string strDigits)
		{
			_strDigits=strDigits;
		}
		public BigInt(byte[] binaryInput,int start,int length,bool bMSB_First)
		{
			if(bMSB_First)
			{
				ConstructMSBFirst(binaryInput,start,length);
			}
			else
			{
				ConstructLSBFirst(binaryInput,start,length);
			}
		}
		
		/// <summary>
		/// Schoolbook addition from the rightmost digits with carry. Digits come out reversed and
		/// are flipped at the end; only plain digit strings are handled.
		/// </summary>
		private	static	BigInt Add(BigInt num1,BigInt num2)
		{
		    string num1string=num1.ToString();
		    string num2string=num2.ToString();
			int i=num1string.Length-1;
			int j=num2string.Length-1;
			
			int n1,n2;
			StringBuilder	sb=new StringBuilder(num1string.Length);

			int carry=0;
			// Runs on while carry is left, so "5" + "5" produces a second digit, "10".
			for(;i>=0 || j>=0 || carry>0;i--,j--)
			{
				n1=0;
				n2=0;
				if(i>=0)
					n1=num1string[i]-'0';
				if(j>=0)
					n2=num2string[j]-'0';
				carry+=n1+n2;
				int result=carry%10;
				sb.Append(result);
				carry=(carry-result)/10;
			}

			string	reverse=sb.ToString();

			sb=new StringBuilder(reverse.Length);
			for(int i1=reverse.Length-1;i1>=0;i1--)
			{
				sb.Append(reverse[i1]);
			}
			return(new BigInt(sb.ToString()));
		}


		/// <summary>
		/// Treats the last byte as least significant, so { 0x01, 0x00 } gives "256".
		/// </summary>
		private void ConstructMSBFirst(byte[] binaryInput,int start,int length)
		{
			int	i;

			BigInt binaryNumberValue=new BigInt("0");
			BigInt power2_val=new BigInt("1");
			for(i=start+length-1;i>=start;i--)
			{
				int	cRemainder=binaryInput[i];
				for(int k=0;k<8;k++)
				{
					if((cRemainder & 1)==1)
					{
						binaryNumberValue=BigInt.Add(binaryNumberValue,power2_val);
					}
					cRemainder>>=1;
					// Doubling by adding the power to itself keeps it at 2^bit for the next bit.
					power2_val=BigInt.Add(power2_val,power2_val);
				}
			}
			this._strDigits=binaryNumberValue.ToString();
		}
		private void ConstructLSBFirst(byte[] binaryInput,int start,int length)
		{
			int	i;
			BigInt binaryNumberValue=new BigInt("0");
			BigInt power2_val=new BigInt("1");
			for(i=start;i<start+length;i++)
			{
				int	cRemainder=binaryInput[i];
				for(int k=0;k<8;k++)
				{
					if((cRemainder & 1)==1)
					{
						binaryNumberValue=BigInt.Add(binaryNumberValue,power2_val);
					}
					cRemainder>>=1;
					power2_val=BigInt.Add(power2_val,power2_val);
				}
			}
			this._strDigits=binaryNumberValue.ToString();
		}
		/// <summary>
		/// Divides the decimal digits by 2 in place. Each remainder bit fills the current byte from
		/// bit 0 upward, so "256" yields { 0x00, 0x01 }.
		/// </summary>
		public byte[] BinaryValue
		{
			get
			{
				int	i;
				
				int[] digits=new int[this._strDigits.Length];
				
				for(i=0;i<digits.Length;i++)
				{
					digits[i]=this._strDigits[i]-'0';
				}

				MemoryStream	mstream=new MemoryStream(4);

				int	thisByte=1;
				int	thisChar=0;

				while(true)
				{
					int lastdigit=digits[digits.Length-1];
					if((lastdigit & 1)==1)
						thisChar+=thisByte;
					thisByte<<=1;
					for(i=0;i<digits.Length;i++)
					{
						// An odd digit passes 10 to the next lower digit before halving, giving
						// long division by 2.
						if((digits[i]&1)==1 && i<digits.Length-1)
						{
							digits[i+1]+=10;
						}
						digits[i]>>=1;
					}
					// The zero test runs only at byte boundaries. A final all-zero byte is left
					// out, so "0" returns an empty array.
					if(thisByte==256)
					{
						for(i=0;i<digits.Length;i++)
						{
							if(digits[i]!=0)
								break;
						}
						if(i==digits.Length)
						{
							if(thisChar==0)
								break;
							mstream.WriteByte((byte)thisChar);
							break;
						}
						mstream.WriteByte((byte)thisChar);
						thisByte=1;
						thisChar=0;
					}
				}
				return(mstream.ToArray());
			}
		}
		public override string ToString()
		{
			return(this._strDigits);
		}
	}
}
