using System;
using System.Collections;
using System.Text;

namespace TITokensAndFonts
{
	/// <summary>
	/// The PC fonts in which the calculators' characters are shown.
	/// </summary>
	public enum TIPCFont
	{
		/// <summary>The TI-89 / TI-92 Plus / Voyage 200 PC font.</summary>
		TI_PC_FONT_EXTENSION,
		/// <summary>The TI-89 / TI-92 Plus / Voyage 200 PC font.</summary>
		FONTID_FULL_CHARACTER,
		/// <summary>The TI-89 / TI-92 Plus / Voyage 200 PC font.</summary>
		FontAlternate,
		/// <summary>The TI-92 Plus PC font, for names.</summary>
		OS_68k_92P,
		/// <summary>The TI-89 PC font, for names.</summary>
		OS_68k_89,
		/// <summary>The TI-86 PC font.</summary>
		TI86,
		/// <summary>The TI-85 / TI-86 PC font.</summary>
		TienStandard
	}

	/// <summary>
	/// The calculators' own character sets.
	/// </summary>
	public enum TIInternalCharacterSet
	{
		/// <summary>The TI-89 / TI-92 Plus / Voyage 200 character set.</summary>
		TI_92_CHARACTER_SET,
		/// <summary>The TI-89 / TI-92 Plus / Voyage 200 character set.</summary>
		ARGOS_V1,
		/// <summary>The TI-89 / TI-92 Plus / Voyage 200 character set.</summary>
		Standard,
		/// <summary>The TI-85 character set.</summary>
		TI85,
		/// <summary>The TI-86 character set.</summary>
		TI86
	}

	/// <summary>
	/// Converts between the calculators' character sets and the characters of their PC fonts.
	/// A PC font string holds one character for each calculator byte: the character at which
	/// the PC font draws that calculator character, as the Windows-1252 decoding of its code.
	/// </summary>
	public static class TokensAndFonts
	{
		private static Encoding _windows1252 = Encoding.GetEncoding(1252);

		/// <summary>
		/// TI-89 / TI-92 Plus: the PC font code of each calculator byte. The font draws most
		/// characters at their calculator code; these move (calculator byte, PC code):
		/// pi to 0xB1, where the lexer takes it as a letter, the integral and sum signs to 0x8B and 0x8C,
		/// the exponent mark to 0x96 and the negative sign to 0xAA.
		/// </summary>
		private static readonly int[,] _68kMoves = new int[,]
		{
			{0x8C, 0xB1}, {0xB1, 0xBD}, {0xBD, 0x8B}, {0x8B, 0x8E}, {0x8E, 0x8C},
			{0x95, 0x96}, {0x96, 0x95}, {0xAD, 0xAA}, {0xAA, 0xAD}
		};

		private static char[] _68kToPC = BuildMap(_68kMoves);
		private static char[] _86ToPC = BuildMap(new int[0, 2]);
		private static Hashtable _68kFromPC = Reverse(_68kToPC);
		private static Hashtable _86FromPC = Reverse(_86ToPC);

		/// <summary>
		/// The ASCII escapes for names and the calculator characters they stand for
		/// (TI-89 / TI-92 Plus code, TI-86 code; -1 where the model has no such character).
		/// </summary>
		private static readonly object[,] _asciiTokens = new object[,]
		{
			{"_theta_", 0x88, 0xC1}, {"_xmean_", 0x9A, 0xCB}, {"_ymean_", 0x9B, 0xCC},
			{"_sigma_", 0x8F, 0xC7}, {"_SIGMA_", 0x8E, 0xC6}, {"_^2_", 0xB2, 0x12},
			{"_alpha_", 0x80, 0xBB}, {"_beta_", 0x81, 0xBC}, {"_GAMMA_", 0x82, -1}, {"_gamma_", 0x83, 0xBD},
			{"_DELTA_", 0x84, 0xBE}, {"_delta_", 0x85, 0xBF}, {"_epsilon_", 0x86, 0xC0}, {"_zeta_", 0x87, -1},
			{"_lambda_", 0x89, 0xC2}, {"_xi_", 0x8A, -1}, {"_PI_", 0x8B, -1}, {"_pi_", 0x8C, 0xC4},
			{"_rho_", 0x8D, 0xC5}, {"_tau_", 0x90, 0xC8}, {"_phi_", 0x91, 0xC9}, {"_psi_", 0x92, -1},
			{"_OMEGA_", 0x93, 0xCA}, {"_omega_", 0x94, -1}, {"_mu_", 0xB5, 0xC3}
		};

