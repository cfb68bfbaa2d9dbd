/*
 * Turns lexer tokens into a growable byte buffer of tags and text records, and turns such bytes
 * back into text. StartTokenizing has to run before AddToken, which appends to the buffer;
 * TokenizedBytes then copies out only the bytes used. Detokenize reads the same layout: one-byte
 * tags, two-byte tags after SecondaryTag or VarSysTag, length-tagged names, and zero-terminated
 * numbers and strings. A unit conversion spans several tokens, so its state is kept in fields
 * between calls. The tables of special identifiers are built on their first lookup.
 */
using System;
using System.Collections;
using System.Text;
using TIParserLib;
using TIFunctionDictionary;
using TITokensAndFonts;

namespace TokenizerZ80
{
	//Builds the tokenized byte form of a program, one lexer token at a time
	public class TokenizingTool86
	{
		#region member variables
		/// <summary>
		/// Starting buffer size in bytes, doubled by IncreaseCapacity whenever an append needs more
		/// room.
		/// </summary>
		private const uint DefaultCapacity = 100;
		private Lexer86 _lexer;
		private TokenizationErrorInfo _lastTokenizingError;
		private byte[] _tokenizedBytes;
		/// <summary>
		/// Set by a "convert" token; the next "unit" token then writes a ToTag record that pairs
		/// _lastUnit with that unit and clears the flag.
		/// </summary>
		private bool _bJustSawConvert;
		/// <summary>
		/// Holds the latest unit seen with no convert pending; such a unit writes nothing itself.
		/// For units "ft", convert, "m" the output is ToTag, VarTag2 "ft", VarTag1 "m".
		/// </summary>
		private string _lastUnit;
		private Hashtable _specialOutputNames;
		private Hashtable _specialVarNames;
		/// <summary>
		/// Count of bytes actually written; _tokenizedBytes is usually longer than this.
		/// </summary>
		private uint _currentTokenizedLength = 0;
		#endregion

		public TokenizingTool86(Lexer86 lexer)
		{
			_lexer = lexer;
		}

		#region detokenizing
		public bool DetokenizeStraightText(byte[] bArray, int start, int length, out string strDetokenized)
		{
			// Works on a copy of the requested range, converts it from the TI-86 internal set to
			// the PC font, and turns every 'Ö' in the result into a line break; the result is
			// always true.
			byte[] textBytes = new byte[length];
			Array.Copy(bArray, start, textBytes, 0, length);
			strDetokenized = TokensAndFonts.ConvertInternalToPC(textBytes, 0, length, TIInternalCharacterSet.TI86, TIPCFont.TI86);
			strDetokenized = strDetokenized.Replace('Ö', '\n');
			return true;
		}

