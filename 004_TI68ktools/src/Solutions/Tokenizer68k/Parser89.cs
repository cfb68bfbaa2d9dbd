/*
 * Gives TI-89 parsing, tokenizing and detokenizing by passing every call straight to one wrapped
 * parser built in the constructor. No member does work of its own, so results, out values, error
 * state and the reduce delegate all come from the wrapped object. Function and expression parsing,
 * the reduce delegate and the tokenizing error are implemented explicitly, so callers must hold an
 * I_TIParser reference to reach them.
 */
using Utility68k;

using TIParserLib;
using TIFunctionDictionary;

namespace Tokenizer68k
{
	/// <summary>
	///	Wrapper object that provides <see cref="TIParserLib" /> access to the Tokenizer library for the TI-89.
	/// </summary>
	public class Parser89: I_TIParser
	{
		/// <summary>
		/// Assigned once in the constructor and then only read; each instance owns its own wrapped
		/// parser, so state is not shared between instances.
		/// </summary>
		private I_TIParser _wrappedParser;
		
		public Parser89()
		{
			_wrappedParser = new Parser92Family(TI92FamilySubclass.TI89);
		}
		
		public bool ParseProgram(string strInput, out TIParserLib.ParsedObject parsedObject)
		{
			return _wrappedParser.ParseProgram(strInput, out parsedObject);
		}
		
		public bool ParseProgram(string strInput)
		{
			return _wrappedParser.ParseProgram(strInput);
		}
		
		public bool SupportsPrograms
		{
			get { return _wrappedParser.SupportsPrograms;	}
		}
		
		public bool SupportsExpressions
		{
			get{ return _wrappedParser.SupportsExpressions;	}
		}
		
		public bool SupportsFunctions
		{
			get { return _wrappedParser.SupportsFunctions;	}
		}
		
		public TIParserLib.ParseErrorException LastParseError
		{
			// Read from the wrapped parser, the same object that handles every Parse call made
			// through this wrapper.
			get { return _wrappedParser.LastParseError;	}
		}
		
		public bool Tokenize(TIParserLib.ParsedObject parsedObject, out byte[] tokenizedBytes)
		{
			return _wrappedParser.Tokenize(parsedObject, out tokenizedBytes);
		}
		
		public bool DetokenizeProgram(byte[] tokenizedBytes, int start, int length, out string strProgram)
		{
			return _wrappedParser.DetokenizeProgram(tokenizedBytes, start, length, out strProgram);
		}
		
		public bool DetokenizeFunction(byte[] tokenizedBytes, int start, int length, out string strFunction)
		{
			return _wrappedParser.DetokenizeFunction(tokenizedBytes, start, length, out strFunction);
		}
		
		public bool DetokenizeExpression(byte[] tokenizedBytes, int start, int length, out string strExpression)
		{
			return _wrappedParser.DetokenizeExpression(tokenizedBytes, start, length, out strExpression);
		}
		
		public FunctionDictionary Functions
		{
			get { return _wrappedParser.Functions; }
		}
		
		public string FontName
		{
			get { return _wrappedParser.FontName; }
		}

		#region I_TIParser Members

		/// <summary>
		/// Explicit interface members: a variable typed as Parser89 cannot call these without
		/// casting to I_TIParser.
		/// </summary>
		bool I_TIParser.ParseFunction(string strInput, out ParsedObject parsedObject)
		{
			return _wrappedParser.ParseFunction(strInput, out parsedObject);
		}

		bool I_TIParser.ParseFunction(string strInput)
		{
			return _wrappedParser.ParseFunction(strInput);
		}

		bool I_TIParser.ParseExpression(string strInput, out ParsedObject parsedObject)
		{
			return _wrappedParser.ParseExpression(strInput, out parsedObject);
		}

		bool I_TIParser.ParseExpression(string strInput)
		{
			return _wrappedParser.ParseExpression(strInput);
		}

		TIParserLib.ReduceEventDelegate I_TIParser.ReduceDelegate
		{
			// Set-only, so the delegate is held solely by the wrapped parser and cannot be read
			// back here.
			set
			{
				_wrappedParser.ReduceDelegate = value;
			}
		}

		TokenizationErrorInfo I_TIParser.LastTokenizingError
		{
			get { return _wrappedParser.LastTokenizingError; }
		}
		
		#endregion
	}
}
