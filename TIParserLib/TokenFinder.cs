using System;
using System.Collections;

namespace TIParserLib
{
	/// <summary>
	/// A token the lexer can find: the text it matches, its grammar name and its data.
	/// </summary>
	public class TokenFinderToken
	{
		private string _strInput;
		private string _strParserToken;
		private object _data;

		public TokenFinderToken(string input, string parserToken, object data)
		{
			_strInput = input;
			_strParserToken = parserToken;
			_data = data;
		}

		public string Input
		{
			get { return _strInput; }
		}

		public string ParserToken
		{
			get { return _strParserToken; }
		}

		public object Data
		{
			get { return _data; }
		}
	}

	/// <summary>
	/// Finds the longest registered token that stands at a position of a text.
	/// </summary>
	public class TokenFinder
	{
		private ArrayList _tokens = new ArrayList();

		public TokenFinder()
		{
		}

		public void AddToken(TokenFinderToken token)
		{
			_tokens.Add(token);
		}

		public TokenFinderToken FindTokenAt(string text, int pos)
		{
			return Find(text, pos, false);
		}

		public TokenFinderToken FindTokenAt(string text, int pos, bool bLongest)
		{
			return Find(text, pos, false);
		}

		/// <summary>
		/// Like FindTokenAt, but ignores the case of the letters a-z: the calculators' other characters
		/// (such as the PC font's œ for ≤ and Œ for Σ) stay distinct.
		/// </summary>
		public TokenFinderToken FindTokenNoCase(string text, int pos, bool bExact)
		{
			return Find(text, pos, true);
		}

		public TokenFinderToken FindTokenNoCase(string text, int pos, bool bExact, bool bLongest)
		{
			return Find(text, pos, true);
		}

		private static char FoldAscii(char c)
		{
			return c >= 'A' && c <= 'Z' ? (char)(c - 'A' + 'a') : c;
		}

		private TokenFinderToken Find(string text, int pos, bool bIgnoreCase)
		{
			TokenFinderToken best = null;
			foreach (TokenFinderToken token in _tokens)
			{
				int length = token.Input.Length;
				if (length == 0 || pos + length > text.Length || (best != null && length <= best.Input.Length))
					continue;
				int i = 0;
				while (i < length && (bIgnoreCase ? FoldAscii(text[pos + i]) == FoldAscii(token.Input[i]) : text[pos + i] == token.Input[i]))
					i++;
				if (i == length)
					best = token;
			}
			return best;
		}
	}

	/// <summary>
	/// Finds a function by its calculator tag.
	/// </summary>
	public class ReverseTokenFinder
	{
		private Hashtable _tags = new Hashtable();

		public ReverseTokenFinder()
		{
		}

		/// <summary>
		/// Registers an entry under a tag; the first entry registered under a tag is kept.
		/// </summary>
		public void AddToken(ushort tag, object entry)
		{
			if (!_tags.ContainsKey(tag))
				_tags[tag] = entry;
		}

		public object FindToken(ushort tag)
		{
			return _tags[tag];
		}
	}
}