		//Reverses AddToken: tags back to their names and the name, number and string records back to their text.
		//The lexer skips spaces, so they are put back where the spacing flags ask for them or where the
		//pieces would otherwise run together into other tokens.
		public bool Detokenize(byte[] data, int start, int length, out string text)
		{
			StringBuilder result = new StringBuilder(length * 2);
			int end = start + length;
			int position = start;
			int lastFlags = -1; //-1 at the start of a line
			bool bLastWasNumber = false;
			while (position < end)
			{
				// The tag byte is consumed here, so each case starts with position on the first
				// byte after the tag.
				byte tag = data[position++];
				string piece;
				int flags = 0;
				bool bNumber = false;
				switch (tag)
				{
					case (byte)SpecialTags.NewLineTag:
						result.Append('\n');
						lastFlags = -1;
						continue;
					case (byte)SpecialTags.NumberTag:
					case (byte)SpecialTags.StringTag:
						// Number and string text runs up to the next zero byte inside the range,
						// and position then moves past that terminator.
						int textEnd = Array.IndexOf(data, (byte)0, position, end - position);
						piece = ReadText(data, position, textEnd - position);
						position = textEnd + 1;
						bNumber = tag == (byte)SpecialTags.NumberTag;
						if (!bNumber)
						{
							// Strings get their quotes back, and their flags keep spaces off both
							// sides unless a neighbour's AlwaysPutSpace flag asks for one.
							piece = "\"" + piece + "\"";
							flags = TI86FunctionFlags.DoNotNeedSpaceBefore | TI86FunctionFlags.DoNotNeedSpaceAfter;
						}
						break;
					case (byte)SpecialTags.VarTag:
					case (byte)SpecialTags.VarEqTag:
					case (byte)SpecialTags.VarOutTag:
						// These records hold a length byte followed by that many characters, as
						// AddToken writes them; for example VarEqTag, 2, 'y', '1' reads back as
						// "y1".
						piece = ReadText(data, position + 1, data[position]);
						position += 1 + data[position];
						break;
					case (byte)SpecialTags.ToTag:
						//source unit, the conversion arrow (0xE5 in the PC font), destination unit
						piece = ReadNamedVariable(data, ref position) + (char)0xE5 + ReadNamedVariable(data, ref position);
						break;
					default:
						if (tag >= (byte)SpecialTags.VarTag1 && tag <= (byte)SpecialTags.VarTag8)
						{
							// Steps back so ReadNamedVariable sees the tag itself, which is what
							// gives the name's length.
							position--;
							piece = ReadNamedVariable(data, ref position);
							break;
						}
						ushort fullTag = tag;
						if (tag == (byte)SpecialTags.SecondaryTag || tag == (byte)SpecialTags.VarSysTag)
						{
							// These prefixes join the next byte into a 16-bit tag, high byte
							// first, to match AddToTokenizedBytes(ushort); 142 followed by 0x05
							// gives 0x8E05.
							fullTag = (ushort)((tag << 8) | data[position++]);
						}
						FunctionEntry entry = _lexer.Detokenizer.FindToken(fullTag) as FunctionEntry;
						if (entry == null)
						{
							// An unknown tag stops decoding: the error records the tag in hex and
							// the offset of the last byte read, text is null and the result is
							// false.
							_lastTokenizingError = new TokenizationErrorInfo(string.Format(ProgramEditorResourceManager.GlobalResources.LoadString("TagNotFound"), fullTag.ToString("X")), position - 1);
							text = null;
							return false;
						}
						piece = entry.Name;
						flags = entry.Flags;
						break;
				}
				// No space goes at the start of a line, because lastFlags is -1 there.
				if (lastFlags >= 0 && NeedsSpace(lastFlags, bLastWasNumber, flags, bNumber, piece))
				{
					result.Append(' ');
				}
				result.Append(piece);
				lastFlags = flags;
				bLastWasNumber = bNumber;
			}
			text = result.ToString();
			return true;
		}

		/// <summary>
		/// The AlwaysPutSpace flags take priority over the DoNotNeedSpace flags. Without either, a
		/// space is written except after a number when the next piece starts with a non-digit: "2"
		/// then "X" gives "2X", but "2" then "3" gives "2 3".
		/// </summary>
		private static bool NeedsSpace(int lastFlags, bool bLastWasNumber, int flags, bool bNumber, string piece)
		{
			if ((lastFlags & TI86FunctionFlags.AlwaysPutSpaceAfter) != 0 || (flags & TI86FunctionFlags.AlwaysPutSpaceBefore) != 0)
			{
				return true;
			}
			if ((lastFlags & TI86FunctionFlags.DoNotNeedSpaceAfter) != 0 || (flags & TI86FunctionFlags.DoNotNeedSpaceBefore) != 0)
			{
				return false;
			}
			//a number ends before a letter, but runs on into digits
			return !bLastWasNumber || bNumber || char.IsDigit(piece[0]);
		}

