/*
 * Tests of the 68k parsers (TI-89, TI-92, Voyage 200). A program is tokenized and checked for its
 * opening and closing bytes and for tags it must contain, then detokenized back to the identical
 * text. The tests also cover functions and expressions, error positions and lengths, failures
 * after a bad parse or on bytes of another kind, the file data block around the tokens, and the
 * reduce callback. The Tokenize helper asserts the length prefix that every test relies on.
 */
using System;
using TIParserLib;
using Tokenizer68k;
using Xunit;

namespace Tests
{
	public class Parser68kTests
	{
		private const string Store = "\u0016";
		/// <summary>
		/// Detokenizing must return this exact text, so its indentation, spacing and \n line ends
		/// are all part of what the round trip checks.
		/// </summary>
		private const string Program = "()\nPrgm\n\u00a9 sums\nLocal i,s\nDefine f(x)=x^2\n0" + Store + "s\nFor i,1,3\n If i=1 Then\n  s+1" + Store + "s\n ElseIf i=2 Then\n  s+f(i)" + Store + "s\n Else\n  s+3" + Store + "s\n EndIf\nEndFor\nWhile s<10\n s+1" + Store + "s\nEndWhile\nLoop\n Exit\nEndLoop\nTry\n Disp \"s\",{1,2}\nElse\n [[1,2][3,4]]" + Store + "m\nEndTry\nEndPrgm";

		private static byte[] Tokenize(I_TIParser parser, string text, bool bFunction)
		{
			ParsedObject parsed;
			Assert.True(bFunction ? parser.ParseFunction(text, out parsed) : parser.ParseProgram(text, out parsed));
			byte[] bytes;
			Assert.True(parser.Tokenize(parsed, out bytes));
			// The first two bytes are a big-endian count of the bytes after them. With 30 bytes in
			// all they hold 0x00 and 0x1C, which is 28.
			Assert.Equal(bytes.Length - 2, bytes[0] << 8 | bytes[1]);
			return bytes;
		}

		[Fact]
		public void ProgramTokenizesToTheCalculatorsBytesAndDetokenizesBack()
		{
			foreach (I_TIParser parser in new I_TIParser[] { new Parser89(), new Parser92(), new Parser92Family(TI92FamilySubclass.Voyage200) })
			{
				byte[] bytes = Tokenize(parser, Program, false);
				// Starting at index 2 skips the length prefix. ToString gives upper-case hex pairs
				// joined by dashes, so tags are matched as substrings.
				string hex = BitConverter.ToString(bytes, 2);
				Assert.StartsWith("E9-12-E4-00-E8", hex);
				Assert.EndsWith("E8-19-E4-E5-00-00-00-DC", hex);
				foreach (string tag in new string[] { "74-E4", "3B-E4", "39-E4", "0B-E4", "3D-E4", "18-E4", "16-E4", "1F-E4", "87-E4", "7D-E4", "86-E4", "00-73-00-2D", "D9", "80", "E6" })
					Assert.Contains(tag, hex);

				string text;
				Assert.True(parser.DetokenizeProgram(bytes, 0, bytes.Length, out text));
				Assert.Equal(Program, text);
			}
		}

		[Fact]
		public void FunctionsAndExpressionsRoundTrip()
		{
			I_TIParser parser = new Parser92();
			string text;
			foreach (string function in new string[] { "(x)\nFunc\nIf x<0 Then\n Return x*2\nEndIf\nReturn x\nEndFunc", "(x,y)\nabs(x)+sin(y)" })
			{
				byte[] bytes = Tokenize(parser, function, true);
				Assert.EndsWith("00-00-00-DC", BitConverter.ToString(bytes));
				Assert.True(parser.DetokenizeFunction(bytes, 0, bytes.Length, out text));
				Assert.Equal(function, text);
			}

			ParsedObject parsed;
			byte[] expression;
			Assert.True(parser.ParseExpression("2*(a+3)^2", out parsed));
			Assert.True(parser.Tokenize(parsed, out expression));
			Assert.Equal("00-0D-02-01-1F-02-01-1F-0B-03-01-1F-8B-93-8F", BitConverter.ToString(expression));
			Assert.True(parser.DetokenizeExpression(expression, 0, expression.Length, out text));
			Assert.Equal("2*(a+3)^2", text);
		}

