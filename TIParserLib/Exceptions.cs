using System;

namespace TIParserLib
{
	/// <summary>
	/// A syntax error, with the range of the input it stands at.
	/// </summary>
	public class ParseErrorException : Exception
	{
		private int _nPosition;
		private int _nLength;

		public ParseErrorException(string message, int position, int length) : base(message)
		{
			_nPosition = position;
			_nLength = length;
		}

		public int Position
		{
			get { return _nPosition; }
		}

		public int Length
		{
			get { return _nLength; }
		}
	}

	/// <summary>
	/// The lexer found input that makes no token.
	/// </summary>
	public class LexerException : Exception
	{
		public LexerException(string message) : base(message)
		{
		}
	}

	/// <summary>
	/// Why tokenizing or detokenizing failed, and where.
	/// </summary>
	public class TokenizationErrorInfo
	{
		private string _strMessage;
		private int _nPosition;

		public TokenizationErrorInfo(string message, int position)
		{
			_strMessage = message;
			_nPosition = position;
		}

		public string Message
		{
			get { return _strMessage; }
		}

		/// <summary>
		/// The position in the input (text or bytes) where it failed.
		/// </summary>
		public int Position
		{
			get { return _nPosition; }
		}
	}
}