		private string ReadText(byte[] data, int start, int length)
		{
			// Converts length bytes from the TI-86 internal character set to PC-font text.
			return TokensAndFonts.ConvertInternalToPC(data, start, length, TIInternalCharacterSet.TI86, TIPCFont.TI86);
		}

		//a name of 1 to 8 characters whose length is in its tag (VarTag1 to VarTag8)
		private string ReadNamedVariable(byte[] data, ref int position)
		{
			// The length is the tag minus VarTag, so VarTag3 (53) means three characters follow.
			int length = data[position] - (int)SpecialTags.VarTag;
			string name = ReadText(data, position + 1, length);
			position += 1 + length;
			return name;
		}
		#endregion

		#region properties
		public TokenizationErrorInfo LastTokenizingError
		{
			get { return _lastTokenizingError; }
		}

		public byte[] TokenizedBytes
		{
			get
			{
				// Returns a new array trimmed to the written length, so later appends do not
				// change it; StartTokenizing must have run first.
				byte[] result = new byte[_currentTokenizedLength];
				Array.Copy(_tokenizedBytes, 0, result, 0, _currentTokenizedLength);
				return result;
			}
		}
		#endregion

		#region byte buffer
		public void StartTokenizing()
		{
			// Resets the buffer for a new program; earlier output is dropped.
			_tokenizedBytes = new byte[DefaultCapacity];
			_currentTokenizedLength = 0;
		}

		private void IncreaseCapacity()
		{
			// Capacity doubles, 100 to 200 to 400, and the callers' loops repeat this until the
			// pending bytes fit.
			uint newCapacity = (uint)(_tokenizedBytes.Length * 2);
			byte[] newBytes = new byte[newCapacity];
			Array.Copy(_tokenizedBytes, 0, newBytes, 0, _currentTokenizedLength);
			_tokenizedBytes = newBytes;
		}

		private void AddToTokenizedBytes(byte input)
		{
			while (_tokenizedBytes.Length < _currentTokenizedLength + 1)
			{
				IncreaseCapacity();
			}
			_tokenizedBytes[_currentTokenizedLength++] = input;
		}

		//two-byte tags are written high byte first
		private void AddToTokenizedBytes(ushort input)
		{
			while (_tokenizedBytes.Length < _currentTokenizedLength + 2)
			{
				IncreaseCapacity();
			}
			_tokenizedBytes[_currentTokenizedLength++] = (byte)(input >> 8);
			_tokenizedBytes[_currentTokenizedLength++] = (byte)(input & 0xFF);
		}

		private void AddToTokenizedBytes(byte[] input, int start, int length)
		{
			while (_tokenizedBytes.Length < _currentTokenizedLength + (uint)length)
			{
				IncreaseCapacity();
			}
			Array.Copy(input, start, _tokenizedBytes, _currentTokenizedLength, length);
			_currentTokenizedLength += (uint)length;
		}

		private void AddToTokenizedBytes(string input)
		{
			// Text is converted from the PC font to the TI-86 internal set before it is stored.
			byte[] converted = TokensAndFonts.ConvertPCToInternal(input, TIPCFont.TI86, TIInternalCharacterSet.TI86);
			AddToTokenizedBytes(converted, 0, converted.Length);
		}
		#endregion

		#region tokens
		private void AddFunctionEntry(FunctionEntry entry)
		{
			// Tags above 255 take two bytes, high byte first; all others take one byte.
			if (entry.Tag > 255)
			{
				AddToTokenizedBytes(entry.Tag);
				return;
			}
			AddToTokenizedBytes((byte)entry.Tag);
		}

		private void AddNamedVariable(string name)
		{
			// The tag carries the name length, VarTag1 plus length minus 1, so "AB" gets 52; only
			// names of 1 to 8 characters land within VarTag1 to VarTag8.
			AddToTokenizedBytes((byte)((int)SpecialTags.VarTag1 + name.Length - 1));
			AddToTokenizedBytes(name);
		}

