/*
 * Command-line host for the TI parsers. CreateParser picks a parser from the model name, and Main
 * checks the arguments before taking one of two paths. The detokenize path reads a binary program
 * and prints it as typed text. The tokenize path reads a UTF-8 text file, converts its typed
 * characters to the model's PC font, parses it, tokenizes the parsed result and writes the bytes.
 * Main returns 2 for a usage error, 1 for a failure and 0 for success.
 */
using System;
using System.IO;
using System.Text;
using Examples;
using TIParserLib;

namespace ParserExample
{
	/// <summary>
	/// A host of the parsers: tokenizes a program text file, or detokenizes a tokenized program.
	/// ParserExample MODEL tokenize prog.txt prog.bin | ParserExample MODEL detokenize prog.bin
	/// </summary>
	public class ParserExample
	{
		private static I_TIParser CreateParser(string model)
		{
			// The model string is compared exactly, case included. Any other string falls through
			// to null, which Main reports as a usage error.
			switch (model)
			{
				case "ti89": return new Tokenizer68k.Parser89();
				case "ti92": return new Tokenizer68k.Parser92();
				case "v200": return new Tokenizer68k.Parser92Family(Tokenizer68k.TI92FamilySubclass.Voyage200);
				case "ti83": return new TokenizerZ80.Parser83Family(TokenizerZ80.TI83FamilySubclass.TI83);
				case "ti83p": return new TokenizerZ80.Parser83Plus();
				case "ti84p": return new TokenizerZ80.Parser84Plus();
				case "ti73": return new TokenizerZ80.Parser73();
				case "ti86": return new TokenizerZ80.Parser86();
			}
			return null;
		}

		public static int Main(string[] args)
		{
			// With fewer than three arguments the parser stays null, and the || on the next line
			// stops before args[1] is read, so a short command line gets the usage text instead of
			// an exception.
			I_TIParser parser = args.Length >= 3 ? CreateParser(args[0]) : null;
			// && binds tighter than ||. Tokenize needs exactly four arguments, the last being the
			// output path, while detokenize is accepted with three or more.
			if (parser == null || !(args[1] == "tokenize" && args.Length == 4 || args[1] == "detokenize"))
			{
				Console.Error.WriteLine("usage: ParserExample ti89|ti92|v200|ti83|ti83p|ti84p|ti73|ti86 tokenize prog.txt prog.bin");
				Console.Error.WriteLine("       ParserExample MODEL detokenize prog.bin");
				return 2;
			}

			if (args[1] == "detokenize")
			{
				byte[] bytes = File.ReadAllBytes(args[2]);
				string text;
				if (!parser.DetokenizeProgram(bytes, 0, bytes.Length, out text))
				{
					Console.Error.WriteLine("Cannot detokenize: " + (parser.LastTokenizingError == null ? "" : parser.LastTokenizingError.Message));
					return 1;
				}
				// The detokenized text is in the model's PC font and is turned back into typed
				// characters before it is printed.
				Console.Write(TypedCharacters.ToTyped(args[0], text));
				return 0;
			}

			// Windows line ends become \n before conversion. The PC-font conversion swaps one
			// character for one, so a parse error position lands on the same line and column as in
			// the file.
			string program = TypedCharacters.ToPCFont(args[0], File.ReadAllText(args[2], Encoding.UTF8).Replace("\r\n", "\n"));
			ParsedObject parsed;
			if (!parser.ParseProgram(program, out parsed))
			{
				ParseErrorException error = parser.LastParseError;
				int line = 1, column = 1;
				for (int i = 0; i < error.Position && i < program.Length; i++, column++)
				{
					if (program[i] == '\n')
					{
						line++;
						column = 0;
					}
				}
				Console.Error.WriteLine("line " + line + ", column " + column + ": " + error.Message);
				return 1;
			}
			byte[] tokenized;
			if (!parser.Tokenize(parsed, out tokenized))
			{
				Console.Error.WriteLine("Cannot tokenize: " + parser.LastTokenizingError.Message);
				return 1;
			}
			File.WriteAllBytes(args[3], tokenized);
			Console.WriteLine(tokenized.Length + " bytes written to " + args[3]);
			return 0;
		}
	}
}
