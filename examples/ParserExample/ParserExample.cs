using System;
using System.IO;
using System.Text;
using TIParserLib;
using TITokensAndFonts;

namespace ParserExample
{
	/// <summary>
	/// A host of the parsers: tokenizes a program text file, or detokenizes a tokenized program.
	/// ParserExample MODEL tokenize prog.txt prog.bin | ParserExample MODEL detokenize prog.bin
	/// </summary>
	public class ParserExample
	{
		/// <summary>
		/// The calculators' special characters as a user types them, and their codes in the TI-89 / TI-92 Plus
		/// and the TI-86 character sets, whose PC fonts TokensAndFonts knows. The TI-73 and TI-83 dictionaries
		/// hold them as typed, but for the four characters their lexers read at fixed codes (Z80Typed).
		/// </summary>
		private const string Typed = "\u2192\u2264\u2260\u2265\u221A\u03C0\u03B8\u1D07\u207B\u00B2\u25BA";
		private static readonly byte[] Codes68k = { 0x16, 0x9C, 0x9D, 0x9E, 0xA8, 0x8C, 0x88, 0x95, 0xAD, 0xB2, 0x12 };
		private static readonly byte[] Codes86 = { 0x1C, 0x17, 0x18, 0x19, 0x10, 0xC4, 0xC1, 0xFB, 0xFA, 0x12, 0xE5 };
		private const string Z80Typed = "\u03B8\u1D07\u207B\u029F";
		private const string Z80PCFont = "\u00C1\u00FB\u00FA\u00E1";

		/// <summary>
		/// The model's PC font characters for the characters in Typed (or Z80Typed).
		/// </summary>
		private static string PCFontCharacters(string model)
		{
			if (model == "ti86")
				return TokensAndFonts.ConvertInternalToPC(Codes86, 0, Codes86.Length, TIInternalCharacterSet.TI86, TIPCFont.TI86);
			if (model == "ti83" || model == "ti83p" || model == "ti84p" || model == "ti73")
				return Z80PCFont;
			return TokensAndFonts.ConvertInternalToPC(Codes68k, 0, Codes68k.Length, TIInternalCharacterSet.TI_92_CHARACTER_SET, TIPCFont.TI_PC_FONT_EXTENSION);
		}

		private static string Replace(string text, string from, string to)
		{
			for (int i = 0; i < from.Length; i++)
				text = text.Replace(from[i], to[i]);
			return text;
		}

		private static I_TIParser CreateParser(string model)
		{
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
			I_TIParser parser = args.Length >= 3 ? CreateParser(args[0]) : null;
			if (parser == null || !(args[1] == "tokenize" && args.Length == 4 || args[1] == "detokenize"))
			{
				Console.Error.WriteLine("usage: ParserExample ti89|ti92|v200|ti83|ti83p|ti84p|ti73|ti86 tokenize prog.txt prog.bin");
				Console.Error.WriteLine("       ParserExample MODEL detokenize prog.bin");
				return 2;
			}

			string pcFont = PCFontCharacters(args[0]);
			string typed = pcFont == Z80PCFont ? Z80Typed : Typed;
			if (args[1] == "detokenize")
			{
				byte[] bytes = File.ReadAllBytes(args[2]);
				string text;
				if (!parser.DetokenizeProgram(bytes, 0, bytes.Length, out text))
				{
					Console.Error.WriteLine("Cannot detokenize: " + (parser.LastTokenizingError == null ? "" : parser.LastTokenizingError.Message));
					return 1;
				}
				Console.Write(Replace(text, pcFont, typed));
				return 0;
			}

			string program = Replace(File.ReadAllText(args[2], Encoding.UTF8).Replace("\r\n", "\n"), typed, pcFont);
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