		public void AddToken(TokenInfo token)
		{
			// Tokens with zero or negative length add nothing.
			if (token.Length <= 0)
			{
				return;
			}

			if (token.TokenName == "function" || token.TokenName == "command")
			{
				// Only a FunctionEntry value is written; any other value for these names adds
				// nothing.
				FunctionEntry function = token.Value as FunctionEntry;
				if (function != null)
				{
					AddFunctionEntry(function);
				}
				return;
			}

			if (token.TokenName == "identifier")
			{
				string identifier = token.Value as string;
				if (identifier != null)
				{
					// The checks run in this order: equation names, then output names, then
					// variable names; any other identifier becomes a length-tagged named variable.
					// Each special form writes tag, length byte and text, which Detokenize reads
					// back.
					if (IsSpecialEquationName(identifier))
					{
						AddToTokenizedBytes((byte)SpecialTags.VarEqTag);
						AddToTokenizedBytes((byte)identifier.Length);
						AddToTokenizedBytes(identifier);
						return;
					}
					if (IsSpecialOutputName(identifier))
					{
						AddToTokenizedBytes((byte)SpecialTags.VarOutTag);
						AddToTokenizedBytes((byte)identifier.Length);
						AddToTokenizedBytes(identifier);
						return;
					}
					if (IsSpecialVarName(identifier))
					{
						AddToTokenizedBytes((byte)SpecialTags.VarTag);
						AddToTokenizedBytes((byte)identifier.Length);
						AddToTokenizedBytes(identifier);
						return;
					}
					AddNamedVariable(identifier);
				}
				return;
			}

			if (token.TokenName == "number")
			{
				string number = token.Value as string;
				if (number != null)
				{
					// Number text is written as characters and ends with a zero byte, which
					// Detokenize searches for.
					AddToTokenizedBytes((byte)SpecialTags.NumberTag);
					AddToTokenizedBytes(number);
					AddToTokenizedBytes((byte)0);
				}
				return;
			}

			if (token.TokenName == "CR")
			{
				AddToTokenizedBytes((byte)SpecialTags.NewLineTag);
				return;
			}

			if (token.TokenName == "string")
			{
				string text = token.Value as string;
				if (text != null)
				{
					AddToTokenizedBytes((byte)SpecialTags.StringTag);
					AddToTokenizedBytes(text);
					AddToTokenizedBytes((byte)0);
				}
				return;
			}

			if (token.TokenName == "unit")
			{
				string unit = token.Value as string;
				if (unit != null)
				{
					if (!_bJustSawConvert)
					{
						_lastUnit = unit;
						return;
					}
					_bJustSawConvert = false;
					AddToTokenizedBytes((byte)SpecialTags.ToTag);
					AddNamedVariable(_lastUnit);
					AddNamedVariable(unit);
				}
				return;
			}

			if (token.TokenName == "convert")
			{
				_bJustSawConvert = true;
				return;
			}

			// Any other token name is written only if its value is a FunctionEntry.
			FunctionEntry other = token.Value as FunctionEntry;
			if (other != null)
			{
				AddFunctionEntry(other);
			}
		}
		#endregion

		#region special names
		private static bool IsDigitInRange(char c, char low)
		{
			// True for characters from low up to '9'; the callers use '1' for a first digit and
			// '0' for a second.
			return c >= low && c <= '9';
		}

