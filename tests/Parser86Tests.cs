/*
 * Exercises Parser86 through I_TIParser by parsing text into tokens, turning them into bytes with
 * Tokenize, and detokenizing them back to the same text. The other tests check which body prefixes
 * detokenizing accepts and where parse and tokenizing errors are reported.
 */
using System;
using TIParserLib;
using TokenizerZ80;
using Xunit;

namespace Tests
{
	public class Parser86Tests
	{
		//PC font: 0x1C store arrow, 0xE5 conversion arrow, 0xC6 capital sigma
		private const string Program = "Lbl X\nFor(I,1,5)\nDisp I\nEnd\nIf A<5\nThen\nDisp \"HI\"\nEnd\n" +
			"3ft\u00E5in\u001CLEN\n\u00C6x+y1\u001CB\n2 3A+sin xMin\u001CQ\nGoto X";

		/// <summary>
		/// Builds a two-byte header whose first byte holds the body length and whose second byte
		/// stays zero, followed by the body. For example, WithHeader(0x8E, 0x27, 0xC9) gives {3, 0,
		/// 0x8E, 0x27, 0xC9}.
		/// </summary>
		private static byte[] WithHeader(params byte[] body)
		{
			byte[] bytes = new byte[body.Length + 2];
			bytes[0] = (byte)body.Length;
			Array.Copy(body, 0, bytes, 2, body.Length);
			return bytes;
		}

		[Fact]
		public void TokenizedProgramDetokenizesToTheSameText()
		{
			I_TIParser parser = new Parser86();
			Assert.True(parser.ParseProgram(Program));
			byte[] tokens = ((Parser86)parser).LastTokenizedInput;
			byte[] bytes;
			Assert.True(parser.Tokenize(new ParsedObject(tokens), out bytes));
			string text;
			Assert.True(parser.DetokenizeProgram(bytes, 0, bytes.Length, out text));
			Assert.Equal(Program, text);

			// Detokenizing must still return the original text after the prefix 0x8E 0x29 is added
			// in front of the same tokens.
			byte[] protectedBytes = new byte[tokens.Length + 2];
			protectedBytes[0] = 0x8E;
			protectedBytes[1] = 0x29;
			tokens.CopyTo(protectedBytes, 2);
			bytes = WithHeader(protectedBytes);
			Assert.True(parser.DetokenizeProgram(bytes, 0, bytes.Length, out text));
			Assert.Equal(Program, text);
		}

		[Fact]
		public void UnitConversionComesOutInTheExpressionBytes()
		{
			I_TIParser parser = new Parser86();
			ParsedObject parsed;
			Assert.True(parser.ParseExpression("3ft\u00E5in", out parsed));
			Assert.Equal(new byte[] { 0x44, (byte)'3', 0, 0x3E, 0x34, (byte)'f', (byte)'t', 0x34, (byte)'i', (byte)'n' }, (byte[])parsed.Data);
			byte[] bytes;
			Assert.True(parser.Tokenize(parsed, out bytes));
			string text;
			Assert.True(parser.DetokenizeExpression(bytes, 0, bytes.Length, out text));
			Assert.Equal("3ft\u00E5in", text);
		}

		[Fact]
		public void PlainTextDetokenizesAndAssemblyOrUnknownTagsDoNot()
		{
			I_TIParser parser = new Parser86();
			ParsedObject parsed;
			Assert.True(parser.ParseProgram(Program, out parsed));
			byte[] bytes;
			Assert.True(parser.Tokenize(parsed, out bytes));
			Assert.Equal(0, bytes[2]);
			string text;
			Assert.True(parser.DetokenizeProgram(bytes, 0, bytes.Length, out text));
			Assert.Equal(Program, text);

			// The prefixes 0x8E 0x27 and 0x8E 0x28 are rejected, unlike 0x8E 0x29 above; 5 is the
			// full buffer length, header included.
			Assert.False(parser.DetokenizeProgram(WithHeader(0x8E, 0x27, 0xC9), 0, 5, out text));
			Assert.False(parser.DetokenizeProgram(WithHeader(0x8E, 0x28, 0xC9), 0, 5, out text));
			// The buffer is {2, 0, 0x60, 0xFF}, and the expected error position 3 is the index of
			// 0xFF in it.
			Assert.False(parser.DetokenizeProgram(WithHeader(0x60, 0xFF), 0, 4, out text));
			Assert.Equal(3, parser.LastTokenizingError.Position);
		}

		[Fact]
		public void SyntaxErrorGivesPositionAndLength()
		{
			I_TIParser parser = new Parser86();
			Assert.False(parser.ParseProgram("Disp A)"));
			// The unmatched ')' is at index 6 of "Disp A)" and spans one character.
			Assert.Equal(6, parser.LastParseError.Position);
			Assert.Equal(1, parser.LastParseError.Length);
		}
	}
}
