using TITokensAndFonts;

namespace Examples
{
	/// <summary>
	/// The calculators' special characters as a user types them, and the model's PC font characters for them,
	/// which the parsers read. One character stands for one, so positions in the two texts are the same.
	/// </summary>
	public static class TypedCharacters
	{
		/// <summary>
		/// The characters as typed, and their codes in the TI-89 / TI-92 Plus and the TI-86 character sets,
		/// whose PC fonts TokensAndFonts knows. The TI-73 and TI-83 dictionaries hold them as typed, but for
		/// the four characters their lexers read at fixed codes (Z80Typed).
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

		/// <summary>
		/// The text as typed, in the model's PC font.
		/// </summary>
		public static string ToPCFont(string model, string text)
		{
			string pcFont = PCFontCharacters(model);
			return Replace(text, pcFont == Z80PCFont ? Z80Typed : Typed, pcFont);
		}

		/// <summary>
		/// The text in the model's PC font, as typed.
		/// </summary>
		public static string ToTyped(string model, string text)
		{
			string pcFont = PCFontCharacters(model);
			return Replace(text, pcFont, pcFont == Z80PCFont ? Z80Typed : Typed);
		}
	}
}
