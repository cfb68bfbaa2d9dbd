/*
 * Tests of the TI-73 parser. A program and an expression are tokenized to exact byte arrays and
 * detokenized back to the same text. A conversion between units of different kinds is checked to
 * fail with the UnitMismatch message, and tokenizing and detokenizing errors are checked to report
 * where they occur.
 */
using ProgramEditorResourceManager;
using TIParserLib;
using TokenizerZ80;
using Xunit;

namespace Tests
{
	public class Parser73Tests
	{
		[Fact]
		public void ProgramTokenizesToItsBytesAndDetokenizesBack()
		{
			string program = "Disp \"HI\"\nFor(I,1,3)\nIf I=2\nThen\nDisp 3\u20444\nEnd\nEnd\n{1,2}\u2192\u00E1AB\nLbl C1\nDisp 3ft\u25BAin";
			byte[] expected = {
				0x34, 0x00,
				0xDE, 0x2A, 0x48, 0x49, 0x2A, 0x3F,
				0xD3, 0x49, 0x2B, 0x31, 0x2B, 0x33, 0x11, 0x3F,
				0xCE, 0x49, 0x6A, 0x32, 0x3F, 0xCF, 0x3F,
				0xDE, 0x33, 0xF0, 0x34, 0x3F, 0xD4, 0x3F, 0xD4, 0x3F,
				0x08, 0x31, 0x2B, 0x32, 0x09, 0x04, 0xEB, 0x41, 0x42, 0x3F,
				0xD6, 0x43, 0x31, 0x3F,
				0xDE, 0x33, 0xF8, 0x15, 0xF8, 0x02, 0xF8, 0x14 };
			I_TIParser parser = new Parser73();
			ParsedObject parsed;
			byte[] bytes;
			string text;

			Assert.True(parser.ParseProgram(program, out parsed));
			Assert.True(parser.Tokenize(parsed, out bytes));
			Assert.Equal(expected, bytes);
			// LastTokenizedInput is the very array that Tokenize returned, not a copy.
			Assert.Same(bytes, ((Parser73)parser).LastTokenizedInput);
			Assert.True(parser.DetokenizeProgram(bytes, 0, bytes.Length, out text));
			Assert.Equal(program, text);
		}

		[Fact]
		public void ExpressionTokenizesToItsBytesAndDetokenizesBack()
		{
			string expression = "1.5\u00FB\u00FA2+\u221A(A\u00B2)";
			I_TIParser parser = new Parser73();
			ParsedObject parsed;
			byte[] bytes;
			string text;

			Assert.True(parser.ParseExpression(expression, out parsed));
			Assert.True(parser.Tokenize(parsed, out bytes));
			Assert.Equal(new byte[] { 0x0B, 0x00, 0x31, 0x3A, 0x35, 0x3B, 0xB0, 0x32, 0x70, 0xBC, 0x41, 0x0D, 0x11 }, bytes);
			Assert.True(parser.DetokenizeExpression(bytes, 0, bytes.Length, out text));
			Assert.Equal(expression, text);
		}

		[Fact]
		public void ConvertingBetweenMeasurementsIsAParseError()
		{
			I_TIParser parser = new Parser73();

			Assert.False(parser.ParseProgram("Disp 3ft\u25BAsec"));
			Assert.Equal(GlobalResources.LoadString("UnitMismatch"), parser.LastParseError.Message);
			Assert.Equal(8, parser.LastParseError.Position);
			Assert.Equal(1, parser.LastParseError.Length);
		}

		[Fact]
		public void TokenizingErrorsNameWhereTheyStand()
		{
			I_TIParser parser = new Parser73();
			ParsedObject parsed;
			byte[] bytes;
			string text;

			// The program parses but does not tokenize, and position 7 is the lower-case i inside
			// the string.
			Assert.True(parser.ParseProgram("Disp \"Hi\"", out parsed));
			Assert.False(parser.Tokenize(parsed, out bytes));
			Assert.Equal(7, parser.LastTokenizingError.Position);

			// The failing position is 3, the last byte, 0x25. The message is the TagNotFound
			// format with that byte written in hex.
			Assert.False(parser.DetokenizeProgram(new byte[] { 0x02, 0x00, 0xDE, 0x25 }, 0, 4, out text));
			Assert.Equal(3, parser.LastTokenizingError.Position);
			Assert.Equal(string.Format(GlobalResources.LoadString("TagNotFound"), "25"), parser.LastTokenizingError.Message);
		}
	}
}