		private static char[] BuildMap(int[,] moves)
		{
			char[] map = new char[256];
			for (int i = 0; i < 256; i++)
				map[i] = _windows1252.GetString(new byte[] { (byte)i })[0];
			char[] moved = (char[])map.Clone();
			for (int i = 0; i < moves.GetLength(0); i++)
				moved[moves[i, 0]] = map[moves[i, 1]];
			return moved;
		}

		private static Hashtable Reverse(char[] map)
		{
			Hashtable reverse = new Hashtable();
			for (int i = 0; i < 256; i++)
				reverse[map[i]] = (byte)i;
			return reverse;
		}

		private static bool Is68k(TIInternalCharacterSet set)
		{
			return set != TIInternalCharacterSet.TI85 && set != TIInternalCharacterSet.TI86;
		}

		private static bool Is68k(TIPCFont font)
		{
			return font != TIPCFont.TI86 && font != TIPCFont.TienStandard;
		}

		/// <summary>
		/// Converts a PC font string to the calculator's bytes, one byte for each character.
		/// A character the font does not hold becomes '?'.
		/// </summary>
		public static byte[] ConvertPCToInternal(string text, TIPCFont font, TIInternalCharacterSet set)
		{
			Hashtable fromPC = Is68k(set) ? _68kFromPC : _86FromPC;
			byte[] result = new byte[text.Length];
			for (int i = 0; i < text.Length; i++)
			{
				object b = fromPC[text[i]];
				result[i] = b == null ? (byte)'?' : (byte)b;
			}
			return result;
		}

		/// <summary>
		/// Converts the calculator's bytes to a PC font string, one character for each byte.
		/// </summary>
		public static string ConvertInternalToPC(byte[] data, int start, int length, TIInternalCharacterSet set, TIPCFont font)
		{
			char[] toPC = Is68k(set) ? _68kToPC : _86ToPC;
			StringBuilder result = new StringBuilder(length);
			for (int i = start; i < start + length; i++)
				result.Append(toPC[data[i]]);
			return result.ToString();
		}

		private static string AsciiTokenPCText(int i, TIPCFont font)
		{
			int code = (int)_asciiTokens[i, Is68k(font) ? 1 : 2];
			if (code < 0)
				return null;
			return (Is68k(font) ? _68kToPC : _86ToPC)[code].ToString();
		}

		/// <summary>
		/// Replaces the ASCII escapes (such as _theta_ or _SIGMA_x_^2_) with the PC font's characters.
		/// </summary>
		public static string ConvertAsciiTokensToPCFont(string text, TIPCFont font)
		{
			for (int i = 0; i < _asciiTokens.GetLength(0); i++)
			{
				string pc = AsciiTokenPCText(i, font);
				if (pc != null)
					text = text.Replace((string)_asciiTokens[i, 0], pc);
			}
			return text;
		}

		/// <summary>
		/// Replaces the PC font's special characters with their ASCII escapes (for file names).
		/// </summary>
		public static string ConvertPCFontToAsciiTokens(string text, TIPCFont font)
		{
			for (int i = 0; i < _asciiTokens.GetLength(0); i++)
			{
				string pc = AsciiTokenPCText(i, font);
				if (pc != null)
					text = text.Replace(pc, (string)_asciiTokens[i, 0]);
			}
			return text;
		}

		/// <summary>
		/// Upper-cases the letters a-z only, leaving the calculator's special characters as they are.
		/// </summary>
		public static string SafeToUpper(string text)
		{
			char[] chars = text.ToCharArray();
			for (int i = 0; i < chars.Length; i++)
			{
				if (chars[i] >= 'a' && chars[i] <= 'z')
					chars[i] = (char)(chars[i] - 'a' + 'A');
			}
			return new string(chars);
		}
	}
}
