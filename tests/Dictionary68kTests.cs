/*
 * Tests for the TI-89 / TI-92 family parsers. They check that a program using most control
 * structures and several special characters parses, that a model-only dictionary entry is accepted
 * only by the models its flags allow, and that a function body rejects commands not allowed in a
 * function context.
 */
using ProgramEditorResourceManager;
using TIParserLib;
using Tokenizer68k;
using Xunit;

namespace Tests
{
	public class Dictionary68kTests
	{
		// PC font characters of the TI-89 / TI-92 Plus: store arrow, comment, negative sign, ≤, ≠, π,
		// conversion triangle, square root, sum.
		private const string Store = "\u0016", Comment = "\u00A9", Negative = "\u00AA", LessEqual = "\u0153",
			NotEqual = "\u009D", Pi = "\u00B1", Convert = "\u0012", Root = "\u00A8", Sum = "\u0152";

		[Fact]
		public void Parser89ParsesATypicalProgram()
		{
			// Lines are joined with \n only. The text opens with the empty parameter list "()" and
			// Prgm and closes with EndPrgm.
			string program = "()\nPrgm\n" + Comment + " demo\nLocal a,l,s\nClrIO\nInput \"n?\",a\n" +
				"If a" + LessEqual + "0 Then\n Disp \"small\"\nElseIf a" + NotEqual + "5 Then\n Disp \"other\"\nElse\n Disp \"five\"\nEndIf\n" +
				"For i,1,10,2\n a+i" + Store + "a\nEndFor\nWhile a<1000:a*2" + Store + "a:EndWhile\n" +
				"Loop\n a" + Negative + "1" + Store + "a\n If a<0\n  Exit\nEndLoop\n" +
				"Try\n 1/0" + Store + "a\nElse\n ClrErr\nEndTry\n" +
				"{1,2,3}" + Store + "l\n[[1,2][3,4]]" + Store + "a\nmid(\"hello\",2,3)" + Store + "s\n" +
				"sin(" + Pi + "/4)+" + Root + "(4)+" + Sum + "(k,k,1,10)" + Store + "a\n" +
				"Define f(x)=Func\nReturn x^2\nEndFunc\nDisp 1.5" + Convert + "DMS,string(a)&\"!\"\nEndPrgm";

			I_TIParser parser = new Parser89();
			// The message argument shows the parse error only when the assertion fails. ?. keeps
			// it from throwing when no error was recorded.
			Assert.True(parser.ParseProgram(program), parser.LastParseError?.Message);
		}

		[Fact]
		public void ModelOnlyEntriesFollowTheirFlags()
		{
			// ▶Rad (AMS 3) is not on the TI-92 Plus
			string program = "()\nPrgm\nDisp 1" + Convert + "Rad\nEndPrgm";

			Assert.True(new Parser89().ParseProgram(program));
			Assert.True(new Parser92Family(TI92FamilySubclass.Voyage200).ParseProgram(program));
			I_TIParser parser92 = new Parser92();
			// The same text that the TI-89 and Voyage 200 parsers accept fails on the TI-92, and
			// the error message is the NotAUnit resource string.
			Assert.False(parser92.ParseProgram(program));
			Assert.Equal(GlobalResources.LoadString("NotAUnit"), parser92.LastParseError.Message);
		}

		[Fact]
		public void FunctionsAllowOnlyTheirCommands()
		{
			I_TIParser parser = new Parser89();
			Assert.True(parser.ParseFunction("(x)\nFunc\nIf x<0\n Return " + Negative + "x\nReturn x\nEndFunc"));
			Assert.False(parser.ParseFunction("(x)\nFunc\nDisp x\nEndFunc"));
			Assert.Equal(GlobalResources.LoadString("IllegalInFunctionContext"), parser.LastParseError.Message);
			// Position 9 counts "(x)\nFunc\n" (indexes 0 to 8), so the error points at the D of
			// Disp.
			Assert.Equal(9, parser.LastParseError.Position);
		}
	}
}
