/*
 * Tests of the TI-83 family parsers. A program is tokenized to an exact byte list behind a
 * two-byte length prefix and detokenized back to the same text, and an expression does the same
 * through Parser83Family. The tests also check syntax and unknown-character error positions. Newer
 * commands raise CompatibilityVersion, and the plain TI-83 rejects them when parsing and when
 * detokenizing.
 */
using System.Linq;
using TIParserLib;
using TokenizerZ80;
using Xunit;

namespace Tests
{
	public class Parser83Tests
	{
		// PC-font characters of the TI-83 family: theta, list L, EE, negative
		const char Theta = (char)193, ListL = (char)225, EE = (char)251, Negative = (char)250;

		/// <summary>
		/// Unlike the 68k helper, this one asserts only that parsing and tokenizing succeed. The
		/// callers check the bytes themselves.
		/// </summary>
		static byte[] Tokenize(I_TIParser parser, string text)
		{
			ParsedObject parsed;
			Assert.True(parser.ParseProgram(text, out parsed));
			byte[] bytes;
			Assert.True(parser.Tokenize(parsed, out bytes));
			return bytes;
		}

		[Fact]
		public void ProgramTokenizesToTheCalculatorBytesAndBack()
		{
			string program = "Input \"N\",N\nFor(I,1,N)\n{1,2}→" + ListL + "AB\nEnd\nIf N>10\nThen\nDisp \"BIG\"\nElse\nDisp N\nEnd\n"
				+ "While N>1.5" + EE + Negative + "3\nN/2→N\nEnd\nRepeat N<1\nLbl A\nGoto A\nEnd";
			byte[] tokens = {
				0xDC, 0x2A, 0x4E, 0x2A, 0x2B, 0x4E, 0x3F,	// Input "N",N
				0xD3, 0x49, 0x2B, 0x31, 0x2B, 0x4E, 0x11, 0x3F,	// For(I,1,N)
				0x08, 0x31, 0x2B, 0x32, 0x09, 0x04, 0xEB, 0x41, 0x42, 0x3F,	// {1,2}→ʟAB
				0xD4, 0x3F, 0xCE, 0x4E, 0x6C, 0x31, 0x30, 0x3F, 0xCF, 0x3F,	// End, If N>10, Then
				0xDE, 0x2A, 0x42, 0x49, 0x47, 0x2A, 0x3F, 0xD0, 0x3F, 0xDE, 0x4E, 0x3F, 0xD4, 0x3F,	// Disp "BIG", Else, Disp N, End
				0xD1, 0x4E, 0x6C, 0x31, 0x3A, 0x35, 0x3B, 0xB0, 0x33, 0x3F,	// While N>1.5ᴇ⁻3
				0x4E, 0x83, 0x32, 0x04, 0x4E, 0x3F, 0xD4, 0x3F, 0xD2, 0x4E, 0x6B, 0x31, 0x3F,	// N/2→N, End, Repeat N<1
				0xD6, 0x41, 0x3F, 0xD7, 0x41, 0x3F, 0xD4 };	// Lbl A, Goto A, End
			I_TIParser parser = new Parser83Plus();

			byte[] bytes = Tokenize(parser, program);
			// The prefix is the token count as a low byte followed by 0. The (byte) cast keeps
			// only the low byte, so this form holds while the table stays under 256 bytes.
			Assert.Equal(new byte[] { (byte)tokens.Length, 0 }.Concat(tokens), bytes);

			string text;
			Assert.True(parser.DetokenizeProgram(bytes, 0, bytes.Length, out text));
			Assert.Equal(program, text);
		}

		[Fact]
		public void ExpressionRoundTripsAndIsKeptAsLastTokenizedInput()
		{
			string expression = Negative + "2A²+sin(" + Theta + ")/L₁(1)";
			Parser83Family family = new Parser83Family(TI83FamilySubclass.TI83);
			I_TIParser parser = family;
			ParsedObject parsed;
			Assert.True(parser.ParseExpression(expression, out parsed));
			byte[] bytes;
			Assert.True(parser.Tokenize(parsed, out bytes));
			// The same prefix rule applies: 14 and 0 come before the 14 bytes that follow.
			Assert.Equal(new byte[] { 14, 0, 0xB0, 0x32, 0x41, 0x0D, 0x70, 0xC2, 0x5B, 0x11, 0x83, 0x5D, 0x00, 0x10, 0x31, 0x11 }, bytes);
			// Through the concrete type, LastTokenizedInput is the same array that Tokenize
			// returned.
			Assert.Same(bytes, family.LastTokenizedInput);

			string text;
			Assert.True(parser.DetokenizeExpression(bytes, 0, bytes.Length, out text));
			Assert.Equal(expression, text);
		}

		[Fact]
		public void SyntaxErrorsAndUnknownCharactersGivePositions()
		{
			I_TIParser parser = new Parser84Plus();
			// Index 7 is the start of the second line. The error's length of 4 covers "For(".
			Assert.False(parser.ParseProgram("Disp 1\nFor(I,1)\nEnd"));
			Assert.Equal(7, parser.LastParseError.Position);
			Assert.Equal(4, parser.LastParseError.Length);

			ParsedObject parsed;
			// The § at index 6 fails parsing, and tokenizing that failed result reports the same
			// position.
			Assert.False(parser.ParseProgram("Disp 1§", out parsed));
			Assert.Equal(6, parser.LastParseError.Position);
			byte[] bytes;
			Assert.False(parser.Tokenize(parsed, out bytes));
			Assert.Equal(6, parser.LastTokenizingError.Position);
		}

		[Fact]
		public void NewerTokensRaiseTheCompatibilityVersionAndTheTI83RefusesThem()
		{
			Parser83Plus parser83Plus = new Parser83Plus();
			Tokenize(parser83Plus, "Archive A");
			// Archive alone sets the Plus parser's CompatibilityVersion to 1.
			Assert.Equal(1, parser83Plus.CompatibilityVersion);

			Parser84Plus parser84Plus = new Parser84Plus();
			byte[] bytes = Tokenize(parser84Plus, "Archive A\nClockOn");
			Assert.Equal(new byte[] { 6, 0, 0xBB, 0x68, 0x41, 0x3F, 0xEF, 0x10 }, bytes);
			// Adding ClockOn gives 4 combined with RequiresClockFlag, as the bitwise OR shows.
			Assert.Equal(4 | TI83FamilyFunctionFlags.RequiresClockFlag, parser84Plus.CompatibilityVersion);

			I_TIParser parser83 = new Parser83Family(TI83FamilySubclass.TI83);
			// The TI-83 parser refuses ClockOn both as text and as the tokenized bytes that the 84
			// Plus produced for it.
			Assert.False(parser83.ParseProgram("ClockOn"));
			string text;
			Assert.False(parser83.DetokenizeProgram(new byte[] { 2, 0, 0xEF, 0x10 }, 0, 4, out text));
			Assert.NotNull(parser83.LastTokenizingError);
		}
	}
}
