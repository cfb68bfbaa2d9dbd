/*
 * Checks BCD_Number's nine-byte float encoding and BigInt's byte order by writing known values and
 * comparing the bytes and the decoded results.
 */
using Utility68k;
using Xunit;

namespace Tests
{
	public class Utility68kTests
	{
		[Fact]
		public void BCD_NumberWritesTheTIFloatAndReadsItBack()
		{
			BCD_Number number = new BCD_Number(123.5);
			byte[] buffer = new byte[BCD_Number.Length];
			BCD_Number.WriteValueToBuffer(123.5, buffer);
			// The first two bytes hold 0x4000 plus the decimal exponent, so 1.235E2 gives 0x4002,
			// and the packed digits 1235 follow.
			Assert.Equal(new byte[] { 0x40, 0x02, 0x12, 0x35, 0, 0, 0, 0, 0 }, buffer);
			Assert.Equal(123.5, number.GetValue(), 10);
		}

		[Fact]
		public void BCD_NumberKeepsTheSignAndTheExponent()
		{
			byte[] buffer = new byte[BCD_Number.Length];
			BCD_Number.WriteValueToBuffer(-0.25, buffer);
			// -0.25 is 2.5E-1, so the exponent gives 0x3FFF and the sign sets the top bit, which
			// makes 0xBFFF.
			Assert.Equal(new byte[] { 0xBF, 0xFF, 0x25, 0, 0, 0, 0, 0, 0 }, buffer);
			Assert.Equal(-0.25, new BCD_Number(buffer, 0).GetValue(), 10);

			BCD_Number.WriteValueToBuffer(6.02E+23, buffer);
			Assert.Equal(new byte[] { 0x40, 0x17, 0x60, 0x20, 0, 0, 0, 0, 0 }, buffer);
			Assert.Equal(6.02, new BCD_Number(buffer, 0).GetValue() / 1E+23, 10);
		}

		[Fact]
		public void BigIntReadsBytesInBothOrdersAndWritesThemBack()
		{
			byte[] bytes = new byte[] { 0x01, 0x02, 0x03 };
			// With true the first byte is most significant, giving 0x010203 = 66051, and with
			// false it is 0x030201 = 197121; BinaryValue puts the least significant byte first.
			Assert.Equal("66051", new BigInt(bytes, 0, 3, true).ToString());
			Assert.Equal("197121", new BigInt(bytes, 0, 3, false).ToString());
			Assert.Equal(new byte[] { 0x03, 0x02, 0x01 }, new BigInt("66051").BinaryValue);
		}
	}
}