		[Fact]
		public void SyntaxErrorGivesItsPositionAndLength()
		{
			I_TIParser parser = new Parser89();
			// "()\nPrgm\n" is 8 characters long, so the error starts at For and its length of 3
			// covers it.
			Assert.False(parser.ParseProgram("()\nPrgm\nFor i,1\nEndFor\nEndPrgm"));
			Assert.Equal(8, parser.LastParseError.Position);
			Assert.Equal(3, parser.LastParseError.Length);
			// Index 10 is the *, which follows the +. The error covers that one character.
			Assert.False(parser.ParseProgram("()\nPrgm\n2+*3\nEndPrgm"));
			Assert.Equal(10, parser.LastParseError.Position);
			Assert.Equal(1, parser.LastParseError.Length);
		}

		[Fact]
		public void TokenizingFailsWithAnErrorAfterAFailedParseOrOnBytesOfAnotherKind()
		{
			I_TIParser parser = new Parser89();
			ParsedObject parsed;
			byte[] bytes;
			// The program fails to parse. Tokenize on that result then also fails and sets
			// LastTokenizingError.
			Assert.False(parser.ParseProgram("()\nPrgm\nIf x Then\nEndPrgm", out parsed));
			Assert.False(parser.Tokenize(parsed, out bytes));
			Assert.NotNull(parser.LastTokenizingError);
			foreach (string expression in new string[] { "2)", ")" })
			{
				Assert.False(parser.ParseExpression(expression, out parsed));
				Assert.False(parser.Tokenize(parsed, out bytes));
			}

			Assert.True(parser.ParseExpression("x^2-1", out parsed));
			Assert.True(parser.Tokenize(parsed, out bytes));
			string text;
			// Expression bytes do not detokenize as a program, and the error points at their last
			// byte. Reading them as an expression one byte short also fails.
			Assert.False(parser.DetokenizeProgram(bytes, 0, bytes.Length, out text));
			Assert.Equal(bytes.Length - 1, parser.LastTokenizingError.Position);
			Assert.False(parser.DetokenizeExpression(bytes, 0, bytes.Length - 1, out text));
		}

		[Fact]
		public void FileDataBlockEndsWithTheChecksumOfTheTokenizedProgram()
		{
			I_TIParser parser = new Parser89();
			ParsedObject parsed;
			Assert.True(parser.ParseProgram(Program, out parsed));
			byte[] bytes;
			parser.Tokenize(parsed, out bytes);

			// The block holds four zero bytes, then the tokenized bytes (length prefix included),
			// then a little-endian 16-bit sum of those bytes. For example, a sum of 0x1234A is
			// kept as 0x234A and stored as 0x4A, 0x23.
			FileDataBlock block = new FileDataBlock(new FileDataObject((ElementBase)parsed.Data));
			byte[] file = new byte[block.Length];
			block.WriteFileDataBlock(file, 0);
			int sum = 0;
			foreach (byte b in bytes)
				sum += b;
			Assert.Equal(new byte[] { 0, 0, 0, 0 }, new ArraySegment<byte>(file, 0, 4));
			Assert.Equal(bytes, new ArraySegment<byte>(file, 4, bytes.Length));
			Assert.Equal(sum & 0xFFFF, file[file.Length - 2] | file[file.Length - 1] << 8);

			string text;
			// Detokenizing from offset 4 skips the leading zero bytes and returns the original
			// program.
			Assert.True(parser.DetokenizeProgram(file, 4, bytes.Length, out text));
			Assert.Equal(Program, text);
		}

		[Fact]
		public void ReduceDelegateHearsEachReduction()
		{
			I_TIParser parser = new Parser89();
			System.Collections.Generic.List<string> reduced = new System.Collections.Generic.List<string>();
			// The delegate is called once per reduction with the new token. An expression "1+2"
			// includes a NUMBER reduction and ends with START.
			parser.ReduceDelegate = delegate(ReduceEventInfo info) { reduced.Add(info.NewToken.TokenName); };
			Assert.True(((I_TIParser)parser).ParseExpression("1+2"));
			Assert.Contains("NUMBER", reduced);
			Assert.Equal("START", reduced[reduced.Count - 1]);
		}
	}
}
