/*
 * Two thin adapters expose the I_TIParser interface by forwarding every member to a private
 * Parser83Family instance. One adapter builds it with TI83FamilySubclass.TI83Plus and the other
 * with TI83FamilySubclass.Chameleon. Each adapter creates its own inner parser in its constructor,
 * so results, error state and the reduce delegate live in that inner object and are never shared
 * between adapter instances. Text goes in through the Parse methods and bytes through Tokenize and
 * the Detokenize methods, and the adapters add no checks or logic of their own.
 */
using TIParserLib;

namespace TokenizerZ80
{
	/// <summary>
	/// Ti83 Plus parser
	/// This assembly provides the tokenizing and parsing capability for
	/// the TI83 Plus calculator
	/// </summary>
	public class Parser83Plus : I_TIParser
	{
		/// <summary>
		/// Typed as the interface but only ever assigned a Parser83Family, in the constructor;
		/// CompatibilityVersion depends on that to cast.
		/// </summary>
		I_TIParser _wrappedParser;
		public Parser83Plus()
		{
			// The subclass argument is the only thing that differs from Parser84Plus, so any
			// behavioural difference between the two adapters comes from the inner parser.
			_wrappedParser = new Parser83Family(TI83FamilySubclass.TI83Plus);
		}

		/// <summary>
		/// CompatibilityVersion is not reached through I_TIParser here, hence the cast; if the
		/// field ever held another I_TIParser implementation, this getter would throw
		/// InvalidCastException.
		/// </summary>
		public int CompatibilityVersion { get { return ((Parser83Family)_wrappedParser).CompatibilityVersion; } }

		/// <summary>
		/// The out value is whatever the inner parser assigns, including on a false return.
		/// </summary>
		public bool ParseProgram(string strInput, out ParsedObject parsedObject)
        {
            return _wrappedParser.ParseProgram(strInput, out parsedObject);
        }

        public bool ParseProgram(string strInput)
        {
            return _wrappedParser.ParseProgram(strInput);
        }

        public bool SupportsPrograms
        {
            get
            {
                return _wrappedParser.SupportsPrograms;
            }
        }

        public bool SupportsExpressions
        {
            get
            {
                return _wrappedParser.SupportsExpressions;
            }
        }

        public bool SupportsFunctions
        {
            get
            {
                return _wrappedParser.SupportsFunctions;
            }
        }

        /// <summary>
        /// Read from the inner parser on every access rather than cached in this adapter.
        /// </summary>
        public ParseErrorException LastParseError
        {
            get
            {
                return _wrappedParser.LastParseError;
            }
        }

        /// <summary>
        /// The ParsedObject is passed through untouched; this adapter does not check which parser
        /// produced it.
        /// </summary>
        public bool Tokenize(ParsedObject parsedObject, out byte[] tokenizedBytes)
        {
            return _wrappedParser.Tokenize(parsedObject, out tokenizedBytes);
        }

        /// <summary>
        /// start and length select a slice of tokenizedBytes; any range checking is left to the
        /// inner parser.
        /// </summary>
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

        public TIFunctionDictionary.FunctionDictionary Functions
        {
            get
            {
                return _wrappedParser.Functions;
            }
        }

        public string FontName
        {
            get
            {
                return _wrappedParser.FontName;
            }
        }

        /// <summary>
        /// Explicit implementation, so ParseFunction and ParseExpression are reachable only through
        /// an I_TIParser reference, not through a Parser83Plus-typed variable.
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

        /// <summary>
        /// Write-only: the delegate is stored on the inner parser, and this adapter keeps no copy,
        /// so it cannot be read back through here.
        /// </summary>
        ReduceEventDelegate I_TIParser.ReduceDelegate
        {
            set {_wrappedParser.ReduceDelegate = value;}
        }

        /// <summary>
        /// Also explicit, so a caller needs an I_TIParser reference to read the tokenizing error.
        /// </summary>
        TokenizationErrorInfo I_TIParser.LastTokenizingError
        {
            get 
            {
                return _wrappedParser.LastTokenizingError;
            }
        }
	}

    /// <summary>
    /// This assembly provides the tokenizing and parsing capability for
    /// the TI84 Plus calculators that support 3.x- style protected programs.
    /// </summary>
    public class Parser84Plus : I_TIParser
    {
        /// <summary>
        /// Same forwarding pattern as Parser83Plus; only the subclass handed to Parser83Family
        /// differs.
        /// </summary>
        I_TIParser _wrappedParser;
        public Parser84Plus()
        {
            // Chameleon is the sole difference from Parser83Plus; every member below forwards the
            // same way.
            _wrappedParser = new Parser83Family(TI83FamilySubclass.Chameleon);
        }

        /// <summary>
        /// The cast holds for the same reason as in Parser83Plus: the constructor is the only place
        /// the field is assigned.
        /// </summary>
        public int CompatibilityVersion { get { return ((Parser83Family)_wrappedParser).CompatibilityVersion; } }

        public bool ParseProgram(string strInput, out ParsedObject parsedObject)
        {
            return _wrappedParser.ParseProgram(strInput, out parsedObject);
        }

        public bool ParseProgram(string strInput)
        {
            return _wrappedParser.ParseProgram(strInput);
        }

        public bool SupportsPrograms
        {
            get
            {
                return _wrappedParser.SupportsPrograms;
            }
        }

        public bool SupportsExpressions
        {
            get
            {
                return _wrappedParser.SupportsExpressions;
            }
        }

        public bool SupportsFunctions
        {
            get
            {
                return _wrappedParser.SupportsFunctions;
            }
        }

        /// <summary>
        /// Reflects the inner parser's state at the moment of reading, not a snapshot taken by this
        /// adapter.
        /// </summary>
        public ParseErrorException LastParseError
        {
            get
            {
                return _wrappedParser.LastParseError;
            }
        }

        public bool Tokenize(ParsedObject parsedObject, out byte[] tokenizedBytes)
        {
            return _wrappedParser.Tokenize(parsedObject, out tokenizedBytes);
        }

        /// <summary>
        /// The slice bounds reach the inner parser unchanged, so a bad start or length is that
        /// parser's to handle.
        /// </summary>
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

        public TIFunctionDictionary.FunctionDictionary Functions
        {
            get
            {
                return _wrappedParser.Functions;
            }
        }

        public string FontName
        {
            get
            {
                return _wrappedParser.FontName;
            }
        }

        /// <summary>
        /// Explicit, as in Parser83Plus; a Parser84Plus-typed variable must be cast to I_TIParser
        /// to call the function and expression parsers.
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

        /// <summary>
        /// Write-only, with the value held by the inner parser; there is no getter to read it back.
        /// </summary>
        ReduceEventDelegate I_TIParser.ReduceDelegate
        {
            set { _wrappedParser.ReduceDelegate = value; }
        }

        /// <summary>
        /// Explicit, so reading this error also requires an I_TIParser reference.
        /// </summary>
        TokenizationErrorInfo I_TIParser.LastTokenizingError
        {
            get
            {
                return _wrappedParser.LastTokenizingError;
            }
        }
    }
}