		//y1..y99, r1..r99, Q'1..Q'99, xt1..xt99, yt1..yt99
		private bool IsSpecialEquationName(string identifier)
		{
			// Names starting with y or r need one digit 1-9, optionally followed by a digit 0-9:
			// "y1" and "r10" match, "y0" and "y" do not.
			if (identifier[0] == 'y' || identifier[0] == 'r')
			{
				if (identifier.Length == 2 && IsDigitInRange(identifier[1], '1'))
				{
					return true;
				}
				if (identifier.Length == 3 && IsDigitInRange(identifier[1], '1') && IsDigitInRange(identifier[2], '0'))
				{
					return true;
				}
				return false;
			}
			// Two characters are needed before Substring(0, 2) can take the prefix.
			if (identifier.Length > 1)
			{
				string prefix = identifier.Substring(0, 2);
				// These prefixes follow the same digit rule from the third character: "xt1" and
				// "Q'99" match, "xt0" does not.
				if (prefix == "Q'" || prefix == "xt" || prefix == "yt")
				{
					if (identifier.Length == 3 && IsDigitInRange(identifier[2], '1'))
					{
						return true;
					}
					if (identifier.Length == 4 && IsDigitInRange(identifier[2], '1') && IsDigitInRange(identifier[3], '0'))
					{
						return true;
					}
					return false;
				}
			}
			return false;
		}

		private void AddSpecialName(Hashtable table, string asciiName)
		{
			// Names are written in ASCII token spelling and converted to the PC font, the form the
			// identifiers reach AddToken in; only the keys matter, so the values are null.
			table.Add(TokensAndFonts.ConvertAsciiTokensToPCFont(asciiName, TIPCFont.TI86), null);
		}

		private void InitializeSpecialOutputNames()
		{
			_specialOutputNames = new Hashtable(256);
			string[] names = new string[]
			{
				"_xmean_", "_ymean_", "_sigma_x", "_sigma_y", "Sx", "Sy",
				"_SIGMA_x", "_SIGMA_x_^2_", "_SIGMA_y", "_SIGMA_y_^2_", "_SIGMA_xy",
				"RegEq", "corr", "a", "b", "n", "minX", "minY", "maxX", "maxY",
				"Med", "PRegC", "Qrtl1", "Qrtl3", "tolMe"
			};
			foreach (string name in names)
			{
				AddSpecialName(_specialOutputNames, name);
			}
		}

		private Hashtable OutputVars
		{
			get
			{
				// The table is built on first use and then reused.
				if (_specialOutputNames == null)
				{
					InitializeSpecialOutputNames();
				}
				return _specialOutputNames;
			}
		}

		public bool IsSpecialOutputName(string identifier)
		{
			return OutputVars.ContainsKey(identifier);
		}

		private void InitializeSpecialVarNames()
		{
			_specialVarNames = new Hashtable(16);
			AddSpecialName(_specialVarNames, "_theta_");
			AddSpecialName(_specialVarNames, "x");
			AddSpecialName(_specialVarNames, "t");
		}

		private Hashtable VarVars
		{
			get
			{
				// The table is built on first use and then reused.
				if (_specialVarNames == null)
				{
					InitializeSpecialVarNames();
				}
				return _specialVarNames;
			}
		}

		public bool IsSpecialVarName(string identifier)
		{
			return VarVars.ContainsKey(identifier);
		}
		#endregion

		#region enums
		public enum ProgramTypes : byte
		{
			Normal = 0,
			Asm = 39,
			CompiledAsm = 40,
			Protected = 41,
		}

		/// <summary>
		/// These values are shared by AddToken and Detokenize; VarTag1 to VarTag8 are consecutive,
		/// so a name tag minus VarTag gives the name's length.
		/// </summary>
		public enum SpecialTags : byte
		{
			ConvertTag = 5,
			StringTag = 45,
			VarTag = 50,
			VarTag1 = 51,
			VarTag2 = 52,
			VarTag3 = 53,
			VarTag4 = 54,
			VarTag5 = 55,
			VarTag6 = 56,
			VarTag7 = 57,
			VarTag8 = 58,
			VarEqTag = 59,
			VarOutTag = 60,
			VarSysTag = 61,
			ToTag = 62,
			NumberTag = 68,
			NewLineTag = 111,
			SecondaryTag = 142,
			LabelTag = 224,
			GotoTag = 225,
			ErrorTag = 255,
		}
		#endregion
	}
}
