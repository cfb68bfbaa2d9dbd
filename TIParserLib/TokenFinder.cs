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
			return Find(text, pos, StringComparison.Ordinal);
		}

		public TokenFinderToken FindTokenAt(string text, int pos, bool bLongest)
		{
			return Find(text, pos, StringComparison.Ordinal);
		}

		/// <summary>
		/// Like FindTokenAt, but ignores the case of letters.
		/// </summary>
		public TokenFinderToken FindTokenNoCase(string text, int pos, bool bExact)
		{
			return Find(text, pos, StringComparison.OrdinalIgnoreCase);
		}

		public TokenFinderToken FindTokenNoCase(string text, int pos, bool bExact, bool bLongest)
		{
			return Find(text, pos, StringComparison.OrdinalIgnoreCase);
		}

		private TokenFinderToken Find(string text, int pos, StringComparison comparison)
		{
			TokenFinderToken best = null;
			foreach (TokenFinderToken token in _tokens)
			{
				int length = token.Input.Length;
				if (length == 0 || pos + length > text.Length || (best != null && length <= best.Input.Length))
					continue;
				if (string.Compare(text, pos, token.Input, 0, length, comparison) == 0)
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
