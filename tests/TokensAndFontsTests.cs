/*
 * Checks TokensAndFonts conversions between calculator character bytes and PC font strings in both
 * directions, for the 68k and TI-86 sets. It also checks the conversion of underscore-delimited
 * ASCII token names to PC characters and back, and SafeToUpper. The round-trip assertions require
 * every mapping used to be reversible for the bytes tested.
 */
using TITokensAndFonts;
using Xunit;

namespace Tests
{
	public class TokensAndFontsTests
	{
		[Fact]
		public void The68kPCFontRoundTripsThroughTheCalculatorBytes()
		{
			// store arrow, theta, less or equal, pi, exponent mark, negative sign, 'a'
			byte[] calculator = new byte[] { 0x16, 0x88, 0x9C, 0x8C, 0x95, 0xAD, 0x61 };
			string pc = TokensAndFonts.ConvertInternalToPC(calculator, 0, calculator.Length, TIInternalCharacterSet.TI_92_CHARACTER_SET, TIPCFont.TI_PC_FONT_EXTENSION);
			Assert.Equal("\u0016\u02C6\u0153\u00B1\u2013\u00AAa", pc);
			Assert.Equal(calculator, TokensAndFonts.ConvertPCToInternal(pc, TIPCFont.TI_PC_FONT_EXTENSION, TIInternalCharacterSet.TI_92_CHARACTER_SET));

			byte[] all = new byte[256];
			for (int i = 0; i < 256; i++)
				all[i] = (byte)i;
			// All 256 byte values go out under ARGOS_V1 and FONTID_FULL_CHARACTER and come back
			// under FontAlternate and Standard. The test passes only if each byte maps to a
			// distinct character and back to itself.
			string allPC = TokensAndFonts.ConvertInternalToPC(all, 0, 256, TIInternalCharacterSet.ARGOS_V1, TIPCFont.FONTID_FULL_CHARACTER);
			Assert.Equal(all, TokensAndFonts.ConvertPCToInternal(allPC, TIPCFont.FontAlternate, TIInternalCharacterSet.Standard));
		}

		[Fact]
		public void TheTI86PCFontIsTheWindows1252Decoding()
		{
			// newline 0xD6, "ft", unit arrow 0x05, "in"
			byte[] calculator = new byte[] { 0xD6, 0x66, 0x74, 0x05, 0x69, 0x6E };
			string pc = TokensAndFonts.ConvertInternalToPC(calculator, 0, calculator.Length, TIInternalCharacterSet.TI86, TIPCFont.TI86);
			// Here each byte becomes the character with the same code: 0xD6 gives U+00D6 and 0x05
			// gives U+0005.
			Assert.Equal("\u00D6ft\u0005in", pc);
			Assert.Equal(calculator, TokensAndFonts.ConvertPCToInternal(pc, TIPCFont.TI86, TIInternalCharacterSet.TI86));
		}

		[Fact]
		public void AsciiTokensBecomePCFontCharactersAndBack()
		{
			Assert.Equal("a\u02C6", TokensAndFonts.ConvertAsciiTokensToPCFont("a_theta_", TIPCFont.OS_68k_89));
			Assert.Equal("a_theta_", TokensAndFonts.ConvertPCFontToAsciiTokens("a\u02C6", TIPCFont.OS_68k_92P));
			// Neighbouring names share an underscore, so "_SIGMA_", "x" and "_^2_" give U+00C6, x
			// and U+0012.
			Assert.Equal("\u00C6x\u0012", TokensAndFonts.ConvertAsciiTokensToPCFont("_SIGMA_x_^2_", TIPCFont.TI86));
			Assert.Equal("\u00CB", TokensAndFonts.ConvertAsciiTokensToPCFont("_xmean_", TIPCFont.TI86));
		}

		[Fact]
		public void SafeToUpperChangesOnlyTheLettersAToZ()
		{
			// Only "prGm" changes, while the accented letter, the circumflex, the underscore and
			// the digit stay as they are.
			Assert.Equal("PRGM\u00E9\u02C6_1", TokensAndFonts.SafeToUpper("prGm\u00E9\u02C6_1"));
		}
	}
}
