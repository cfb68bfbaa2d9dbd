using System;
using System.Collections;
using TITokensAndFonts;
using TIParserLib;
using TIFunctionDictionary;

namespace Tokenizer68k
{
    /// <summary>
    /// This class contains all the machinery for sucessfully parsing TI92 and TI89 programs
    /// </summary>
    public class Parser92Family : I_TIParser
    {
        /// <summary>
        /// Lexer built for the chosen calculator model. Its Detokenizer also supplies the function
        /// dictionary entries used to fill the detoken table and to build operator info.
        /// </summary>
        protected Lexer92Family _lexer;
        /// <summary>
        /// Calculator model. Besides choosing the lexer, it picks the escape byte in
        /// DetokenizeStraightText.
        /// </summary>
        protected TI92FamilySubclass _parserType;
        /// <summary>
        /// Lookahead tokens already read from the lexer but not yet examined. PeekToken refills it
        /// one token at a time, and ThrowTokensBack returns tokens here so the next PeekToken sees
        /// them again before any new input.
        /// </summary>
        protected Stack _stkIncomingTokens;
        /// <summary>
        /// Tokens examined but not yet accepted or returned. ExamineToken pushes here, while
        /// AcceptToken and ThrowTokensBack pop. A few rules pop it directly to throw a token away,
        /// such as a CR before Then or the trailing CRs after a complete input.
        /// </summary>
        protected Stack _stkLookingAtTokens;
        /// <summary>
        /// The parse stack, newest on top. It holds accepted raw tokens and reduced tokens.
        /// ReduceBegin takes entries off it and ReduceFinalize pushes the combined result, so after
        /// a successful rule its result is the top entry.
        /// </summary>
        protected Stack _stkAcceptStack;
        /// <summary>
        /// One ContextBlock per nested function or program scope, with its local names and its
        /// context type. The top entry decides whether a name becomes ElementLocalVariable and
        /// which commands and functions are allowed.
        /// </summary>
        protected Stack _stkContextBlockStack;
        /// <summary>
        /// Held true only while ParseLvl3 parses the argument list of the function with tag 241.
        /// </summary>
        protected bool _bAcceptingPrimes;
        /// <summary>
        /// Maps a tag to either a Detoken type to instantiate or an OperatorInfo. The key is one
        /// byte, or two bytes combined as high*256+low. InitializeDetokenEngine fills it once per
        /// instance.
        /// </summary>
        protected Hashtable _hashDetokenTable;
        /// <summary>
        /// Error recorded by Tokenize and the detokenize methods, and read through
        /// I_TIParser.LastTokenizingError.
        /// </summary>
        private TokenizationErrorInfo _lastTokenizingError;
        /// <summary>
        /// Listener told about every reduction. While it is null, no events are raised.
        /// </summary>
        protected ReduceEventDelegate _reduceDelegate = null;
        /// <summary>
        /// Tokens taken by the most recent ReduceBegin, oldest first. Rules read their operands
        /// from fixed indexes in it, so its contents are valid only until the next ReduceBegin,
        /// which nested parse calls may issue.
        /// </summary>
        protected TokenInfo[] _aryReduceList = null;
        /// <summary>
        /// Error of the last failed ParseProgram, ParseFunction or ParseExp call. A later
        /// successful call does not clear it.
        /// </summary>
        protected ParseErrorException _lastError = null;
        /// <summary>
        /// Set while the element list of a list or matrix literal is parsed. While it is set,
        /// ParseList and ParseMatrix decline to start another literal; ParseMatrixRow does not look
        /// at it.
        /// </summary>
        protected bool _bInsideArray = false;
        /// <summary>
        /// Stack of ElementTransferHelper objects, one for each loop whose body is being parsed.
        /// ParseCommand binds Cycle and Exit to the top one.
        /// </summary>
        protected Stack _loopStack = null;

        /// <summary>
        /// Create a parser for the given calculator model
        /// </summary>
        /// <param name="type">the calculator model</param>
        public Parser92Family(TI92FamilySubclass type)
        {
            _parserType = type;
            // The lexer must exist before InitializeDetokenEngine runs, because that method looks
            // up every registered name and tag through _lexer.Detokenizer.
            _lexer = new Lexer92Family(type);
            InitializeDetokenEngine();
        }

        /// <summary>
        /// Get the last parse error caught by this parser
        /// </summary>
        public ParseErrorException LastError
        {
            // Same field that the LastParseError property of the interface returns.
            get { return _lastError; }
        }

        #region Parser machinery

        /// <summary>
        /// Reset all the parser state for a new input
        /// </summary>
        /// <param name="strInput">the text to parse</param>
        protected void InitializeParseSesssion(string strInput)
        {
            // Fresh stacks discard anything a previous parse left behind, including the partial
            // stacks of a parse that ended in an exception.
            _stkIncomingTokens = new Stack();
            _stkLookingAtTokens = new Stack();
            _stkAcceptStack = new Stack();
            _stkContextBlockStack = new Stack();
            // The root context is pushed before lexing starts, so PeekContext has an entry even
            // for bare expressions. The top-level parse methods push their own function or program
            // context above it.
            PushNewContext();
            _lexer.StartTokenizing(strInput);
            // These flags can be left set when a parse throws part way through a list or function
            // call, so they are cleared for each new input.
            _bAcceptingPrimes = false;
            _bInsideArray = false;
            // A new loop stack drops any helpers left by a loop whose parse threw before it could
            // pop them.
            _loopStack = new Stack();
        }
        /// <summary>
        /// Build the full two byte tag of a command
        /// </summary>
        protected static ushort FullCommandTag(CommandTags tag)
        {
            // Puts 228 in the high byte and the command byte in the low byte. For a command byte
            // of 5 the result is 228*256+5 = 58373. DetokenizeEngine forms the same value when,
            // reading backwards, it meets a 228 byte with the command byte just below it in
            // memory.
            ushort wTag = 228;
            wTag <<= 8;
            wTag += (byte)tag;
            return wTag;
        }
        /// <summary>
        /// Build the full two byte tag of a secondary tag
        /// </summary>
        protected static ushort FullSecondaryTag(SecondaryTags tag)
        {
            // Same scheme with 227 as the high byte. For tag byte 1 the result is 227*256+1 =
            // 58113, one of the operator tags registered in InitializeDetokenEngine.
            ushort wTag = 227;
            wTag <<= 8;
            wTag += (byte)tag;
            return wTag;
        }
        /// <summary>
        /// Look at the next incoming token without consuming it
        /// </summary>
        protected TokenInfo PeekToken()
        {
            // A token returned by ThrowTokensBack, or peeked earlier, is handed out again before
            // any new input is read.
            if (_stkIncomingTokens.Count > 0)
                return (TokenInfo)_stkIncomingTokens.Peek();

            try
            {
                // Only one token is read per call, and it stays on the incoming stack until
                // ExamineToken moves it, so repeated peeks return the same token.
                _stkIncomingTokens.Push(_lexer.GetNextToken());
            }
            catch (LexerException e)
            {
                // Lexer failures become parse errors that point one character before the lexer's
                // current position, with length 1. Callers therefore only need to catch
                // ParseErrorException.
                throw new ParseErrorException(e.Message, _lexer.GetInputPosition() - 1, 1);
            }

            return (TokenInfo)_stkIncomingTokens.Peek();
        }
        /// <summary>
        /// Put examined tokens back onto the incoming stack
        /// </summary>
        protected void ThrowTokensBack(int count)
        {
            // Each token popped from the examined stack is pushed onto the incoming stack. After
            // examining t1 then t2 and throwing both back, t1 is on top and is peeked first again,
            // so the original order is restored. The count must not exceed the number of examined
            // tokens, or Stack.Pop throws.
            for (int i = 0; i < count; i++)
                _stkIncomingTokens.Push(_stkLookingAtTokens.Pop());
        }
        /// <summary>
        /// Accept the examined token
        /// </summary>
        protected void AcceptToken()
        {
            // Only a token moved by ExamineToken can be accepted. The Examine and Accept pair is
            // how rules consume a token.
            _stkAcceptStack.Push(_stkLookingAtTokens.Pop());
        }
        /// <summary>
        /// Examine the next incoming token
        /// </summary>
        protected void ExamineToken()
        {
            // Needs a token on the incoming stack, which only PeekToken (or ThrowTokensBack) puts
            // there. Rules therefore always peek before examining.
            _stkLookingAtTokens.Push(_stkIncomingTokens.Pop());
        }
        /// <summary>
        /// Start a new variable context
        /// </summary>
        protected void PushNewContext()
        {
            // Every new context starts empty. The callers set its ContextType and add parameter
            // names right after pushing it.
            _stkContextBlockStack.Push(new ContextBlock());
        }
        /// <summary>
        /// Get the current variable context
        /// </summary>
        protected ContextBlock PeekContext()
        {
            // The innermost scope, used for local-name lookups and for the function and program
            // checks.
            return (ContextBlock)_stkContextBlockStack.Peek();
        }
        /// <summary>
        /// Leave the current variable context
        /// </summary>
        protected void PopContext()
        {
            // Callers pop after a successful reduction. A thrown error leaves extra contexts
            // behind until the next session replaces the stack.
            _stkContextBlockStack.Pop();
        }
        /// <summary>
        /// Is the next token a separator (possibly after a comment)?
        /// </summary>
        protected bool NextTokenIsSeparator()
        {
            // A plain CR or colon counts at once, without consuming anything.
            if (PeekToken().TokenName == "CR")
                return true;

            if (PeekToken().TokenName == ":")
                return true;

            if (PeekToken().TokenName == "comment")
            {
                // A comment is examined only to see the token after it. It counts as a separator
                // only when a CR or colon follows it, and in every path it is thrown back, so the
                // method never consumes input.
                ExamineToken();
                if (PeekToken().TokenName == "CR")
                {
                    ThrowTokensBack(1);
                    return true;
                }
                if (PeekToken().TokenName == ":")
                {
                    ThrowTokensBack(1);
                    return true;
                }
                ThrowTokensBack(1);
            }
            return false;
        }
        /// <summary>
        /// Pull the given number of accepted tokens into the reduce list
        /// </summary>
        protected void ReduceBegin(int nTokenCount)
        {
            // Fills the array back to front so that index 0 is the oldest popped token. Reducing
            // the stack [a, +, b] gives a at 0, + at 1 and b at 2. A count of 0 gives an empty
            // array and pops nothing, which ParseStatement uses for empty lines.
            _aryReduceList = new TokenInfo[nTokenCount];
            for (int i = 0; i < nTokenCount; i++)
                _aryReduceList[nTokenCount - 1 - i] = (TokenInfo)_stkAcceptStack.Pop();
        }
        /// <summary>
        /// Push the reduced token and notify the listener
        /// </summary>
        protected void ReduceFinalize(TokenInfo newToken)
        {
            // The new token replaces the popped ones on the accept stack. The parts still sit in
            // _aryReduceList and travel with it to the listener.
            _stkAcceptStack.Push(newToken);
            if (_reduceDelegate != null)
                _reduceDelegate(new ReduceEventInfo(newToken, _aryReduceList));
        }
        #endregion

        /// <summary>
        /// The block of objects which build up the grammer of the language
        /// Conceptually, this block of object should be separate from the
        /// rest of the parser, but practically it is quite convenient to mix
        /// the grammatical elements in with the rest of the parser
        /// </summary>
        #region Grammatical elements

        /// <summary>
        /// Parse a number
        /// </summary>
        /// <returns>returns true if this was a good thing to try</returns>
        protected bool ParseNumber()
        {
            // Only a token the lexer labelled "number" qualifies. Its value, already a numeric
            // element, is passed on unchanged.
            if (this.PeekToken().TokenName != "number")
                return false;

            this.ExamineToken();
            this.AcceptToken();

            this.ReduceBegin(1);

            // Later checks such as the ElementNonNegativeInt test in ParseArbInt and ParseLvl4 see
            // whatever element the lexer built for the number.
            this.ReduceFinalize(new TokenInfo("NUMBER",_aryReduceList[0].Value));
            return true;
        }
        /// <summary>
        /// Parse a variable name. This is a special case because it doesn't
        /// quite fit the generic pattern (we want to generate an operator 
        /// representing storage into a special memory place holding this name)
        /// Card:  Name      ::= { ^", []()<>=|*+-/^%& " ^= { '!' | digit } } (*)
        /// </summary>
        /// <returns></returns>
        protected bool ParseVariableName()
        {
            // Handles only a bare identifier token. Context lookups and prime marks are left to
            // ParseVariable.
            if (this.PeekToken().TokenName == "identifier")
            {
                this.ExamineToken();
                this.AcceptToken();

                this.ReduceBegin(1);
                string strName = (string)_aryReduceList[0].Value;


                ElementVariable elemVar;

                // Lowered first, so the single-letter test and later context lookups ignore case.
                strName = strName.ToLower();

                // One letter a to z, after lowering, becomes ElementSingleCharVar: "X" qualifies
                // as 'x', while "x1" or a single character outside a to z takes the general path.
                if (strName.Length == 1 && strName[0] >= 'a' && strName[0] <= 'z')
                    elemVar = new ElementSingleCharVar(strName[0]);
                else
                {

                    // Every other name is stored as bytes in the calculator's internal character
                    // set, converted from the PC font extension.
                    byte[] bytesName = TokensAndFonts.ConvertPCToInternal(strName, TIPCFont.TI_PC_FONT_EXTENSION, TIInternalCharacterSet.TI_92_CHARACTER_SET);
                    elemVar = new ElementVariableName(bytesName);
                }

                this.ReduceFinalize(new TokenInfo("VARIABLE", elemVar));

                return true;
            }

            //card: UVar        ::= Uvar ^local_defined  
            //we're doing this coz the card doesn't seem to be accurate
            else
            {
                // Nothing was consumed, so the caller may try another rule.
                return false;
            }
        }
        /// <summary>
        /// Parse a variable op generated by storing: a, or a''', etc
        /// </summary>
        /// <returns>returns true if this was a good thing to try</returns>
        protected bool ParseVariable()
        {
            //handle special case of variable name
            if (this.ParseVariableName())
            {
                // ParseVariableName left its VARIABLE token on top. Peeking at it gives the
                // element to test against the current scope.
                ElementVariable elemVar = (ElementVariable)((TokenInfo)_stkAcceptStack.Peek()).Value;

                // A name declared local in the innermost context is reduced again as
                // ElementLocalVariable, replacing the token just pushed. A global of the same name
                // is therefore never confused with it.
                if (PeekContext().IsVariableLocal(elemVar.ToString()))
                {
                    ReduceBegin(1);
                    elemVar = new ElementLocalVariable(elemVar);
                    this.ReduceFinalize(new TokenInfo("VARIABLE", elemVar));
                }

                // Each trailing apostrophe wraps the current value once more. For a'' the
                // reductions are [a, '] and then [PRIME(a), '], which gives PRIME(PRIME(a)).
                while (this.PeekToken().TokenName == "'")
                {
                    this.ExamineToken();
                    this.AcceptToken();

                    // [current value, apostrophe]. The operand is at index 0.
                    this.ReduceBegin(2);

                    this.ReduceFinalize(new TokenInfo("VARPRIME", new ElementUnaryOperator(UnaryOperatorTag.PRIME_TAG, (ElementBase)_aryReduceList[0].Value)));
                }
                return true;
            }
            else if (PeekToken().TokenName == "variable")
            {
                // A "variable" token from the lexer carries a FunctionEntry rather than a name.
                ExamineToken();
                AcceptToken();

                ReduceBegin(1);

                // Only the entry's tag is kept, as a generic operation with no arguments.
                this.ReduceFinalize(new TokenInfo("VARIABLE", new ElementGenericOperation(((FunctionEntry)_aryReduceList[0].Value).Tag)));
                return true;
            }
            else
                return false;
        }
        /// <summary>
        /// Parse a string
        /// </summary>
        /// <returns>returns true if this was a good thing to try</returns>
        protected bool ParseString()
        {
            // Only an opening quote token starts a string.
            if (this.PeekToken().TokenName != "\"")
                return false;

            // The quote token's position is where the raw read restarts.
            int nPos = this.PeekToken().Position;

            // The lexer is rewound to the quote so ReadString can take the literal as raw text
            // rather than as tokens.
            _lexer.ResetInput(nPos);
            // The peeked quote token still sits on the incoming stack. It must be dropped, or it
            // would be seen again after the string.
            _stkIncomingTokens.Clear();
            string strTheString = _lexer.ReadString();

            // The token is pushed straight onto the accept stack, skipping ExamineToken, because
            // it never came through the incoming stack.
            TokenInfo tokenStringQuote = new TokenInfo("string", strTheString, nPos, strTheString.Length);

            _stkAcceptStack.Push(tokenStringQuote);
            this.ReduceBegin(1);
            string strStringFromQuote = (string)_aryReduceList[0].Value;
            // The literal is stored in the calculator's internal character set, like variable
            // names.
            byte[] bytesString = TokensAndFonts.ConvertPCToInternal(strStringFromQuote, TIPCFont.TI_PC_FONT_EXTENSION, TIInternalCharacterSet.TI_92_CHARACTER_SET);
            this.ReduceFinalize(new TokenInfo("STRING", new ElementString(bytesString)));

            return true;
        }
        /// <summary>
        /// Parse a list
        /// </summary>
        /// <returns>returns true if this was a good thing to try</returns>
        protected bool ParseList()
        {
            // While a list or matrix element list is open, no list literal starts, so a '{' inside
            // those elements fails here.
            if (this._bInsideArray == true)
                return false;

            // Checked after the flag, so nothing is consumed when either test fails.
            if (this.PeekToken().TokenName != "{")
                return false;

            this.ExamineToken();
            this.AcceptToken();

            // Set only after the '{' is accepted, and cleared in both branches before the closing
            // brace is checked.
            this._bInsideArray = true;

            //could be an empty list
            if (!this.ParseEList())
            {
                _bInsideArray = false;
                if (PeekToken().TokenName != "}")
                    throw new ParseErrorException(ProgramEditorResourceManager.GlobalResources.LoadString("ListSyntaxError"), PeekToken().Position, PeekToken().Length);

                // Accepts the closing brace of the empty form.
                this.ExamineToken();
                this.AcceptToken();

                // Empty list: only '{' and '}' are reduced, which gives an ElementList over a new,
                // empty ArrayList.
                this.ReduceBegin(2);

                this.ReduceFinalize(new TokenInfo("LIST", new ElementList(new ArrayList())));
                return true;
            }
            else
            {
                _bInsideArray = false;
                // Any token other than '}' after the elements throws.
                if (PeekToken().TokenName != "}")
                    throw new ParseErrorException(ProgramEditorResourceManager.GlobalResources.LoadString("Expected}"), PeekToken().Position, PeekToken().Length);

                this.ExamineToken();
                this.AcceptToken();

                // ['{', ELIST, '}']: index 1 holds the ArrayList built by ParseEList.
                this.ReduceBegin(3);

                this.ReduceFinalize(new TokenInfo("LIST", new ElementList((System.Collections.ArrayList)this._aryReduceList[1].Value)));
                return true;
            }
        }
        /// <summary>
        /// Parse a matrix
        /// </summary>
        /// <returns>returns true if this was a good thing to try</returns>
        protected bool ParseMatrix()
        {
            // Same nesting guard as ParseList. ParseMatrixRow ignores it, which is what lets rows
            // open inside the matrix.
            if (this._bInsideArray == true)
                return false;

            if (PeekToken().TokenName != "[")
                return false;

            this.ExamineToken();
            this.AcceptToken();

            this._bInsideArray = true;

            // ParseMatrixRows takes either bracketed rows, [[1,2][3,4]], or semicolon rows,
            // [1,2;3,4]. A plain [1,2] falls through to the semicolon form and becomes a matrix
            // with one row.
            if (!ParseMatrixRows())
                throw new ParseErrorException(ProgramEditorResourceManager.GlobalResources.LoadString("MatrixSyntaxError"), PeekToken().Position, PeekToken().Length);

            _bInsideArray = false;
            // Checked after the flag is cleared, so an indexer after the matrix parses as usual.
            if (PeekToken().TokenName != "]")
                throw new ParseErrorException(ProgramEditorResourceManager.GlobalResources.LoadString("Expected]"), PeekToken().Position, PeekToken().Length);

            this.ExamineToken();
            this.AcceptToken();

            // ['[', MATRIXROWS, ']']: the row ArrayList at index 1 becomes the matrix's
            // ElementList.
            this.ReduceBegin(3);

            this.ReduceFinalize(new TokenInfo("MATRIX", new ElementList((System.Collections.ArrayList)this._aryReduceList[1].Value)));

            return true;
        }
        /// <summary>
        /// Parse a set of matrix rows
        /// </summary>
        /// <returns>returns true if this was a good thing to try</returns>
        protected bool ParseMatrixRows()
        {
            // When the first item is not a bracketed row, fall back to semicolon-separated rows.
            if (!ParseMatrixRow())
            {
                if (!ParseMatrixRows2())
                    return false;
                else
                    return true;
            }

            // The first bracketed row sets the required length. In [[1,2][3,4,5]] the second row
            // has 3 elements against 2 and throws MatrixDimentionMismatch at the token after that
            // row.
            ReduceBegin(1);

            // A single ArrayList is shared by all iterations and pushed again as MATRIXROWS after
            // each row is added.
            ArrayList allRows = new ArrayList();

            allRows.Add(this._aryReduceList[0].Value);
            int nRowLength = ((ElementList)this._aryReduceList[0].Value).Count;

            this.ReduceFinalize(new TokenInfo("MATRIXROWS", allRows));

            while (ParseMatrixRow())
            {
                // [MATRIXROWS, MATRIXROW]: the new row is at index 1.
                this.ReduceBegin(2);

                if (((ElementList)this._aryReduceList[1].Value).Count != nRowLength)
                    throw new ParseErrorException(ProgramEditorResourceManager.GlobalResources.LoadString("MatrixDimentionMismatch"), PeekToken().Position, PeekToken().Length);

                allRows.Add(this._aryReduceList[1].Value);

                this.ReduceFinalize(new TokenInfo("MATRIXROWS", allRows));
            }

            return true;
        }
        /// <summary>
        /// Parse a set of matrix rows
        /// </summary>
        /// <returns>returns true if this was a good thing to try</returns>
        protected bool ParseMatrixRows2()
        {

            // The row separators here are ';' tokens, so each element list is one row.
            if (!ParseEList())
                return false;
            ReduceBegin(1);

            ArrayList allRows = new ArrayList();

            // Each element list is wrapped in an ElementList, so both row forms produce an
            // ArrayList of ElementList rows.
            allRows.Add(new ElementList((ArrayList)_aryReduceList[0].Value));

            this.ReduceFinalize(new TokenInfo("MATRIXROWS", allRows));

            //first one just failed, NOW we know if this sucker succeeds it will be as required
            while (PeekToken().TokenName == ";")
            {
                this.ExamineToken();
                this.AcceptToken();

                if (!ParseEList())
                    throw new ParseErrorException(ProgramEditorResourceManager.GlobalResources.LoadString("MatrixSyntaxError"), PeekToken().Position, PeekToken().Length);

                // [MATRIXROWS, ';', ELIST]: the new row is at index 2.
                this.ReduceBegin(3);

                allRows.Add(new ElementList((ArrayList)_aryReduceList[2].Value));

                this.ReduceFinalize(new TokenInfo("MATRIXROWS", allRows));
            }
            return true;
        }
        /// <summary>
        /// Parse a matrix row
        /// </summary>
        /// <returns>returns true if this was a good thing to try</returns>
		protected bool ParseMatrixRow()
        {
            // A row is a bracketed element list inside the matrix brackets.
            if (this.PeekToken().TokenName != "[")
                return false;

            this.ExamineToken();
            this.AcceptToken();

            // An empty row [] throws, because ParseEList needs at least one expression.
            if (!this.ParseEList())
                throw new ParseErrorException(ProgramEditorResourceManager.GlobalResources.LoadString("MatrixSyntaxError"), PeekToken().Position, PeekToken().Length);

            if (PeekToken().TokenName != "]")
                throw new ParseErrorException(ProgramEditorResourceManager.GlobalResources.LoadString("Expected]"), PeekToken().Position, PeekToken().Length);

            this.ExamineToken();
            this.AcceptToken();

            // ['[', ELIST, ']']: the elements at index 1 become the row.
            this.ReduceBegin(3);
            this.ReduceFinalize(new TokenInfo("MATRIXROW", new ElementList((ArrayList)_aryReduceList[1].Value)));
            return true;
        }
        /// <summary>
        /// Parse an indexer
        /// </summary>
        /// <returns>returns true if this was a good thing to try</returns>
        protected bool ParseIndexer()
        {
            // Only a '[' can start an index.
            if (PeekToken().TokenName != "[")
                return false;

            // The '[' is examined but not accepted yet, so it can still be returned.
            this.ExamineToken();

            //protect against an un-matrix    [[1,2][3,4]][1,1]  NOT [[1,2],[3,4]][2,2])
            if (PeekToken().TokenName == "[")
            {
                // The first '[' is thrown back unaccepted, so the caller sees the input unchanged.
                ThrowTokensBack(1);
                return false;
            }

            this.AcceptToken();

            // An index needs at least one expression. With [1,2] the list has two entries.
            if (!ParseEList())
                throw new ParseErrorException(ProgramEditorResourceManager.GlobalResources.LoadString("SubscriptSyntaxError"), PeekToken().Position, PeekToken().Length);

            if (PeekToken().TokenName != "]")
                throw new ParseErrorException(ProgramEditorResourceManager.GlobalResources.LoadString("Expected]"), PeekToken().Position, PeekToken().Length);

            this.ExamineToken();
            this.AcceptToken();

            // ['[', ELIST, ']']: the INDEXER token carries the bare ArrayList of index
            // expressions, not an element.
            this.ReduceBegin(3);

            this.ReduceFinalize(new TokenInfo("INDEXER", _aryReduceList[1].Value));
            return true;
        }
        /// <summary>
        /// Parse a polar vector
        /// </summary>
        /// <returns>returns true if this was a good thing to try</returns>
        protected bool ParsePolarVector()
        {
            // The start position and the accept-stack depth are saved so that every change can be
            // undone if the input is a plain vector or matrix instead.
            int nInitPos = PeekToken().Position;

            int nInitTop = this._stkAcceptStack.Count;

            // Records the double-bracket form [[r,∠θ]], which needs an extra closing bracket at
            // the end.
            bool bHasSecondBracket = false;

            if (PeekToken().TokenName != "[")
                return false;

            this.ExamineToken();
            this.AcceptToken();

            // double bracket vector
            if (PeekToken().TokenName == "[")
            {
                // The extra '[' stays on the accept stack below the tokens reduced later, and is
                // removed by the last three-token reduction.
                bHasSecondBracket = true;
                this.ExamineToken();
                this.AcceptToken();
            }

            if (!ParseExpression())
            {
                //back out changes
                while (_stkAcceptStack.Count > nInitTop)
                    this._stkAcceptStack.Pop();
                // Lookahead is dropped and the lexer rewound, so the next PeekToken re-reads from
                // the first '['. Reduce events already sent for the discarded tokens are not
                // withdrawn.
                while (_stkIncomingTokens.Count > 0)
                    _stkIncomingTokens.Pop();
                this._lexer.ResetInput(nInitPos);
                return false;
            }

            // A single value such as [1] backs out here, because no comma follows.
            if (PeekToken().TokenName != ",")
            {
                //back out changes
                while (_stkAcceptStack.Count > nInitTop)
                    this._stkAcceptStack.Pop();
                while (_stkIncomingTokens.Count > 0)
                    _stkIncomingTokens.Pop();
                this._lexer.ResetInput(nInitPos);
                return false;
            }

            this.ExamineToken();
            this.AcceptToken();

            // [1,2] backs out here, because the token after the comma is not an angle marker.
            if (PeekToken().TokenName != "angle")
            {
                //back out changes
                while (_stkAcceptStack.Count > nInitTop)
                    this._stkAcceptStack.Pop();
                while (_stkIncomingTokens.Count > 0)
                    _stkIncomingTokens.Pop();
                this._lexer.ResetInput(nInitPos);
                return false;
            }

            // From the angle marker on, the input is committed and errors throw instead of backing
            // out.
            this.ExamineToken();
            this.AcceptToken();

            if (!ParseExpression())
                throw new ParseErrorException(ProgramEditorResourceManager.GlobalResources.LoadString("SyntaxError"), PeekToken().Position, PeekToken().Length);

            // The values are gathered into one row, and that row is wrapped in an outer list to
            // form the operation's single argument.
            ArrayList elements;
            ArrayList elementLists = new ArrayList();
            elements = new ArrayList();

            // handles double bracket vectors too
            // This also self-corrects some extra issues related to nested vectors even when we don't
            // have the double-brackets
            if (PeekToken().TokenName == "]")
            {
                // The simple form ends at the closing bracket.
                this.ExamineToken();
                this.AcceptToken();

                // ['[', r, ',', angle, θ, ']'] puts r at 1 and θ at 4. The pair becomes a one-row
                // list inside an outer list, tagged 123.
                this.ReduceBegin(6);

                elements.Add((ElementBase)_aryReduceList[1].Value);
                elements.Add((ElementBase)_aryReduceList[4].Value);

                ElementList elementList = new ElementList(elements);
                elementLists.Add(elementList);

                ElementList mainList = new ElementList(elementLists);

                this.ReduceFinalize(new TokenInfo("POLARVECTOR", new ElementGenericOperation((ushort)(123), mainList)));

            }
            else if (PeekToken().TokenName == ",")
            {
                // A third component follows, and its kind picks the tag.
                this.ExamineToken();
                this.AcceptToken();

                if (PeekToken().TokenName == "angle")
                {
                    this.ExamineToken();
                    this.AcceptToken();

                    if (!ParseExpression())
                        throw new ParseErrorException(ProgramEditorResourceManager.GlobalResources.LoadString("SyntaxError"), PeekToken().Position, PeekToken().Length);

                    if (PeekToken().TokenName != "]")
                        throw new ParseErrorException(ProgramEditorResourceManager.GlobalResources.LoadString("VectorSyntaxError"), PeekToken().Position, PeekToken().Length);

                    this.ExamineToken();
                    this.AcceptToken();

                    // Nine tokens ['[', r, ',', angle, θ, ',', angle, φ, ']']: the values sit at
                    // 1, 4 and 7, tagged 125.
                    this.ReduceBegin(9);

                    elements.Add((ElementBase)_aryReduceList[1].Value);
                    elements.Add((ElementBase)_aryReduceList[4].Value);
                    elements.Add((ElementBase)_aryReduceList[7].Value);

                    ElementList elementList = new ElementList(elements);
                    elementLists.Add(elementList);

                    ElementList mainList = new ElementList(elementLists);

                    this.ReduceFinalize(new TokenInfo("POLARVECTOR", new ElementGenericOperation((ushort)(125), mainList)));
                }
                else if (ParseExpression())
                {
                    if (PeekToken().TokenName != "]")
                        throw new ParseErrorException(ProgramEditorResourceManager.GlobalResources.LoadString("VectorSyntaxError"), PeekToken().Position, PeekToken().Length);

                    this.ExamineToken();
                    this.AcceptToken();

                    // Eight tokens ['[', r, ',', angle, θ, ',', z, ']']: the values sit at 1, 4
                    // and 6, tagged 124.
                    this.ReduceBegin(8);

                    elements.Add((ElementBase)_aryReduceList[1].Value);
                    elements.Add((ElementBase)_aryReduceList[4].Value);
                    elements.Add((ElementBase)_aryReduceList[6].Value);

                    ElementList elementList = new ElementList(elements);
                    elementLists.Add(elementList);

                    ElementList mainList = new ElementList(elementLists);

                    this.ReduceFinalize(new TokenInfo("POLARVECTOR", new ElementGenericOperation((ushort)(124), mainList)));
                }
                else
                    throw new ParseErrorException(ProgramEditorResourceManager.GlobalResources.LoadString("SyntaxError"), PeekToken().Position, PeekToken().Length);

            }

            // The outer ']' closes the double-bracket form.
            if (bHasSecondBracket)
            {
                if (PeekToken().TokenName != "]")
                    throw new ParseErrorException(ProgramEditorResourceManager.GlobalResources.LoadString("VectorSyntaxError"), PeekToken().Position, PeekToken().Length);

                this.ExamineToken();
                this.AcceptToken();

                // ['[', POLARVECTOR, ']']: only the inner POLARVECTOR value is kept.
                this.ReduceBegin(3);
                this.ReduceFinalize(new TokenInfo("POLARVECTOR", this._aryReduceList[1].Value));

                return true;
            }

            return true;
                
                

        }
        /// <summary>
        /// Parse a polar complex number
        /// </summary>
        /// <returns>returns true if this was a good thing to try</returns>
        protected bool ParsePolarComplex()
        {
            // Backs out the same way as ParsePolarVector, so ParseLvl1 can try it before an
            // ordinary parenthesized expression. For (3+4) the input is re-read from '(' once no
            // angle marker is found.
            int nInitPos = PeekToken().Position;

            int nInitTop = this._stkAcceptStack.Count;
            if (PeekToken().TokenName != "(")
                return false;

            this.ExamineToken();
            this.AcceptToken();

            // No expression after '(' means this is not a polar complex number.
            if (!ParseExpression())
            {
                //back out changes
                while (_stkAcceptStack.Count > nInitTop)
                    this._stkAcceptStack.Pop();
                while (_stkIncomingTokens.Count > 0)
                    _stkIncomingTokens.Pop();
                this._lexer.ResetInput(nInitPos);
                return false;
            }

            // Without the angle marker this is an ordinary parenthesized expression.
            if (PeekToken().TokenName != "angle")
            {
                //back out changes
                while (_stkAcceptStack.Count > nInitTop)
                    this._stkAcceptStack.Pop();
                while (_stkIncomingTokens.Count > 0)
                    _stkIncomingTokens.Pop();
                this._lexer.ResetInput(nInitPos);
                return false;
            }

            this.ExamineToken();
            this.AcceptToken();

            // After the angle marker, the input is committed and errors throw.
            if (!ParseExpression())
                throw new ParseErrorException(ProgramEditorResourceManager.GlobalResources.LoadString("SyntaxError"), PeekToken().Position, PeekToken().Length);

            if (PeekToken().TokenName != ")")
                throw new ParseErrorException(ProgramEditorResourceManager.GlobalResources.LoadString("Expected)"), PeekToken().Position, PeekToken().Length);

            this.ExamineToken();
            this.AcceptToken();

            // ['(', r, angle, θ, ')']: the magnitude is at 1 and the angle at 3.
            this.ReduceBegin(5);
            ElementBase elemMagnitude = (ElementBase)_aryReduceList[1].Value;
            ElementBase elemAngle = (ElementBase)_aryReduceList[3].Value;

            ushort wTag = FullSecondaryTag(SecondaryTags.POLAR_COMPLEX_TAG);

            // The operation receives the angle first and the magnitude second, the reverse of
            // source order.
            this.ReduceFinalize(new TokenInfo("POLARCOMPLEX", new ElementGenericOperation(wTag, elemAngle, elemMagnitude)));

            return true;
        }
        /// <summary>
        /// Parse an arbitrary integer
        /// </summary>
        /// <returns>returns true if this was a good thing to try</returns>
        protected bool ParseArbInt()
        {
            // The marker token must be followed directly by a number.
            if (PeekToken().TokenName != "arb_int")
                return false;

            this.ExamineToken();
            this.AcceptToken();

            // Position and length of the token after the marker, so every error below marks the
            // same spot.
            int nLastPos = PeekToken().Position;
            int nLastLen = PeekToken().Length;

            if (!ParseNumber())
                throw new ParseErrorException(ProgramEditorResourceManager.GlobalResources.LoadString("ExpectedArbInt"), nLastPos, nLastLen);

            this.ReduceBegin(2);
            // Only a non-negative integer element qualifies. Any other number element throws
            // ExpectedArbInt.
            if (!(this._aryReduceList[1].Value is ElementNonNegativeInt))
                throw new ParseErrorException(ProgramEditorResourceManager.GlobalResources.LoadString("ExpectedArbInt"), nLastPos, nLastLen);

            ulong u = ((ElementNonNegativeInt)this._aryReduceList[1].Value).Value;

            // The range is 1 to 255 so the value fits the byte stored in ElementArbInt: 0 and 256
            // throw, 255 is kept.
            if (u < 1 || u > 255)
                throw new ParseErrorException(ProgramEditorResourceManager.GlobalResources.LoadString("ExpectedArbInt"), nLastPos, nLastLen);

            this.ReduceFinalize(new TokenInfo("ARBINT", new ElementArbInt((byte)u)));
            return true;
        }


        /// <summary>
        /// Parse an object ( atom )
        /// </summary>
        /// <returns>returns true if this was a good thing to try</returns>
        protected bool ParseObject()
        {
            //card: Object      ::= Number
            if (ParseNumber() || ParseString())
            {
                // Numbers and strings are relabelled OBJECT without changing their value.
                ReduceBegin(1);

                this.ReduceFinalize(new TokenInfo("OBJECT", _aryReduceList[0].Value));
                return true;
            }

            //card: Object      ::= Constant
            //constant is the name given the token by the qfr document but this is
            //really the representation of constants in the catalog, things like c and
            //2nd_order_pol
            if (PeekToken().TokenName == "constant")
            {
                // A constant token carries a FunctionEntry, and only its tag is kept.
                ExamineToken();
                AcceptToken();

                ReduceBegin(1);

                this.ReduceFinalize(new TokenInfo("OBJECT", new ElementGenericOperation(((FunctionEntry)_aryReduceList[0].Value).Tag)));
                return true;
            }

            //card: Object      ::= UVar (if I know the card is laying us out, object==variable)
            if (ParseVariable() || ParseList() || ParsePolarVector() || ParseMatrix() || ParseArbInt())
            {
                // Order matters: ParsePolarVector must come before ParseMatrix. Both start with
                // '[', and only the polar form backs out on failure; ParseMatrix throws.
                this.ReduceBegin(1);

                this.ReduceFinalize(new TokenInfo("OBJECT", _aryReduceList[0].Value));

                return true;
            }
            // Nothing matched, and none of the attempts consumed input.
            return false;
        }
        /// <summary>
        /// Parse level 1 ( parentheses, brackets, etc )
        /// </summary>
        /// <returns>returns true if this was a good thing to try</returns>
		protected bool ParseLvl1()
        {

            // Tried first because it backs out. The plain '(' branch below would commit and then
            // throw at the angle marker.
            if (ParsePolarComplex())
            {
                ReduceBegin(1);

                this.ReduceFinalize(new TokenInfo("LVL1", _aryReduceList[0].Value));
                return true;
            }

            if (this.PeekToken().TokenName == "(")
            {
                // Kept so an empty "()" can be reported just after the '('.
                int nInitPos = this.PeekToken().Position;
                this.ExamineToken();
                this.AcceptToken();

                // An empty "()" reports one character past the '('.
                if (!ParseExpression())
                    throw new ParseErrorException(ProgramEditorResourceManager.GlobalResources.LoadString("ExpectedExpression"), nInitPos + 1, 1);

                if (PeekToken().TokenName != ")")
                    throw new ParseErrorException(ProgramEditorResourceManager.GlobalResources.LoadString("Expected)"), PeekToken().Position, PeekToken().Length);

                this.ExamineToken();
                this.AcceptToken();

                // ['(', EXPR, ')']: the parentheses vanish from the tree. LVL1 carries the inner
                // value directly, and grouping survives in the tree's shape.
                this.ReduceBegin(3);
                this.ReduceFinalize(new TokenInfo("LVL1", _aryReduceList[1].Value));

                return true;
            }

            // Anything else must be an atom.
            if (!ParseObject())
                return false;

            this.ReduceBegin(1);

            this.ReduceFinalize(new TokenInfo("LVL1", _aryReduceList[0].Value));
            return true;
        }
        /// <summary>
        /// Parse level 2 (indirection operator)
        /// </summary>
        /// <returns>returns true if this was a good thing to try</returns>
        protected bool ParseLvl2()
        {
            // '#' applies indirection to what follows.
            if (this.PeekToken().TokenName == "#")
            {
                this.ExamineToken();
                this.AcceptToken();

                // The operand is parsed at level 3, not level 1, so a function call can follow
                // '#'.
                if (!ParseLvl3())
                    throw new ParseErrorException(ProgramEditorResourceManager.GlobalResources.LoadString("SyntaxError"), PeekToken().Position, PeekToken().Length);

                this.ReduceBegin(2);

                // ['#', LVL3]: the operand is at index 1.
                this.ReduceFinalize(new TokenInfo("LVL2", new ElementUnaryOperator(UnaryOperatorTag.INDIRECTION_TAG, (ElementBase)_aryReduceList[1].Value)));
                return true;
            }

            // Without '#', level 2 is just level 1.
            if (!ParseLvl1())
                return false;

            this.ReduceBegin(1);

            this.ReduceFinalize(new TokenInfo("LVL2", _aryReduceList[0].Value));
            return true;
        }
        /// <summary>
        /// Parse Level 3 (functions and unsubscripted objects)
        /// </summary>
        /// <returns>returns true if this was a good thing to try</returns>
		protected bool ParseLvl3()
        {
            // A built-in function name from the dictionary.
            if (this.PeekToken().TokenName == "function")
            {
                int nPos = this.PeekToken().Position;
                int nLen = this.PeekToken().Length;

                // The value is a FunctionEntry. Tag 173 is handed to ParseAugment before anything
                // is consumed, because that function also accepts a semicolon between its two
                // arguments.
                FunctionEntry feFunctionToken = (FunctionEntry)PeekToken().Value;
                if (feFunctionToken.Tag == 173)
                    return ParseAugment();


                this.ExamineToken();
                this.AcceptToken();

                // A built-in function name must be followed by '('.
                if (PeekToken().TokenName != "(")
                    throw new ParseErrorException(ProgramEditorResourceManager.GlobalResources.LoadString("Expected("), PeekToken().Position, PeekToken().Length);

                ElementFunctionDefined elemFunction;

                this.ExamineToken();
                this.AcceptToken();
                
                // An immediate ')' means no arguments: [function, '(', ')'].
                if (PeekToken().TokenName == ")")
                {
                    this.ExamineToken();
                    this.AcceptToken();

                    ReduceBegin(3);

                    elemFunction = new ElementFunctionDefined(feFunctionToken);
                }
                else
                {
                    if (feFunctionToken.Tag == 241)
                        _bAcceptingPrimes = true;
                    // The arguments form a plain element list, so an empty slot between two commas
                    // becomes the placeholder from ParseEndEList.
                    if (!ParseEList())
                        throw new ParseErrorException(ProgramEditorResourceManager.GlobalResources.LoadString("ExpectedParameterList"), PeekToken().Position, PeekToken().Length);
                    _bAcceptingPrimes = false;
                    if (PeekToken().TokenName != ")")
                        throw new ParseErrorException(ProgramEditorResourceManager.GlobalResources.LoadString("Expected)"), PeekToken().Position, PeekToken().Length);

                    this.ExamineToken();
                    this.AcceptToken();

                    // [function, '(', ELIST, ')']: the argument ArrayList is at index 2.
                    this.ReduceBegin(4);

                    elemFunction = new ElementFunctionDefined(feFunctionToken);

                    ArrayList elementList = (ArrayList)this._aryReduceList[2].Value;

                    foreach (ElementBase elemParam in elementList)
                        elemFunction.AddParameter(elemParam);
                }

                // When VerifyParameterCount returns false for the gathered arguments, the error
                // marks the function name.
                if (!elemFunction.VerifyParameterCount())
                    throw new ParseErrorException(ProgramEditorResourceManager.GlobalResources.LoadString("BadParameterCount"), nPos, nLen);

                // Inside a function context, entries with flag bit 32 set are refused.
                if (this.PeekContext().ContextType == ContextBlock.ContextBlockType.CONTEXT_TYPE_FUNCTION && (feFunctionToken.Flags & 32) > 0)
                    throw new ParseErrorException(ProgramEditorResourceManager.GlobalResources.LoadString("IllegalInFunctionContext"), nPos, nLen);

                // The result is labelled FUNCTION and is not relabelled LVL3.
                this.ReduceFinalize(new TokenInfo("FUNCTION", elemFunction));

                return true;
            }
            else if (PeekToken().TokenName == "identifier")
            {
                // An identifier counts as a user function call only when '(' follows. The
                // identifier is examined so the token after it can be peeked.
                this.ExamineToken();
                if (PeekToken().TokenName == "(")
                {
                    // It is thrown back so ParseVariable builds the name, including the
                    // local-variable wrapping.
                    ThrowTokensBack(1);
                    ParseVariable();

                    // Accepts the '(' peeked above.
                    this.ExamineToken();
                    this.AcceptToken();

                    if (PeekToken().TokenName == ")")
                    {
                        this.ExamineToken();
                        this.AcceptToken();
                        // [VARIABLE, '(', ')'] is a call with no arguments.
                        this.ReduceBegin(3);

                        ElementFunctionCustom elemThisGuy = new ElementFunctionCustom((ElementVariable)_aryReduceList[0].Value);
                        ReduceFinalize(new TokenInfo("FUNCTION", elemThisGuy));
                        return true;
                    }
                    else
                    {

                        if (!ParseEList())
                            throw new ParseErrorException(ProgramEditorResourceManager.GlobalResources.LoadString("ExpectedParameterList"), PeekToken().Position, PeekToken().Length);

                        if (PeekToken().TokenName != ")")
                            throw new ParseErrorException(ProgramEditorResourceManager.GlobalResources.LoadString("Expected)"), PeekToken().Position, PeekToken().Length);

                        this.ExamineToken();
                        this.AcceptToken();

                        // [VARIABLE, '(', ELIST, ')']: the arguments are at index 2.
                        this.ReduceBegin(4);

                        ElementFunctionCustom elemThisGuy = new ElementFunctionCustom((ElementVariable)_aryReduceList[0].Value);
                        ArrayList elementList = (ArrayList)this._aryReduceList[2].Value;

                        foreach (ElementBase elemParam in elementList)
                            elemThisGuy.AddParameter(elemParam);

                        ReduceFinalize(new TokenInfo("FUNCTION", elemThisGuy));

                        return true;
                    }
                }
                // No '(' followed, so the identifier is put back and the code falls through to
                // level 2, where it parses as a variable.
                ThrowTokensBack(1);
            }
        
            

            // Everything else that is not a call descends through level 2.
            if (!ParseLvl2())
                return false;

            this.ReduceBegin(1);

            this.ReduceFinalize(new TokenInfo("LVL3", _aryReduceList[0].Value));
            return true;

        }
		/// <summary>
		/// ParseAugment
		/// </summary>
		/// <returns></returns>
		protected bool ParseAugment() 
		{
			// Also checked here so the method returns false cleanly when called on other input.
			if (this.PeekToken().TokenName != "function") 
				return false;
			if (((FunctionEntry)PeekToken().Value).Tag != 173)
				return false;

			this.ExamineToken();
			this.AcceptToken();

			if (this.PeekToken().TokenName != "(")
				throw new ParseErrorException(ProgramEditorResourceManager.GlobalResources.LoadString("Expected("), PeekToken().Position, PeekToken().Length);

			this.ExamineToken();
			this.AcceptToken();
			// The first argument is a full expression.
			if (!this.ParseExpression())
				throw new ParseErrorException(ProgramEditorResourceManager.GlobalResources.LoadString("SyntaxError"), PeekToken().Position, PeekToken().Length);

			// A comma separates the arguments of the ordinary call form.
			if (PeekToken().TokenName == ",") {
				this.ExamineToken();
				this.AcceptToken();
				if (!this.ParseExpression())
					throw new ParseErrorException(ProgramEditorResourceManager.GlobalResources.LoadString("SyntaxError"), PeekToken().Position, PeekToken().Length);
				if (PeekToken().TokenName != ")")
					throw new ParseErrorException(ProgramEditorResourceManager.GlobalResources.LoadString("Expected)"), PeekToken().Position, PeekToken().Length);
					
				this.ExamineToken();
				this.AcceptToken();

				// [function, '(', a, ',', b, ')']: the arguments are at 2 and 4.
				this.ReduceBegin(6);
				ElementFunctionDefined elemFunction = new ElementFunctionDefined((FunctionEntry)_aryReduceList[0].Value);

				elemFunction.AddParameter((ElementBase)_aryReduceList[2].Value);
				elemFunction.AddParameter((ElementBase)_aryReduceList[4].Value);

				elemFunction.VerifyParameterCount();
				this.ReduceFinalize(new TokenInfo("AUGMENT", elemFunction));
				return true;
			}
			else if (PeekToken().TokenName == ";") {
				// A semicolon selects the row form.
				this.ExamineToken();
				this.AcceptToken();
				if (!this.ParseExpression())
					throw new ParseErrorException(ProgramEditorResourceManager.GlobalResources.LoadString("SyntaxError"), PeekToken().Position, PeekToken().Length);
				if (PeekToken().TokenName != ")")
					throw new ParseErrorException(ProgramEditorResourceManager.GlobalResources.LoadString("Expected)"), PeekToken().Position, PeekToken().Length);
					
				this.ExamineToken();
				this.AcceptToken();
				this.ReduceBegin(6);
				// The semicolon form becomes a generic operation under the ROWAUG secondary tag
				// instead of a function call.
				ElementGenericOperation elemFunction = new ElementGenericOperation(FullSecondaryTag(SecondaryTags.ROWAUG_TAG), (ElementBase)_aryReduceList[2].Value, (ElementBase)_aryReduceList[4].Value );
				this.ReduceFinalize(new TokenInfo("AUGMENT", elemFunction));
				return true;
			}

			// After the first argument, any token other than ',' or ';' is an error.
			throw new ParseErrorException(ProgramEditorResourceManager.GlobalResources.LoadString("Expected,;"), PeekToken().Position, PeekToken().Length);
		}
        /// <summary>
        /// Parse level 4 (subscripting)
        /// </summary>
        /// <returns>returns true if this was a good thing to try</returns>
		protected bool ParseLvl4()
        {
            // Postfix operators and indexes apply to a level 3 item.
            if (!ParseLvl3())
                return false;

            //take care of postfix operators (transpose and factorial) here
            //while can take care of repitition of postfix operator appropriately
            while (true)
            {
                //transpose operator
                if (this.PeekToken().TokenName == "transpose")
                {
                    this.ExamineToken();
                    this.AcceptToken();

                    // [operand, operator]: the operand is at index 0. Each postfix operator wraps
                    // the current top, so a!! becomes FACTORIAL(FACTORIAL(a)).
                    this.ReduceBegin(2);
                    this.ReduceFinalize(new TokenInfo("LVL4", new ElementUnaryOperator(UnaryOperatorTag.TRANSPOSE_TAG, (ElementBase)_aryReduceList[0].Value)));

                }
                //factorial operator
                else if (this.PeekToken().TokenName == "!")
                {
                    this.ExamineToken();
                    this.AcceptToken();

                    this.ReduceBegin(2);
                    this.ReduceFinalize(new TokenInfo("LVL4", new ElementUnaryOperator(UnaryOperatorTag.FACTORIAL_TAG, (ElementBase)_aryReduceList[0].Value)));
                }
                else if (this.PeekToken().TokenName == "%")
                {
                    this.ExamineToken();
                    this.AcceptToken();

                    // Percent is a postfix operator here, like factorial.
                    this.ReduceBegin(2);
                    this.ReduceFinalize(new TokenInfo("LVL4", new ElementUnaryOperator(UnaryOperatorTag.PERCENT_TAG, (ElementBase)_aryReduceList[0].Value)));
                }
                else if (this.PeekToken().TokenName == "radians")
                {
                    this.ExamineToken();
                    this.AcceptToken();

                    // The radians marker is likewise a postfix unary operator.
                    this.ReduceBegin(2);
                    this.ReduceFinalize(new TokenInfo("LVL4", new ElementUnaryOperator(UnaryOperatorTag.RADIANS_TAG, (ElementBase)_aryReduceList[0].Value)));
                }
                else
                {
                    if (this.PeekToken().TokenName == "degrees")
                    {
                        this.ExamineToken();
                        this.AcceptToken();

                        this.ReduceBegin(2);
                        // The degrees marker turns the value so far into a DMS element that may
                        // still take minutes and seconds.
                        ElementDMS newDMS = new ElementDMS((ElementBase)_aryReduceList[0].Value);
                        this.ReduceFinalize(new TokenInfo("DMS", newDMS));

                        //the Minutes handling
                        int nOldPos = _lexer.GetInputPosition();
                        // Minutes are tried by recursing into level 4. The lexer position was
                        // saved so the input can be rewound when no minute marker follows.
                        if (ParseLvl4())
                        {

                            if (this.PeekToken().TokenName == "'")
                            {
                                this.ExamineToken();
                                this.AcceptToken();

                                // [DMS, minutes, ''']: the minutes value is at index 1, and the
                                // same DMS object is pushed again.
                                this.ReduceBegin(3);
                                newDMS.AddMinutes((ElementBase)_aryReduceList[1].Value);
                                this.ReduceFinalize(new TokenInfo("DMS", newDMS));

                                //the seconds handling
                                int nNewestPos = _lexer.GetInputPosition();
                                // Seconds are tried the same way, after the minutes.
                                if (ParseLvl4())
                                {
                                    if (this.PeekToken().TokenName == "\"")
                                    {
                                        this.ExamineToken();
                                        this.AcceptToken();

                                        this.ReduceBegin(3);
                                        // [DMS, seconds, '"']: the seconds value is at index 1.
                                        newDMS.AddSeconds((ElementBase)_aryReduceList[1].Value);
                                        this.ReduceFinalize(new TokenInfo("DMS", newDMS));
                                    }
                                    else
                                        _lexer.ResetInput(nNewestPos);
                                }
                            }
                            else
                                _lexer.ResetInput(nOldPos);
                        }
                    }
                    //numbers are never subscripted

                    object topObject = ((TokenInfo)this._stkAcceptStack.Peek()).Value;

                    // Indexing is tried only when the top value is not a number. The loop keeps
                    // going while another index follows, so m[1][2] is subscripted twice, and it
                    // stops at the first token that is neither a postfix operator nor an index.
                    if (!(topObject is ElementNonNegativeInt) && !(topObject is ElementFloat) && ParseIndexer())
                    {

                        // [value, INDEXER]: the value at 0 is subscripted by the ArrayList at 1.
                        this.ReduceBegin(2);
                        this.ReduceFinalize(new TokenInfo("OBJECT", new ElementSubscript((ElementBase)_aryReduceList[0].Value, (ArrayList)_aryReduceList[1].Value)));
                    }
                    else
                        break;
                }
            }

            // The final value is relabelled LVL4.
            this.ReduceBegin(1);

            this.ReduceFinalize(new TokenInfo("LVL4", _aryReduceList[0].Value));
            return true;

        }
        /// <summary>
        /// Parse Level 5 (exponentiation and that lame BASIC-legacy way of doing exponentiation)
        /// </summary>
        /// <returns>returns true if this was a good thing to try</returns>
		protected bool ParseLvl5()
        {
            // The base is one level 4 item.
            if (!ParseLvl4())
                return false;
								
			// Relabelled first, so the loop below always finds the left operand under the
			// exponent's token.
			ReduceBegin(1);
			this.ReduceFinalize(new TokenInfo("LVL5", _aryReduceList[0].Value));

			BinaryOperatorTag operatorTag;
			// Right operands come from level 6, which calls back into level 5, so that recursion
			// takes every following '^': 2^3^4 parses as 2^(3^4). 2^-3 is accepted because level 6
			// handles negation.
			while (ParseEndLvl5(out operatorTag))
			{
				// [LVL5, LVL5END]: the base is at 0 and the exponent at 1.
				this.ReduceBegin(2);
				ElementBase elemNew = new ElementRBinaryOperator(operatorTag, (ElementBase)_aryReduceList[0].Value, (ElementBase)_aryReduceList[1].Value);
				this.ReduceFinalize(new TokenInfo("LVL5", elemNew));

			}
			return true;
		}
        /// <summary>
        /// Parse the end of level 5
        /// </summary>
        /// <returns>returns true if this was a good thing to try</returns>
		protected bool ParseEndLvl5(out BinaryOperatorTag operatorTag)
		{
			// UNDEFINED is only left in place when the method returns false.
			operatorTag = BinaryOperatorTag.UNDEFINED;

			if ( this.PeekToken().TokenName == "^")
			{
				this.ExamineToken();
				this.AcceptToken();

				operatorTag = BinaryOperatorTag.EXPONENTIATION_TAG;
				// The exponent may be negated, because level 6 handles the negation token.
				if (!this.ParseLvl6())
					throw new ParseErrorException(ProgramEditorResourceManager.GlobalResources.LoadString("SyntaxError"), PeekToken().Position, PeekToken().Length);

				// [operator, right operand]: LVL5END carries only the right operand. The operator
				// travels back through the out parameter.
				this.ReduceBegin(2);
				this.ReduceFinalize(new TokenInfo("LVL5END",_aryReduceList[1].Value));
				return true;
			}
			else if (this.PeekToken().TokenName == ".^")
			{
				this.ExamineToken();
				this.AcceptToken();

				operatorTag = BinaryOperatorTag.DOT_EXPONENTIATE_TAG;

				// The element-wise form parses its right side the same way.
				if (!this.ParseLvl6())
					throw new ParseErrorException(ProgramEditorResourceManager.GlobalResources.LoadString("SyntaxError"), PeekToken().Position, PeekToken().Length);

				this.ReduceBegin(2);
				this.ReduceFinalize(new TokenInfo("LVL5END",_aryReduceList[1].Value));
				return true;
			}

			return false;
		}
		/// <summary>
        /// Parse level 6 (handle the rightass binding operators)
        /// </summary>
        /// <returns>returns true if this was a good thing to try</returns>
		protected bool ParseLvl6()
		{
			// Negation binds more loosely than '^': -2^2 becomes NEGATION(2^2).
			if (this.PeekToken().TokenName == "negation")
			{
				this.ExamineToken();
				this.AcceptToken();

				if (!this.ParseLvl5())
					throw new ParseErrorException(ProgramEditorResourceManager.GlobalResources.LoadString("ExpectedExpression"), PeekToken().Position, PeekToken().Length);
				// [negation, LVL5]: the operand is at index 1.
				this.ReduceBegin(2);
				this.ReduceFinalize(new TokenInfo("LVL6", new ElementUnaryOperator(UnaryOperatorTag.NEGATION_TAG, (ElementBase)_aryReduceList[1].Value)));
				return true;
			}

			// Without negation, level 6 is just level 5.
			if (!this.ParseLvl5())
				return false;

			this.ReduceBegin(1);
			this.ReduceFinalize(new TokenInfo("LVL6", _aryReduceList[0].Value));

			return true;
		}
        /// <summary>
        /// Parse level 7 (string concatenation operator)
        /// </summary>
        /// <returns>returns true if this was a good thing to try</returns>
        protected bool ParseLvl7()
        {
            // The left operand of '&'.
            if (!this.ParseLvl6())
                return false;

            ReduceBegin(1);
            this.ReduceFinalize(new TokenInfo("LVL7", _aryReduceList[0].Value));

            // Concatenation recurses on the right, so a&b&c groups as a&(b&c).
            if (this.PeekToken().TokenName == "&")
            {
                this.ExamineToken();
                this.AcceptToken();

                if (!this.ParseLvl7())
                    throw new ParseErrorException(ProgramEditorResourceManager.GlobalResources.LoadString("SyntaxError"), PeekToken().Position, PeekToken().Length);

                // [LVL7, '&', LVL7]: the operands are at 0 and 2.
                this.ReduceBegin(3);
                this.ReduceFinalize(new TokenInfo("LVL7", new ElementBinaryOperator(BinaryOperatorTag.CONCATENATE_TAG, (ElementBase)_aryReduceList[0].Value, (ElementBase)_aryReduceList[2].Value)));
            }

            return true;
        }
        /// <summary>
        /// Parse Level 8 (multiplication and division)
        /// </summary>
        /// <returns>returns true if this was a good thing to try</returns>
			
		protected bool ParseLvl8()
        {
            // The first factor.
            if (!this.ParseLvl7())
                return false;

			ReduceBegin(1);
			this.ReduceFinalize(new TokenInfo("LVL8", _aryReduceList[0].Value));

			BinaryOperatorTag operatorTag;
            // The loop works left to right: a*b/c reduces as (a*b)/c.
            while (ParseEndLvl8(out operatorTag))
            {
                // [LVL8, LVL8END]: the left operand is at 0 and the right at 1.
                ReduceBegin(2);
				
				ElementBase elemNew = new ElementBinaryOperator(operatorTag, (ElementBase)_aryReduceList[0].Value, (ElementBase)_aryReduceList[1].Value);
								
                ReduceFinalize(new TokenInfo("LVL8", elemNew));
            }

            return true;
        }		
		/// <summary>
		/// Reads one operator and its right operand, or an implied multiplication. The operator
		/// goes back through the out parameter, and the right operand is left on the accept stack
		/// as LVL8END.
		/// </summary>
		protected bool ParseEndLvl8(out BinaryOperatorTag operatorTag)
		{
			operatorTag = BinaryOperatorTag.UNDEFINED;

			if (PeekToken().TokenName == "*")
			{
				this.ExamineToken();
				this.AcceptToken();

				operatorTag = BinaryOperatorTag.MULTIPLY_TAG;

				// The right operand is a single level 7 item, which keeps the grouping in
				// ParseLvl8 left to right.
				if (!this.ParseLvl7())
					throw new ParseErrorException(ProgramEditorResourceManager.GlobalResources.LoadString("SyntaxError"), PeekToken().Position, PeekToken().Length);

				ReduceBegin(2);
				this.ReduceFinalize(new TokenInfo("LVL8END", _aryReduceList[1].Value));
				return true;
			}
			else if (this.PeekToken().TokenName == "/")
			{
				this.ExamineToken();
				this.AcceptToken();

				operatorTag = BinaryOperatorTag.DIVIDE_TAG;

				// Division parses its right side exactly like multiplication.
				if (!this.ParseLvl7())
					throw new ParseErrorException(ProgramEditorResourceManager.GlobalResources.LoadString("SyntaxError"), PeekToken().Position, PeekToken().Length);

				ReduceBegin(2);
				this.ReduceFinalize(new TokenInfo("LVL8END", _aryReduceList[1].Value));
				return true;
			}
			else if (this.PeekToken().TokenName == ".*")
			{
				this.ExamineToken();
				this.AcceptToken();

				operatorTag = BinaryOperatorTag.DOT_MULTIPLY_TAG;

				// The element-wise forms use the same right-side rule.
				if (!this.ParseLvl7())
					throw new ParseErrorException(ProgramEditorResourceManager.GlobalResources.LoadString("SyntaxError"), PeekToken().Position, PeekToken().Length);

				ReduceBegin(2);
				this.ReduceFinalize(new TokenInfo("LVL8END", _aryReduceList[1].Value));
				return true;
			}
			else if (this.PeekToken().TokenName == "./")
			{
				this.ExamineToken();
				this.AcceptToken();

				operatorTag = BinaryOperatorTag.DOT_DIVIDE_TAG;

				if (!this.ParseLvl7())
					throw new ParseErrorException(ProgramEditorResourceManager.GlobalResources.LoadString("SyntaxError"), PeekToken().Position, PeekToken().Length);

				ReduceBegin(2);
				this.ReduceFinalize(new TokenInfo("LVL8END", _aryReduceList[1].Value));
				return true;
			}

			//protect against ((7+3)(3+1) NOT being tokenized as ((7+3)*(3+1) (implied multiplication)
			//the card doesn't even handle this case
			else if (this.ParseLvl7())
			{
                // With no operator token, a level 7 item that follows directly is taken as implied
                // multiplication: 2(x+1) becomes MULTIPLY(2, x+1).
                operatorTag = BinaryOperatorTag.MULTIPLY_TAG;

				// No operator token was pushed, so only the right operand is reduced.
				ReduceBegin(1);
				this.ReduceFinalize(new TokenInfo("LVL8END", _aryReduceList[0].Value));
				return true;
			}

			// Returning false ends the loop in ParseLvl8.
			return false;
		}
        /// <summary>
        /// Parse level 9 (addition and subtraction)
        /// </summary>
        /// <returns>returns true if this was a good thing to try</returns>
		protected bool ParseLvl9()
        {
            // The first term.
            if (!this.ParseLvl8())
                return false;

			ReduceBegin(1);
			this.ReduceFinalize(new TokenInfo("LVL9", _aryReduceList[0].Value));

			BinaryOperatorTag operatorTag;
			// Terms group left to right: 5-2-1 reduces as (5-2)-1 = 2.
			while (ParseEndLvl9(out operatorTag))
			{
				// [LVL9, LVL9END]: the left operand is at 0 and the right at 1.
				this.ReduceBegin(2);
				ElementBase elemNew = new ElementBinaryOperator(operatorTag, (ElementBase)_aryReduceList[0].Value, (ElementBase)_aryReduceList[1].Value);
				this.ReduceFinalize(new TokenInfo("LVL9", elemNew));
			}
			return true;
		}
		/// <summary>
		/// Same pattern as ParseEndLvl8 for the additive operators. There is no implied form here,
		/// so false is returned when no operator token follows.
		/// </summary>
		protected bool ParseEndLvl9(out BinaryOperatorTag operatorTag)
		{
			operatorTag = BinaryOperatorTag.UNDEFINED;
			if (this.PeekToken().TokenName == "+")
			{
				this.ExamineToken();
				this.AcceptToken();

				operatorTag = BinaryOperatorTag.ADD_TAG;
				// Right operands are level 8 items, so a+b*c keeps b*c together.
				if (!this.ParseLvl8())
					throw new ParseErrorException(ProgramEditorResourceManager.GlobalResources.LoadString("SyntaxError"), PeekToken().Position, PeekToken().Length);

				this.ReduceBegin(2);
				this.ReduceFinalize(new TokenInfo("LVL9END",_aryReduceList[1].Value));
				return true;
			}
			else if (this.PeekToken().TokenName == "-")
			{
				this.ExamineToken();
				this.AcceptToken();

				operatorTag = BinaryOperatorTag.SUBTRACT_TAG;
				if (!this.ParseLvl8())
					throw new ParseErrorException(ProgramEditorResourceManager.GlobalResources.LoadString("SyntaxError"), PeekToken().Position, PeekToken().Length);

				this.ReduceBegin(2);
				this.ReduceFinalize(new TokenInfo("LVL9END",_aryReduceList[1].Value));
				return true;
			}
			else if (this.PeekToken().TokenName == ".+")
			{
				this.ExamineToken();
				this.AcceptToken();

				operatorTag = BinaryOperatorTag.DOT_ADD_TAG;

				// The element-wise forms use the same right-side rule.
				if (!this.ParseLvl8())
					throw new ParseErrorException(ProgramEditorResourceManager.GlobalResources.LoadString("SyntaxError"), PeekToken().Position, PeekToken().Length);

				this.ReduceBegin(2);
				this.ReduceFinalize(new TokenInfo("LVL9END",_aryReduceList[1].Value));
				return true;
			}
			else if (this.PeekToken().TokenName == ".-")
			{
				this.ExamineToken();
				this.AcceptToken();

				operatorTag = BinaryOperatorTag.DOT_SUBTRACT_TAG;
				if (!this.ParseLvl8())
					throw new ParseErrorException(ProgramEditorResourceManager.GlobalResources.LoadString("SyntaxError"), PeekToken().Position, PeekToken().Length);

				this.ReduceBegin(2);
				this.ReduceFinalize(new TokenInfo("LVL9END",_aryReduceList[1].Value));
				return true;
			}
			return false;
		}

        /// <summary>
        /// Parse level 10 (relational operators)
        /// </summary>
        /// <returns>returns true if this was a good thing to try</returns>
		protected bool ParseLvl10()
        {
            // The left side of a comparison.
            if (!this.ParseLvl9())
                return false;

            // At most one relational operator is taken. In a<b<c the second '<' is left to the
            // caller.
            if (this.PeekToken().TokenName == "<")
            {
                this.ExamineToken();
                this.AcceptToken();

                if (!this.ParseLvl9())
                    throw new ParseErrorException(ProgramEditorResourceManager.GlobalResources.LoadString("SyntaxError"), PeekToken().Position, PeekToken().Length);

                // [LVL9, operator, LVL9]: the operands are at 0 and 2.
                this.ReduceBegin(3);

                this.ReduceFinalize(new TokenInfo("LVL10", new ElementRBinaryOperator(BinaryOperatorTag.LT_TAG, (ElementBase)_aryReduceList[0].Value, (ElementBase)_aryReduceList[2].Value)));
                return true;
            }
            else if (PeekToken().TokenName == "<=")
            {
                this.ExamineToken();
                this.AcceptToken();

                if (!ParseLvl9())
                    throw new ParseErrorException(ProgramEditorResourceManager.GlobalResources.LoadString("SyntaxError"), PeekToken().Position, PeekToken().Length);

                this.ReduceBegin(3);

                this.ReduceFinalize(new TokenInfo("LVL10", new ElementRBinaryOperator(BinaryOperatorTag.LTE_TAG, (ElementBase)_aryReduceList[0].Value, (ElementBase)_aryReduceList[2].Value)));
                return true;
            }
            else if (PeekToken().TokenName == "=")
            {
                this.ExamineToken();
                this.AcceptToken();

                if (!this.ParseLvl9())
                    throw new ParseErrorException(ProgramEditorResourceManager.GlobalResources.LoadString("SyntaxError"), PeekToken().Position, PeekToken().Length);

                this.ReduceBegin(3);

                this.ReduceFinalize(new TokenInfo("LVL10", new ElementRBinaryOperator(BinaryOperatorTag.EQUALS_TAG, (ElementBase)_aryReduceList[0].Value, (ElementBase)_aryReduceList[2].Value)));
                return true;
            }
            else if (this.PeekToken().TokenName == ">=")
            {
                this.ExamineToken();
                this.AcceptToken();

                if (!this.ParseLvl9())
                    throw new ParseErrorException(ProgramEditorResourceManager.GlobalResources.LoadString("SyntaxError"), PeekToken().Position, PeekToken().Length);

                this.ReduceBegin(3);

                this.ReduceFinalize(new TokenInfo("LVL10", new ElementRBinaryOperator(BinaryOperatorTag.GTE_TAG, (ElementBase)_aryReduceList[0].Value, (ElementBase)_aryReduceList[2].Value)));
                return true;
            }
            else if (this.PeekToken().TokenName == ">")
            {
                this.ExamineToken();
                this.AcceptToken();

                if (!this.ParseLvl9())
                    throw new ParseErrorException(ProgramEditorResourceManager.GlobalResources.LoadString("SyntaxError"), PeekToken().Position, PeekToken().Length);

                this.ReduceBegin(3);

                this.ReduceFinalize(new TokenInfo("LVL10", new ElementRBinaryOperator(BinaryOperatorTag.GT_TAG, (ElementBase)_aryReduceList[0].Value, (ElementBase)_aryReduceList[2].Value)));
                return true;
            }
            else if (this.PeekToken().TokenName == "!=")
            {
                this.ExamineToken();
                this.AcceptToken();

                if (!this.ParseLvl9())
                    throw new ParseErrorException(ProgramEditorResourceManager.GlobalResources.LoadString("SyntaxError"), PeekToken().Position, PeekToken().Length);

                this.ReduceBegin(3);
                this.ReduceFinalize(new TokenInfo("LVL10", new ElementRBinaryOperator(BinaryOperatorTag.NOT_EQUAL_TAG, (ElementBase)_aryReduceList[0].Value, (ElementBase)_aryReduceList[2].Value)));

                return true;
            }

            // Without a relational operator, the level 9 value is relabelled.
            this.ReduceBegin(1);
            this.ReduceFinalize(new TokenInfo("LVL10", _aryReduceList[0].Value));
            return true;
        }
        /// <summary>
        /// Parse level 11 (boolean not operator)
        /// </summary>
        /// <returns>returns true if this was a good thing to try</returns>
		protected bool ParseLvl11()
        {
            // 'not' applies to a level 10 item, so not a=b negates the whole comparison.
            if (this.PeekToken().TokenName == "not")
            {
                this.ExamineToken();
                this.AcceptToken();

                if (!this.ParseLvl10())
                    throw new ParseErrorException(ProgramEditorResourceManager.GlobalResources.LoadString("SyntaxError"), PeekToken().Position, PeekToken().Length);

                // ['not', LVL10]: the operand is at index 1.
                this.ReduceBegin(2);
                this.ReduceFinalize(new TokenInfo("LVL11", new ElementUnaryOperator(UnaryOperatorTag.NOT_TAG, (ElementBase)_aryReduceList[1].Value)));

                return true;
            }


            if (!this.ParseLvl10())
                return false;

            this.ReduceBegin(1);
            this.ReduceFinalize(new TokenInfo("LVL11", _aryReduceList[0].Value));
            return true;
        }
        /// <summary>
        /// Parse level 12 (boolean and operator)
        /// </summary>
        /// <returns>returns true if this was a good thing to try</returns>
		protected bool ParseLvl12()
        {
            // The first operand.
            if (!this.ParseLvl11())
                return false;

            this.ReduceBegin(1);
            this.ReduceFinalize(new TokenInfo("LVL12", _aryReduceList[0].Value));

            // 'and' binds more tightly than 'or' and 'xor', because level 13 is built on this
            // level. a and b and c groups left to right.
            while (this.PeekToken().TokenName == "and")
            {
                this.ExamineToken();
                this.AcceptToken();

                if (!this.ParseLvl11())
                    throw new ParseErrorException(ProgramEditorResourceManager.GlobalResources.LoadString("SyntaxError"), PeekToken().Position, PeekToken().Length);

                // [LVL12, 'and', LVL11]: the operands are at 0 and 2.
                this.ReduceBegin(3);
                this.ReduceFinalize(new TokenInfo("LVL12", new ElementRBinaryOperator(BinaryOperatorTag.AND_TAG, (ElementBase)_aryReduceList[0].Value, (ElementBase)_aryReduceList[2].Value)));
            }

            return true;
        }
        /// <summary>
        /// Parse level 13 (boolean or operator and boolean xor operator)
        /// </summary>
        /// <returns>returns true if this was a good thing to try</returns>
		protected bool ParseLvl13()
        {
            if (!this.ParseLvl12())
                return false;

            this.ReduceBegin(1);
            this.ReduceFinalize(new TokenInfo("LVL13", _aryReduceList[0].Value));

            // 'or' and 'xor' share one level and group left to right.
            while (this.PeekToken().TokenName == "or" || this.PeekToken().TokenName == "xor")
            {
                BinaryOperatorTag tag;

				// The operator is read before the token is consumed.
				if (this.PeekToken().TokenName == "or") {
					tag = BinaryOperatorTag.OR_TAG;
				}
				else {
					tag = BinaryOperatorTag.XOR_TAG;
				}

                this.ExamineToken();
                this.AcceptToken();

                if (!this.ParseLvl12())
                    throw new ParseErrorException(ProgramEditorResourceManager.GlobalResources.LoadString("SyntaxError"), PeekToken().Position, PeekToken().Length);

                // [LVL13, operator, LVL12]: the operands are at 0 and 2.
                this.ReduceBegin(3);
                this.ReduceFinalize(new TokenInfo("LVL13", new ElementRBinaryOperator(tag, (ElementBase)_aryReduceList[0].Value, (ElementBase)_aryReduceList[2].Value)));
            }
            return true;
        }
        /// <summary>
        /// Parse level 14 (constraint operator such-that)
        /// </summary>
        /// <returns>returns true if this was a good thing to try</returns>
        protected bool ParseLvl14()
        {
            // A constraint attaches to a whole level 13 expression.
            if (!this.ParseLvl13())
                return false;

            if (this.ParseConstraints())
            {
                // [LVL13, CONSTRAINTS]: x+1|x>0 gives SUCH_THAT(x+1, x>0).
                this.ReduceBegin(2);
                this.ReduceFinalize(new TokenInfo("LVL14", new ElementRBinaryOperator(BinaryOperatorTag.SUCH_THAT_TAG, (ElementBase)_aryReduceList[0].Value, (ElementBase)_aryReduceList[1].Value)));
            }
            else
            {
                this.ReduceBegin(1);
                this.ReduceFinalize(new TokenInfo("LVL14", _aryReduceList[0].Value));
            }
            return true;
        }
        /// <summary>
        /// Parse constraints as found after a opt such-that token
        /// </summary>
        /// <returns>returns true if this was a good thing to try</returns>
        protected bool ParseConstraints()
        {
            // Only the '|' token starts constraints.
            if (this.PeekToken().TokenName != "|")
                return false;

            this.ExamineToken();
            this.AcceptToken();

            // The first constraint is required after '|'.
            if (!this.ParseConstraint())
                throw new ParseErrorException("Syntax error in constraint", PeekToken().Position, PeekToken().Length);

            // ['|', CONSTRAINT]: only the constraint at index 1 is kept.
            this.ReduceBegin(2);
            this.ReduceFinalize(new TokenInfo("CONSTRAINTS", _aryReduceList[1].Value));

            // Each constraint is a level 10 item, so an 'and' after one is taken here to join
            // constraints rather than by level 12.
            while (this.PeekToken().TokenName == "and")
            {
                this.ExamineToken();
                this.AcceptToken();

                if (!this.ParseConstraint())
                    throw new ParseErrorException(ProgramEditorResourceManager.GlobalResources.LoadString("Constraint syntax error"), PeekToken().Position, PeekToken().Length);

                // [CONSTRAINTS, 'and', CONSTRAINT]: the joined constraints form a left-nested AND.
                this.ReduceBegin(3);
                this.ReduceFinalize(new TokenInfo("CONSTRAINTS", new ElementBinaryOperator(BinaryOperatorTag.AND_TAG, (ElementBase)_aryReduceList[0].Value, (ElementBase)_aryReduceList[2].Value)));

            }

            return true;
        }
        /// <summary>
        /// Parse a constraint
        /// </summary>
        /// <returns>returns true if this was a good thing to try</returns>
		protected bool ParseConstraint()
        {
            // A constraint is one comparison, or any level 9 value.
            if (!ParseLvl10())
                return false;

            this.ReduceBegin(1);
            this.ReduceFinalize(new TokenInfo("CONSTRAINT", this._aryReduceList[0].Value));
            return true;
        }
        /// <summary>
        /// Parse an Expression
        /// </summary>
        /// <returns>returns true if this was a good thing to try</returns>
		protected bool ParseExpression()
        {
            // The entry point for a full expression, starting the descent at level 14.
            if (!ParseLvl14())
                return false;

            this.ReduceBegin(1);
            this.ReduceFinalize(new TokenInfo("EXPR", _aryReduceList[0].Value));
            return true;
        }
        /// <summary>
        /// Parse element list
        /// </summary>
        /// <returns>returns true if this was a good thing to try</returns>
		protected bool ParseEList()
        {
            // An element list needs at least one expression, so an empty list is handled by the
            // callers.
            if (!ParseExpression())
                return false;

            this.ReduceBegin(1);
            // A single ArrayList collects every element, and the same list object is pushed again
            // as ELIST after each addition.
            ArrayList eList = new ArrayList();

            eList.Add(this._aryReduceList[0].Value);
            this.ReduceFinalize(new TokenInfo("ELIST", eList));

            // {1,,3} gives [1, placeholder, 3], with ParseEndEList supplying the placeholder for
            // the empty slot.
            while (ParseEndEList())
            {
                // [ELIST, ENDELIST]: the new element is at index 1.
                this.ReduceBegin(2);
                eList.Add(this._aryReduceList[1].Value);
                this.ReduceFinalize(new TokenInfo("ELIST", eList));
            }

            return true;
        }
        /// <summary>
        /// Parse the end of an element list
        /// </summary>
        /// <returns>returns true if this was a good thing to try</returns>
		protected bool ParseEndEList()
        {
            // Only a comma continues the list.
            if (PeekToken().TokenName != ",")
                return false;

            this.ExamineToken();
            this.AcceptToken();

            if (!ParseExpression())
            {
                // An empty slot is allowed only when another comma follows. A trailing comma
                // before ')' or '}' still throws ExpectedExpression.
                if (PeekToken().TokenName == ",")
                {
                    // The lone comma is reduced into a generic operation with tag 46, which the
                    // detoken table maps to DetokenEmpty.
                    ReduceBegin(1);
                    ReduceFinalize(new TokenInfo("ENDELIST", new ElementGenericOperation((ushort)46)));
                    return true;
                }

                throw new ParseErrorException(ProgramEditorResourceManager.GlobalResources.LoadString("ExpectedExpression"), PeekToken().Position, PeekToken().Length);
            }

            // [',', EXPR]: the element is at index 1.
            this.ReduceBegin(2);
            this.ReduceFinalize(new TokenInfo("ENDELIST", _aryReduceList[1].Value));
            return true;
        }
        /// <summary>
        /// Parse a convertible element list
        /// </summary>
        /// <returns>returns true if this was a good thing to try</returns>
		protected bool ParseECList()
        {
            // Same shape as ParseEList, but each element may carry a unit conversion. ParseCommand
            // uses it for command arguments.
            if (!ParseConvertedExpression())
                return false;

            this.ReduceBegin(1);
            // One ArrayList collects every element, as in ParseEList.
            ArrayList eList = new ArrayList();

            eList.Add(this._aryReduceList[0].Value);
            this.ReduceFinalize(new TokenInfo("ECLIST", eList));

            while (ParseEndECList())
            {
                // [ECLIST, ENDECLIST]: the new element is at index 1.
                this.ReduceBegin(2);
                eList.Add(this._aryReduceList[1].Value);
                this.ReduceFinalize(new TokenInfo("ECLIST", eList));
            }

            return true;
        }
        /// <summary>
        /// Parse the end of a convertible element list
        /// </summary>
        /// <returns>returns true if this was a good thing to try</returns>
		protected bool ParseEndECList()
        {
            if (PeekToken().TokenName != ",")
                return false;

            this.ExamineToken();
            this.AcceptToken();

            if (!ParseConvertedExpression())
            {
                // Same empty-slot rule as ParseEndEList, with the same placeholder tag 46.
                if (PeekToken().TokenName == ",")
                {
                    ReduceBegin(1);
                    ReduceFinalize(new TokenInfo("ENDECLIST", new ElementGenericOperation((ushort)46)));
                    return true;
                }

                throw new ParseErrorException(ProgramEditorResourceManager.GlobalResources.LoadString("ExpectedExpression"), PeekToken().Position, PeekToken().Length);
            }

            // [',', converted expression]: the element is at index 1.
            this.ReduceBegin(2);
            this.ReduceFinalize(new TokenInfo("ENDECLIST", _aryReduceList[1].Value));
            return true;
        }
        /// <summary>
        /// Parse a convertible expression
        /// </summary>
        /// <returns>returns true if this was a good thing to try</returns>
		protected bool ParseConvertedExpression()
        {
            // The conversion markers follow a complete expression.
            if (!ParseExpression())
                return false;

            // A conversion token is a one-argument function applied to the expression before it.
            if (this.PeekToken().TokenName == "conversion")
            {
                ExamineToken();
                AcceptToken();

                // [EXPR, conversion]: the function entry is at 1 and its argument at 0.
                ReduceBegin(2);

                ElementFunctionDefined elemFunction = new ElementFunctionDefined((FunctionEntry)_aryReduceList[1].Value);
                elemFunction.AddParameter((ElementBase)_aryReduceList[0].Value);

                this.ReduceFinalize(new TokenInfo("CONVERSION",elemFunction));
                return true;
            }
            else if (PeekToken().TokenName == "convert")
            {
                ExamineToken();
                AcceptToken();

                // Position after the convert marker, used to mark a name that is not a unit.
                int nInitPos = _lexer.GetInputPosition();

                if (!ParseVariableName())
                    throw new ParseErrorException(ProgramEditorResourceManager.GlobalResources.LoadString("ExpectedUnit"), PeekToken().Position, PeekToken().Length);

                // [EXPR, convert, VARIABLE]: the source is at 0 and the unit at 2.
                ReduceBegin(3);
                string strName = ((ElementVariable)_aryReduceList[2].Value).ToString();

                // The target counts as a unit only when its name starts with an underscore.
                if (strName[0] != '_')
                    throw new ParseErrorException(ProgramEditorResourceManager.GlobalResources.LoadString("NotAUnit"), nInitPos, strName.Length);

                this.ReduceFinalize(new TokenInfo("CONVERSION", new ElementBinaryOperator(BinaryOperatorTag.CONVERT_TAG, (ElementBase)_aryReduceList[0].Value, (ElementBase)_aryReduceList[2].Value)));



                return true;
            }

            // Without a conversion, the EXPR token stays on top unchanged.
            return true;
        }
        /// <summary>
        /// Parse a program or function element
        /// </summary>
        /// <returns>returns true if this was a good thing to try</returns>
		protected bool ParseElement()
        {
            // Block structures are tried first, since each starts with its own keyword token.
            // Anything else is parsed as a single statement.
            if (ParseIfStatement() ||
                ParseForLoop() ||   
                ParseWhileLoop() ||
                ParseLoopLoop() ||
                ParseTry() ||
                ParseDefine() ||
                ParseLocal() || 
                ParseDialog() || 
                ParseCustom() || 
                ParseToolbar()
                )
            {
                ReduceBegin(1);
                ReduceFinalize(new TokenInfo("ELEMENT", _aryReduceList[0].Value));
                return true;
            }

            // ParseStatement also turns a lone separator into an empty line, so blank lines are
            // elements.
            if (ParseStatement())
            {
                ReduceBegin(1);
                ReduceFinalize(new TokenInfo("ELEMENT", _aryReduceList[0].Value));
                return true;
            }

            return false;
        }
        /// <summary>
        /// Parse an element block
        /// </summary>
        /// <returns>returns true if this was a good thing to try</returns>
		protected bool ParseEBlock()
        {
            // Returns false only when not even one element parses, for example at an EndIf or Else
            // keyword.
            if (!ParseElement())
                return false;

            //the element block must end with a separator
            if (!ParseSeparator())
                throw new ParseErrorException(ProgramEditorResourceManager.GlobalResources.LoadString("ExpectedCR"), PeekToken().Position, PeekToken().Length);

            // [ELEMENT, separator]: both go into the block in source order, so separators are kept
            // in the tree.
            this.ReduceBegin(2);

            ElementBlock elemNew = new ElementBlock();

            elemNew.AddStatement((ElementBase)_aryReduceList[0].Value);

            elemNew.AddStatement((ElementSeparator)_aryReduceList[1].Value);

            this.ReduceFinalize(new TokenInfo("EBLOCK", elemNew));

            // Elements continue until one fails to parse, and each must be followed by a
            // separator. The one ElementBlock is extended in place and pushed again.
            while (ParseElement())
            {
                if (!ParseSeparator())
                    throw new ParseErrorException(ProgramEditorResourceManager.GlobalResources.LoadString("ExpectedCR"), PeekToken().Position, PeekToken().Length);

                // [EBLOCK, ELEMENT, separator]: the new pair is at 1 and 2.
                ReduceBegin(3);

                elemNew.AddStatement((ElementBase)_aryReduceList[1].Value);
                elemNew.AddStatement((ElementSeparator)_aryReduceList[2].Value);

                this.ReduceFinalize(new TokenInfo("EBLOCK", elemNew));
            }

            return true;
        }
        #region Statement parsing

        #region Statement parsing - If then

        /// <summary>
        /// Parse an if statement
        /// </summary>
        /// <returns>returns true if this was a good thing to try</returns>
        public bool ParseIfStatement()
        {
            // Starts only at the If keyword.
            if (this.PeekToken().TokenName != "if")
                return false;

            // The spaces before If are stored in the element, like the indentation of every block
            // keyword.
            int nSpaceCount = this._lexer.GetPreSpaceCount(PeekToken().Position);

            this.ExamineToken();
            this.AcceptToken();

            // The condition is a full expression.
            if (!ParseExpression())
                throw new ParseErrorException(ProgramEditorResourceManager.GlobalResources.LoadString("ExpectedCondition"), PeekToken().Position, PeekToken().Length);

            bool bThenExists = false;
            if (PeekToken().TokenName == "then")
                bThenExists = true;
            else if (PeekToken().TokenName == "CR")
            {
                // Then may also start the next line. The CR is examined so the token after it can
                // be peeked.
                ExamineToken();
                if (PeekToken().TokenName == "then")
                {
                    bThenExists = true;
                    // When Then follows, the CR is popped from the examined stack and thrown away,
                    // and Then is taken below.
                    _stkLookingAtTokens.Pop();
                }
                else
                    ThrowTokensBack(1);
            }

            if (!bThenExists)
            {
                // Without Then this is the single-line form. [if, EXPR] becomes the element, and
                // whatever follows the next separator is parsed as the next element of the
                // enclosing block.
                ReduceBegin(2);
                ReduceFinalize(new TokenInfo("IFSTATEMENT", new ElementIfStatement(nSpaceCount, (ElementBase)_aryReduceList[1].Value)));
                return true;
            }
            

            // Accepts Then.
            this.ExamineToken();
            this.AcceptToken();

            // Then must be followed by a separator.
            if (!ParseSeparator())
                throw new ParseErrorException(ProgramEditorResourceManager.GlobalResources.LoadString("ExpectedCR"), PeekToken().Position, PeekToken().Length);

            if (!ParseThenBlock())
                throw new ParseErrorException(ProgramEditorResourceManager.GlobalResources.LoadString("ExpectedThenBlock"), PeekToken().Position, PeekToken().Length);

            // [if, EXPR, then, separator, THENBLOCK]: the condition is at 1, the separator at 3
            // and the body at 4.
            ReduceBegin(5);
            this.ReduceFinalize(new TokenInfo("IFSTATEMENT", new ElementIfStatement(nSpaceCount, (ElementBase)_aryReduceList[1].Value, (ElementSeparator)_aryReduceList[3].Value, (ElementThenBlock)_aryReduceList[4].Value)));

            return true;
        }
        /// <summary>
        /// Parse the Then block
        /// </summary>
        /// <returns>returns true if this was a good thing to try</returns>
        protected bool ParseThenBlock()
        {
            //note the inverse order from the card, we parse for the first
            //token to decide which way we want to go in ParseEBlock

            if (!ParseEBlock()) 
            {
                // An empty Then section is accepted only when Else follows directly. If with Then
                // followed at once by ElseIf or EndIf returns false here, and the caller reports
                // ExpectedThenBlock.
                if (ParseElseBlock())
                {
                    this.ReduceBegin(1);
                    this.ReduceFinalize(new TokenInfo("THENBLOCK", new ElementThenBlock(new ElementBlock(), (ElementElseBlock)_aryReduceList[0].Value)));

                    return true;
                }

                return false;

            }
            else
            {
                // After a body, the section must end with Else, ElseIf or EndIf.
                if (ParseElseBlock())
                {
                    this.ReduceBegin(2);
                    // [EBLOCK, ELSEBLOCK]: the else block already holds its EndIf.
                    this.ReduceFinalize(new TokenInfo("THENBLOCK", new ElementThenBlock((ElementBlock)_aryReduceList[0].Value, (ElementElseBlock)_aryReduceList[1].Value)));
                    return true;
                }
                else if (ParseElseIfBlock())
                {
                    this.ReduceBegin(2);
                    // [EBLOCK, ELSEIFBLOCK]: the chain holds everything up to EndIf.
                    this.ReduceFinalize(new TokenInfo("THENBLOCK", new ElementThenBlock((ElementBlock)_aryReduceList[0].Value, (ElementElseIfBlock)_aryReduceList[1].Value)));
                    return true;
                }
                else if (ParseEndIf())
                {
                    this.ReduceBegin(2);
                    this.ReduceFinalize(new TokenInfo("THENBLOCK", new ElementThenBlock((ElementBlock)_aryReduceList[0].Value, (ElementEndIf)_aryReduceList[1].Value)));

                    return true;
                }

                // A body followed by anything else throws.
                throw new ParseErrorException(ProgramEditorResourceManager.GlobalResources.LoadString("ExpectedEndIfMore"), PeekToken().Position, PeekToken().Length);
            }
        }
        /// <summary>
        /// Parse EndIf
        /// </summary>
        /// <returns>returns true if this was a good thing to try</returns>
        protected bool ParseEndIf()
        {
            // Starts only at the EndIf keyword.
            if (this.PeekToken().TokenName != "endif")
                return false;

            int nSpaceCount = this._lexer.GetPreSpaceCount(PeekToken().Position);

            this.ExamineToken();
            this.AcceptToken();

            this.ReduceBegin(1);
            // Only the indentation is kept; the keyword is implied by the element type.
            this.ReduceFinalize(new TokenInfo("ENDIF", new ElementEndIf(nSpaceCount)));
            return true;
        }
        /// <summary>
        /// Parse Else
        /// </summary>
        /// <returns>returns true if this was a good thing to try</returns>
        protected bool ParseElse()
        {
            if (PeekToken().TokenName != "else")
                return false;

            // The indentation of Else is kept separately from the If's.
            int nSpaceCount = this._lexer.GetPreSpaceCount(PeekToken().Position);

            this.ExamineToken();
            this.AcceptToken();

            // Else must be followed by a separator.
            if (!ParseSeparator())
                throw new ParseErrorException(ProgramEditorResourceManager.GlobalResources.LoadString("ExpectedCR"), PeekToken().Position, PeekToken().Length);

            // [else, separator]: the separator is at index 1.
            this.ReduceBegin(2);
            this.ReduceFinalize(new TokenInfo("ELSE", new ElementElse(nSpaceCount, (ElementSeparator)_aryReduceList[1].Value)));

            return true;
        }
        /// <summary>
        /// Parse the else block
        /// </summary>
        /// <returns>returns true if this was a good thing to try</returns>
        protected bool ParseElseBlock()
        {
            // An Else section closes the whole If, so EndIf is required after it, with or without
            // a body.
            if (!ParseElse())
                return false;

            if (!ParseEBlock())
            {
                if (!ParseEndIf())
                    throw new ParseErrorException(ProgramEditorResourceManager.GlobalResources.LoadString("ExpectedEndIf"), PeekToken().Position, PeekToken().Length);

                // [ELSE, ENDIF] with an empty body.
                this.ReduceBegin(2);
                this.ReduceFinalize(new TokenInfo("ELSEBLOCK", new ElementElseBlock((ElementElse)_aryReduceList[0].Value, new ElementBlock(), (ElementEndIf)_aryReduceList[1].Value)));
                return true;
            }
            else
            {
                if (!ParseEndIf())
                    throw new ParseErrorException(ProgramEditorResourceManager.GlobalResources.LoadString("ExpectedEndIf"), PeekToken().Position, PeekToken().Length);

                // [ELSE, EBLOCK, ENDIF].
                this.ReduceBegin(3);
                this.ReduceFinalize(new TokenInfo("ELSEBLOCK", new ElementElseBlock((ElementElse)_aryReduceList[0].Value, (ElementBlock)_aryReduceList[1].Value, (ElementEndIf)_aryReduceList[2].Value)));
                return true;
            }
        }
        /// <summary>
        /// Parse an else if block
        /// </summary>
        /// <returns>returns true if this was a good thing to try</returns>
        protected bool ParseElseIfBlock()
        {
            // ElseIf sections nest. Each ElementElseIfBlock holds the next ElseIf block, an Else
            // block or the final EndIf, so a chain of n ElseIfs is n levels deep.
            if (!ParseElseIf())
                return false;

            if (!ParseEBlock())
            {
                if (!ParseEndIf())
                {
                    // Recursion handles the next ElseIf.
                    if (!ParseElseIfBlock())
                    {
                        if (!ParseElseBlock())
                            throw new ParseErrorException(ProgramEditorResourceManager.GlobalResources.LoadString("ExpectedEndIfMore"), PeekToken().Position, PeekToken().Length);

                        // [ELSEIF, ELSEBLOCK] with an empty body.
                        this.ReduceBegin(2);
                        ReduceFinalize(new TokenInfo("ELSEIFBLOCK", new ElementElseIfBlock((ElementElseIf)_aryReduceList[0].Value, new ElementBlock(), (ElementElseBlock)_aryReduceList[1].Value)));
                        return true;
                    }
                    else
                    {
                        // [ELSEIF, ELSEIFBLOCK] with an empty body.
                        this.ReduceBegin(2);
                        ReduceFinalize(new TokenInfo("ELSEIFBLOCK", new ElementElseIfBlock((ElementElseIf)_aryReduceList[0].Value, new ElementBlock(), (ElementElseIfBlock)_aryReduceList[1].Value)));
                        return true;
                    }
                }
                else
                {
                    // [ELSEIF, ENDIF] with an empty body.
                    this.ReduceBegin(2);
                    ReduceFinalize(new TokenInfo("ELSEIFBLOCK", new ElementElseIfBlock((ElementElseIf)_aryReduceList[0].Value, new ElementBlock(), (ElementEndIf)_aryReduceList[1].Value)));
                    return true;

                }
            }
            else
            {
                if (!ParseEndIf())
                {
                    if (!ParseElseIfBlock())
                    {
                        if (!ParseElseBlock())
                            throw new ParseErrorException(ProgramEditorResourceManager.GlobalResources.LoadString("ExpectedEndIfMore"), PeekToken().Position, PeekToken().Length);

                        // [ELSEIF, EBLOCK, ELSEBLOCK].
                        this.ReduceBegin(3);
                        ReduceFinalize(new TokenInfo("ELSEIFBLOCK", new ElementElseIfBlock((ElementElseIf)_aryReduceList[0].Value, (ElementBlock)_aryReduceList[1].Value, (ElementElseBlock)_aryReduceList[2].Value)));
                        return true;
                    }
                    else
                    {
                        // [ELSEIF, EBLOCK, ELSEIFBLOCK].
                        this.ReduceBegin(3);
                        ReduceFinalize(new TokenInfo("ELSEIFBLOCK", new ElementElseIfBlock((ElementElseIf)_aryReduceList[0].Value, (ElementBlock)_aryReduceList[1].Value, (ElementElseIfBlock)_aryReduceList[2].Value)));
                        return true;
                    }


                }
                else
                {
                    // [ELSEIF, EBLOCK, ENDIF].
                    this.ReduceBegin(3);
                    ReduceFinalize(new TokenInfo("ELSEIFBLOCK", new ElementElseIfBlock((ElementElseIf)_aryReduceList[0].Value, (ElementBlock)_aryReduceList[1].Value, (ElementEndIf)_aryReduceList[2].Value)));
                    return true;
                }
            }
        }
        /// <summary>
        /// Parse an ElseIf
        /// </summary>
        /// <returns>returns true if this was a good thing to try</returns>
        protected bool ParseElseIf()
        {
            // Starts only at the ElseIf keyword.
            if (this.PeekToken().TokenName != "elseif")
                return false;

            int nSpaceCount = this._lexer.GetPreSpaceCount(PeekToken().Position);

            this.ExamineToken();
            this.AcceptToken();

            if (!ParseExpression())
                throw new ParseErrorException(ProgramEditorResourceManager.GlobalResources.LoadString("ExpectedCondition"), PeekToken().Position, PeekToken().Length);

            // Unlike If, ElseIf needs Then on the same line.
            if (PeekToken().TokenName != "then")
                throw new ParseErrorException(ProgramEditorResourceManager.GlobalResources.LoadString("ExpectedThen"), PeekToken().Position, PeekToken().Length);

            this.ExamineToken();
            this.AcceptToken();

            if (!ParseSeparator())
                throw new ParseErrorException(ProgramEditorResourceManager.GlobalResources.LoadString("ExpectedCR"), PeekToken().Position, PeekToken().Length);

            // [elseif, EXPR, then, separator]: the condition is at 1 and the separator at 3.
            this.ReduceBegin(4);

            this.ReduceFinalize(new TokenInfo("ELSEIF", new ElementElseIf(nSpaceCount, (ElementBase)_aryReduceList[1].Value, (ElementSeparator)_aryReduceList[3].Value)));
            return true;
        }
        #endregion

        #region Statement parsing - loop structures
        /// <summary>
        /// Parse a for loop structure
        /// </summary>
        /// <returns>returns true if this was a good thing to try</returns>
        protected bool ParseForLoop()
        {
            // Starts only at the For keyword.
            if (PeekToken().TokenName != "for")
                return false;

            // Position of the keyword, used for the parameter-count error.
            int nPos = PeekToken().Position;
            int nLen = PeekToken().Length;
            int nSpaceCount = this._lexer.GetPreSpaceCount(nPos);

            // The helper is pushed before the body is parsed, so Cycle and Exit inside the body
            // refer to this loop. Its Loop property is filled only once the loop element exists.
            ElementTransferHelper helper = new ElementTransferHelper();
            this._loopStack.Push(helper);
            
            this.ExamineToken();
            this.AcceptToken();

            // Position of the first parameter, used for the FirstMustBeVariable error.
            int nPos2 = PeekToken().Position;
            int nLen2 = PeekToken().Length;

            // All parameters arrive as one element list. The count is checked after the body.
            if (!ParseEList())
                throw new ParseErrorException(ProgramEditorResourceManager.GlobalResources.LoadString("SyntaxError"), PeekToken().Position, PeekToken().Length);

            if (!ParseSeparator())
                throw new ParseErrorException(ProgramEditorResourceManager.GlobalResources.LoadString("ExpectedCR"), PeekToken().Position, PeekToken().Length);

			ElementBlock elemBlock;
			ElementEndFor elemEndFor;

			// An empty body is allowed when EndFor comes next.
			if (!ParseEBlock())
			{
				if (PeekToken().TokenName != "endfor")
					throw new ParseErrorException(ProgramEditorResourceManager.GlobalResources.LoadString("SyntaxError"), PeekToken().Position, PeekToken().Length);
				if (!ParseEndFor())
					throw new ParseErrorException(ProgramEditorResourceManager.GlobalResources.LoadString("ExpectedEndFor"), PeekToken().Position, PeekToken().Length);

				// [for, ELIST, separator, ENDFOR].
				this.ReduceBegin(4);

				elemBlock = new ElementBlock();
				elemEndFor = (ElementEndFor)this._aryReduceList[3].Value;
			}
			else
			{
				if (!ParseEndFor())
					throw new ParseErrorException(ProgramEditorResourceManager.GlobalResources.LoadString("ExpectedEndFor"), PeekToken().Position, PeekToken().Length);

				//pick up preceeding element block, endfor
				this.ReduceBegin(5);

				// [for, ELIST, separator, EBLOCK, ENDFOR]: the body is at 3 and EndFor at 4.
				elemBlock = (ElementBlock)this._aryReduceList[3].Value;
				elemEndFor = (ElementEndFor)this._aryReduceList[4].Value;
			}

            // The parameter list is at index 1 in both shapes.
            ArrayList eparms = (ArrayList)this._aryReduceList[1].Value;

            // For takes 3 or 4 parameters, as in For i,1,10 or For i,1,10,2. Two or five
            // parameters throw BadForParameterCount.
            if (eparms.Count < 3 || eparms.Count > 4)
                throw new ParseErrorException(ProgramEditorResourceManager.GlobalResources.LoadString("BadForParameterCount"), nPos, nLen);

            // The first parameter must be an ElementVariable. A bare name passes, because
            // reductions carry the element built by ParseVariable up unchanged.
            if (!(eparms[0] is ElementVariable))
                throw new ParseErrorException(ProgramEditorResourceManager.GlobalResources.LoadString("FirstMustBeVariable"), nPos2, nLen2);

			ElementLoop elemNew = new ElementForLoop(nSpaceCount, eparms, (ElementSeparator)_aryReduceList[2].Value, elemBlock, elemEndFor);
            // Cycle and Exit elements already created for this loop see it through the shared
            // helper.
            helper.Loop = elemNew;
            this.ReduceFinalize(new TokenInfo("FORLOOP", elemNew));

            // Popped only on success. A thrown error leaves the helper behind, and the next
            // session discards it.
            this._loopStack.Pop();
            return true;
        }
        /// <summary>
        /// Parse the EndFor
        /// </summary>
        /// <returns>returns true if this was a good thing to try</returns>
        protected bool ParseEndFor()
        {
            if (this.PeekToken().TokenName != "endfor")
                return false;

            int nPos = this.PeekToken().Position;
            int nLen = this.PeekToken().Length;
            // Indentation of EndFor, kept in its element.
            int nSpaceCount = this._lexer.GetPreSpaceCount(nPos);

            this.ExamineToken();
            this.AcceptToken();

            this.ReduceBegin(1);
			// Only the indentation is kept.
			this.ReduceFinalize(new TokenInfo("ENDFOR", new ElementEndFor(nSpaceCount)));
            return true;
        }
        /// <summary>
        /// Parse a while loop
        /// </summary>
        /// <returns>returns true if this was a good thing to try</returns>
        protected bool ParseWhileLoop()
        {
            // Starts only at the While keyword.
            if (this.PeekToken().TokenName != "while")
                return false;

            int nPos = PeekToken().Position;
            int nLen = PeekToken().Length;
            int nSpaceCount = this._lexer.GetPreSpaceCount(nPos);

            this.ExamineToken();
            this.AcceptToken();

            ElementLoop elemNew;
            // Pushed after While is accepted and before the condition, so Cycle or Exit in the
            // body bind to this loop.
            ElementTransferHelper helper = new ElementTransferHelper();
            this._loopStack.Push(helper);

            // The condition is a full expression.
            if (!ParseExpression())
                throw new ParseErrorException(ProgramEditorResourceManager.GlobalResources.LoadString("ExpectedCondition"), PeekToken().Position, PeekToken().Length);

            if (!ParseSeparator())
                throw new ParseErrorException(ProgramEditorResourceManager.GlobalResources.LoadString("ExpectedCR"), PeekToken().Position, PeekToken().Length);

            // An empty body is allowed when EndWhile comes next.
            if (!ParseEBlock())
            {
                if (ParseEndWhile())
                {
                    // [while, EXPR, separator, ENDWHILE].
                    ReduceBegin(4);
					elemNew = new ElementWhileLoop(nSpaceCount, (ElementBase)_aryReduceList[1].Value, (ElementSeparator)_aryReduceList[2].Value, new ElementBlock(), (ElementEndWhile)_aryReduceList[3].Value);
                    helper.Loop = elemNew;
                    this.ReduceFinalize(new TokenInfo("WHILELOOP", elemNew));

                    this._loopStack.Pop();
                    return true;
                }


                // Neither a body nor EndWhile followed.
                throw new ParseErrorException(ProgramEditorResourceManager.GlobalResources.LoadString("ExpectedEndWhile"), PeekToken().Position, PeekToken().Length);
            }
            else
            {

                if (!ParseEndWhile())
                    throw new ParseErrorException(ProgramEditorResourceManager.GlobalResources.LoadString("ExpectedEndWhile"), PeekToken().Position, PeekToken().Length);

                // [while, EXPR, separator, EBLOCK, ENDWHILE].
                ReduceBegin(5);

				elemNew = new ElementWhileLoop(nSpaceCount, (ElementBase)_aryReduceList[1].Value, (ElementSeparator)_aryReduceList[2].Value, (ElementBlock)_aryReduceList[3].Value, (ElementEndWhile)_aryReduceList[4].Value);
                helper.Loop = elemNew;
                this.ReduceFinalize(new TokenInfo("WHILELOOP", elemNew));

                // Popped only on success, as in ParseForLoop.
                this._loopStack.Pop();
                return true;
            }
        }
        /// <summary>
        /// Parse the EndWhile
        /// </summary>
        /// <returns>returns true if this was a good thing to try</returns>
        protected bool ParseEndWhile()
        {
            if (this.PeekToken().TokenName != "endwhile")
                return false;

            int nPos = this.PeekToken().Position;
            int nLen = this.PeekToken().Length;
            // Indentation of EndWhile, kept in its element.
            int nSpaceCount = this._lexer.GetPreSpaceCount(nPos);

            this.ExamineToken();
            this.AcceptToken();

            this.ReduceBegin(1);
            ReduceFinalize(new TokenInfo("ENDWHILE", new ElementEndWhile(nSpaceCount)));
            return true;
        }
        /// <summary>
        /// Parse a loop loop
        /// </summary>
        /// <returns>returns true if this was a good thing to try</returns>
        protected bool ParseLoopLoop()
        {
            // Starts only at the Loop keyword.
            if (this.PeekToken().TokenName != "loop")
                return false;

            int nPos = this.PeekToken().Position;
            int nLen = this.PeekToken().Length;
            int nSpaceCount = this._lexer.GetPreSpaceCount(nPos);

            this.ExamineToken();
            this.AcceptToken();

            // Pushed before the body so Cycle and Exit inside it bind to this loop.
            ElementTransferHelper helper = new ElementTransferHelper();
            this._loopStack.Push(helper);

            if (!ParseSeparator())
                throw new ParseErrorException(ProgramEditorResourceManager.GlobalResources.LoadString("ExpectedCR"), PeekToken().Position, PeekToken().Length);

            // A body is required, though a blank line satisfies it.
            if (!this.ParseEBlock())
                throw new ParseErrorException(ProgramEditorResourceManager.GlobalResources.LoadString("SyntaxError"), PeekToken().Position, PeekToken().Length);

            if (!ParseEndLoop())
                throw new ParseErrorException(ProgramEditorResourceManager.GlobalResources.LoadString("ExpectedEndLoop"), PeekToken().Position, PeekToken().Length);

            // [loop, separator, EBLOCK, ENDLOOP].
            this.ReduceBegin(4);

            ElementLoop elemNew = new ElementLoopLoop(nSpaceCount, (ElementSeparator)_aryReduceList[1].Value, (ElementBlock)_aryReduceList[2].Value, (ElementEndLoop)_aryReduceList[3].Value);
            helper.Loop = elemNew;
            this.ReduceFinalize(new TokenInfo("LOOPLOOP", elemNew));

            // Popped only on success.
            this._loopStack.Pop();
            return true;
        }
        /// <summary>
        /// Parse EndLoop
        /// </summary>
        /// <returns>returns true if this was a good thing to try</returns>
        protected bool ParseEndLoop()
        {
            if (this.PeekToken().TokenName != "endloop")
                return false;

            int nPos = this.PeekToken().Position;
            int nLen = this.PeekToken().Length;
            // Indentation of EndLoop, kept in its element.
            int nSpaceCount = this._lexer.GetPreSpaceCount(nPos);

            this.ExamineToken();
            this.AcceptToken();

            this.ReduceBegin(1);
			this.ReduceFinalize(new TokenInfo("ENDLOOP", new ElementEndLoop(nSpaceCount)));
            return true;
        }
        #endregion

        #region Statement parsing - try else catch
        /// <summary>
        /// Parse a try
        /// </summary>
        /// <returns>returns true if this was a good thing to try</returns>
        protected bool ParseTry()
        {
            // Starts only at the Try keyword.
            if (this.PeekToken().TokenName != "try")
                return false;

            int nPos = this.PeekToken().Position;
            int nLen = this.PeekToken().Length;
            int nSpaceCount = this._lexer.GetPreSpaceCount(nPos);

            this.ExamineToken();
            this.AcceptToken();

            // Try must be followed by a separator.
            if (!ParseSeparator())
                throw new ParseErrorException(ProgramEditorResourceManager.GlobalResources.LoadString("ExpectedCR"), PeekToken().Position, PeekToken().Length);

            // The body, the optional Else section and EndTry are all parsed by ParseTryEndBlock.
            if (!this.ParseTryEndBlock())
                throw new ParseErrorException(ProgramEditorResourceManager.GlobalResources.LoadString("SyntaxError"), PeekToken().Position, PeekToken().Length);

            // [try, separator, TRYENDBLOCK].
            this.ReduceBegin(3);

            this.ReduceFinalize(new TokenInfo("TRY", new ElementTry(nSpaceCount, (ElementSeparator)_aryReduceList[1].Value, (ElementTryEndBlock)_aryReduceList[2].Value)));


            return true;
        }
        /// <summary>
        /// Parse tryendblock
        /// </summary>
        /// <returns>returns true if this was a good thing to try</returns>
        protected bool ParseTryEndBlock()
        {
            // An empty Try body may only be closed by EndTry. Else directly after Try fails here,
            // and ParseTry reports a syntax error.
            if (!this.ParseEBlock())
            {
                if (!this.ParseEndTry())
                    return false;

                this.ReduceBegin(1);
                // [ENDTRY] with an empty body.
                this.ReduceFinalize(new TokenInfo("TRYENDBLOCK", new ElementTryEndBlock(new ElementBlock(), (ElementEndTry)_aryReduceList[0].Value)));
                return true;
            }
            else
            {
                // After a body, EndTry is tried before Else.
                if (this.ParseEndTry())
                {
                    this.ReduceBegin(2);
                    this.ReduceFinalize(new TokenInfo("TRYENDBLOCK", new ElementTryEndBlock((ElementBlock)_aryReduceList[0].Value, (ElementEndTry)_aryReduceList[1].Value)));
                    return true;
                }

                if (this.ParseTryElse())
                {
                    this.ReduceBegin(2);
                    // [EBLOCK, TRYELSE]: the else part holds its own EndTry.
                    this.ReduceFinalize(new TokenInfo("TRYENDBLOCK", new ElementTryEndBlock((ElementBlock)_aryReduceList[0].Value, (ElementTryElse)_aryReduceList[1].Value)));
                    return true;
                }
                

                // A body followed by anything else throws.
                throw new ParseErrorException(ProgramEditorResourceManager.GlobalResources.LoadString("SyntaxError"), PeekToken().Position, PeekToken().Length);
            }
        }
        /// <summary>
        /// Parse EndTry
        /// </summary>
        /// <returns>returns true if this was a good thing to try</returns>
        protected bool ParseEndTry()
        {
            if (this.PeekToken().TokenName != "endtry")
                return false;

            int nPos = this.PeekToken().Position;
            int nLen = this.PeekToken().Length;
            // Indentation of EndTry, kept in its element.
            int nSpaceCount = this._lexer.GetPreSpaceCount(nPos);

            this.ExamineToken();
            this.AcceptToken();

            this.ReduceBegin(1);
			this.ReduceFinalize(new TokenInfo("ENDTRY", new ElementEndTry(nSpaceCount)));
            return true;
        }
        /// <summary>
        /// Parse Try Else
        /// </summary>
        /// <returns>returns true if this was a good thing to try</returns>
        protected bool ParseTryElse()
        {
            // An else keyword here belongs to a Try, because ParseTryEndBlock calls this only
            // after a Try body.
            if (this.PeekToken().TokenName != "else")
                return false;

            int nPos = this.PeekToken().Position;
            int nLen = this.PeekToken().Length;
            int nSpaceCount = this._lexer.GetPreSpaceCount(nPos);

            this.ExamineToken();
            this.AcceptToken();

            if (!ParseSeparator())
                throw new ParseErrorException(ProgramEditorResourceManager.GlobalResources.LoadString("ExpectedCR"), PeekToken().Position, PeekToken().Length);

            // The Else section may be empty.
            if (!ParseEBlock())
            {
                if (!ParseEndTry())
                    throw new ParseErrorException(ProgramEditorResourceManager.GlobalResources.LoadString("ExpectedEndTry"), PeekToken().Position, PeekToken().Length);

                // [else, separator, ENDTRY].
                this.ReduceBegin(3);
                this.ReduceFinalize(new TokenInfo("TRYELSE", new ElementTryElse(nSpaceCount, (ElementSeparator)_aryReduceList[1].Value, new ElementBlock(), (ElementEndTry)_aryReduceList[2].Value)));

                return true;
            }

            if (!ParseEndTry())
                throw new ParseErrorException(ProgramEditorResourceManager.GlobalResources.LoadString("ExpectedEndTry"), PeekToken().Position, PeekToken().Length);

            // [else, separator, EBLOCK, ENDTRY].
            this.ReduceBegin(4);
            this.ReduceFinalize(new TokenInfo("TRYELSE", new ElementTryElse(nSpaceCount, (ElementSeparator)_aryReduceList[1].Value, (ElementBlock)_aryReduceList[2].Value, (ElementEndTry)_aryReduceList[3].Value)));

            return true;
        }

        #endregion

        #region Statement parsing - misc statements

        /// <summary>
        /// Parse a define statement
        /// </summary>
        /// <returns>returns true if this was a good thing to try</returns>
        protected bool ParseDefine()
        {
            // Starts only at the Define keyword.
            if (this.PeekToken().TokenName != "define")
                return false;

            int nPos = this.PeekToken().Position;
            int nLen = this.PeekToken().Length;
            int nSpaceCount = this._lexer.GetPreSpaceCount(nPos);

            // The context in force before Define. The function checks below compare it with the
            // one pushed for the parameters.
            ContextBlock contextOld = this.PeekContext();


            this.ExamineToken();
            this.AcceptToken();

            // Position of the target name, used when a non-variable target tries to hold a
            // function.
            int nPos2 = PeekToken().Position;
            int nLen2 = PeekToken().Length;

            // The target is a bare name.
            if (!ParseVariableName())
                throw new ParseErrorException(ProgramEditorResourceManager.GlobalResources.LoadString("ExpectedVariableName"), PeekToken().Position, PeekToken().Length);

            // The VARIABLE token just pushed.
            ElementBase elemFirstBase = (ElementBase)((TokenInfo)_stkAcceptStack.Peek()).Value;

            // Local names are wrapped, so the element stored as the target is an
            // ElementLocalVariable.
            if (this.PeekContext().IsVariableLocal(elemFirstBase.ToString()))
                elemFirstBase = new ElementLocalVariable((ElementVariable)elemFirstBase);

            // An index after the name turns the target into a subscript.
            if (ParseIndexer())
            {
                ReduceBegin(2);
                // [VARIABLE, INDEXER]: the name at 0 is subscripted by the list at 1.
                elemFirstBase = new ElementSubscript(elemFirstBase, (ArrayList)_aryReduceList[1].Value);
                ReduceFinalize(new TokenInfo("INDEXED", elemFirstBase));
            }

            // Without a parameter list this is a plain assignment.
            if (ParseParameterList() == false)
            {
                if (PeekToken().TokenName != "=")
                    throw new ParseErrorException(ProgramEditorResourceManager.GlobalResources.LoadString("Expected="), PeekToken().Position, PeekToken().Length);

                this.ExamineToken();
                this.AcceptToken();

                if (!ParseExpression())
                    throw new ParseErrorException(ProgramEditorResourceManager.GlobalResources.LoadString("SyntaxError"), PeekToken().Position, PeekToken().Length);

                // [define, target, '=', EXPR]: the target is at 1 and the value at 3.
                this.ReduceBegin(4);
                this.ReduceFinalize(new TokenInfo("DEFINE", new ElementDefine(nSpaceCount, (ElementBase)_aryReduceList[1].Value, (ElementBase)_aryReduceList[3].Value)));

                return true;
            }
            else
            {
                // The parameter list token is on top of the accept stack.
                ElementParameterList elemParms = (ElementParameterList)((TokenInfo)_stkAcceptStack.Peek()).Value;

                if (PeekToken().TokenName != "=")
                    throw new ParseErrorException(ProgramEditorResourceManager.GlobalResources.LoadString("Expected="), PeekToken().Position, PeekToken().Length);

                this.ExamineToken();
                this.AcceptToken();

                // A new context declares the parameters as locals for the body. It is popped again
                // after the body reduces.
                this.PushNewContext();
                ArrayList arrellement = elemParms.Parameters;
                foreach (ElementVariable param in arrellement)
                    this.PeekContext().AddLocalVariable(param.ToString());

                // Func starts a multi-line function body.
                if (PeekToken().TokenName == "func")
                {
                    this.PeekContext().ContextType = ContextBlock.ContextBlockType.CONTEXT_TYPE_FUNCTION;
                    if (!ParseFunctionDefinition(elemParms))
                        throw new ParseErrorException(ProgramEditorResourceManager.GlobalResources.LoadString("SyntaxError"), PeekToken().Position, PeekToken().Length);

                    // [define, VARIABLE, PARAMETERLIST, '=', FUNCTIONDEFINITION].
                    this.ReduceBegin(5);

                    // A subscripted target cannot hold a function.
                    if (!(this._aryReduceList[1].Value is ElementVariable))
                        throw new ParseErrorException("InvalidFunctionHolder", nPos2, nLen2);

                    // Defining a function while already inside a function context is refused.
                    if (contextOld.ContextType == ContextBlock.ContextBlockType.CONTEXT_TYPE_FUNCTION)
                        throw new ParseErrorException(ProgramEditorResourceManager.GlobalResources.LoadString("CantDefineGlobal"), nPos, nLen);
                
                    // The function block at index 4 becomes the definition, and elemFirstBase
                    // carries any local wrapping.
                    this.ReduceFinalize(new TokenInfo("DEFINE", new ElementDefine(nSpaceCount, elemFirstBase, (ElementBase)_aryReduceList[4].Value)));

                    this.PopContext();


                    return true;
                }
                else if (PeekToken().TokenName == "program")
                {
                    // Prgm starts a program body, parsed in a program context.
                    this.PeekContext().ContextType = ContextBlock.ContextBlockType.CONTEXT_TYPE_PROGRAM;
                    if (!ParseProgramDefinition(elemParms))
                        throw new ParseErrorException(ProgramEditorResourceManager.GlobalResources.LoadString("Unsupported"), PeekToken().Position, PeekToken().Length);

                    // [define, VARIABLE, PARAMETERLIST, '=', PROGRAMDEFINITION].
                    this.ReduceBegin(5);

                    // A program cannot be defined from inside a function context.
                    if (contextOld.ContextType == ContextBlock.ContextBlockType.CONTEXT_TYPE_FUNCTION)
                        throw new ParseErrorException(ProgramEditorResourceManager.GlobalResources.LoadString("CantDefinePrograms"), nPos, nLen);

                    if (!(this._aryReduceList[1].Value is ElementVariable))
                        throw new ParseErrorException("InvalidFunctionHolder", nPos2, nLen2);

                    this.ReduceFinalize(new TokenInfo("DEFINE", new ElementDefine(nSpaceCount, elemFirstBase, (ElementBase)_aryReduceList[4].Value)));

                    this.PopContext();

                    return true;
                }
                else
                {
                    // Any other right side is a one-line function. The expression is parsed in a
                    // function context and wrapped with the parameters in an ElementFunctionBlock.
                    this.PeekContext().ContextType = ContextBlock.ContextBlockType.CONTEXT_TYPE_FUNCTION;
                    if (!ParseExpression())
                        throw new ParseErrorException(ProgramEditorResourceManager.GlobalResources.LoadString("SyntaxError"), PeekToken().Position, PeekToken().Length);

                    // [define, VARIABLE, PARAMETERLIST, '=', EXPR].
                    this.ReduceBegin(5);

                    if (!(this._aryReduceList[1].Value is ElementVariable))
                        throw new ParseErrorException("InvalidFunctionHolder", nPos2, nLen2);


                    ElementFunctionBlock elemFunc = new ElementFunctionBlock(elemParms, (ElementBase)_aryReduceList[4].Value);
                    this.ReduceFinalize(new TokenInfo("DEFINE", new ElementDefine(nSpaceCount, elemFirstBase, elemFunc)));

                    this.PopContext();

                    return true;

                }
            }
        }
		/// <summary>
		/// Parse Dialog
		/// </summary>
		/// <returns>returns true if this was a good thing to try</returns>
		protected bool ParseDialog() 
		{
			// Starts only at the Dialog keyword.
			if (this.PeekToken().TokenName != "dialog")
				return false;
			// Dialog blocks are refused in a function context before anything is consumed.
			if (this.PeekContext().ContextType == ContextBlock.ContextBlockType.CONTEXT_TYPE_FUNCTION)
				throw new ParseErrorException(ProgramEditorResourceManager.GlobalResources.LoadString("IllegalInFunctionContext"), PeekToken().Position, PeekToken().Length);

			int nPos = this.PeekToken().Position;
			int nLen = this.PeekToken().Length;
			// Indentation of the Dialog keyword.
			int nSpaceCount = this._lexer.GetPreSpaceCount(nPos);

			this.ExamineToken();
			this.AcceptToken();

			if (!ParseSeparator())
				throw new ParseErrorException(ProgramEditorResourceManager.GlobalResources.LoadString("ExpectedCR"), PeekToken().Position, PeekToken().Length);

			// The block holds the dialog's commands.
			if (!this.ParseEBlock())
				throw new ParseErrorException(ProgramEditorResourceManager.GlobalResources.LoadString("SyntaxError"), PeekToken().Position, PeekToken().Length);

			// The closing keyword is required right after the block.
			if (PeekToken().TokenName != "enddlog")
				throw new ParseErrorException("Expected EndDlog", PeekToken().Position, PeekToken().Length);

			// The indentation of the closing keyword is kept separately from the opening one.
			int nEndLogSpaceCount = this._lexer.GetPreSpaceCount(PeekToken().Position);

			this.ExamineToken();
			this.AcceptToken();

			// [dialog, separator, EBLOCK, enddlog]: the keyword tokens carry FunctionEntry values,
			// turned into function elements with no arguments for the opening and closing lines.
			ReduceBegin(4);
			ElementBlock elemBlock = (ElementBlock)this._aryReduceList[2].Value;
			ElementBase elemDialogHeader = new ElementFunctionDefined((FunctionEntry)this._aryReduceList[0].Value);
			ElementBase elemDialogEnd = new ElementFunctionDefined((FunctionEntry)this._aryReduceList[3].Value);

			// Each statement is checked: separators and blank lines pass, and every other line
			// must be a call to one of the four allowed commands.
			foreach (ElementBase elemBase in elemBlock.Statements) 
			{
				if (elemBase is ElementSeparator)
					continue;

				if (!(elemBase is ElementLine))
					throw new ParseErrorException("Dialog can only contain Text, Title, Dropdown, and Request commands", nPos, nLen);

				// ElementLine wraps the statement, and the wrapped element is what gets checked.
				ElementBase elemBaby = ((ElementLine)elemBase).Encapsulated;

				if (elemBaby is ElementEmpty)
					continue;

				if (!(elemBaby is ElementFunctionDefined))
					throw new ParseErrorException("Dialog can only contain Text, Title, Dropdown, and Request commands", nPos, nLen);

				ElementFunctionDefined eBabyFunction = (ElementFunctionDefined)elemBaby;

				// Commands are compared by their full two-byte tag.
				if (eBabyFunction.Entry.Tag == FullCommandTag(CommandTags.TEXT_TAG) || 
                    eBabyFunction.Entry.Tag == FullCommandTag(CommandTags.REQUEST_TAG) ||
                    eBabyFunction.Entry.Tag == FullCommandTag(CommandTags.TITLE_TAG) ||
                    eBabyFunction.Entry.Tag == FullCommandTag(CommandTags.DROPDOWN_TAG))
					continue;

				throw new ParseErrorException("Dialog can only contain Text, Title, Dropdown, and Request commands", nPos, nLen);
			}	                                                                                

            // The block keeps both keyword elements and both indentations.
            ReduceFinalize(new TokenInfo("DIALOG", new ElementGenericBlock(nSpaceCount, elemDialogHeader, (ElementSeparator)_aryReduceList[1].Value, elemBlock, nEndLogSpaceCount, elemDialogEnd)));
			return true;
		}
		/// <summary>
		/// Parse Custom
		/// </summary>
		/// <returns>returns true if this was a good thing to try</returns>
		protected bool ParseCustom() 
		{
			// Same scheme as ParseDialog, with only Title and Item allowed inside.
			if (this.PeekToken().TokenName != "custom")
				return false;
			// Refused in a function context before anything is consumed.
			if (PeekContext().ContextType == ContextBlock.ContextBlockType.CONTEXT_TYPE_FUNCTION)
				throw new ParseErrorException("Illegal inside user-defined function", PeekToken().Position, PeekToken().Length);

			int nLen = this.PeekToken().Length;
			int nStart = this.PeekToken().Position;
			// Indentation of the Custom keyword.
			int nSpaceCount = this._lexer.GetPreSpaceCount(nStart);

			ExamineToken();
			AcceptToken();

			if (!ParseSeparator())
				throw new ParseErrorException(ProgramEditorResourceManager.GlobalResources.LoadString("ExpectedCR"), PeekToken().Position, PeekToken().Length);

			if (!ParseEBlock())
				throw new ParseErrorException(ProgramEditorResourceManager.GlobalResources.LoadString("SyntaxError"), PeekToken().Position, PeekToken().Length);

			if (PeekToken().TokenName != "endcustm")
				throw new ParseErrorException(ProgramEditorResourceManager.GlobalResources.LoadString("ExpectedEndCustom"), PeekToken().Position, PeekToken().Length);

			// Indentation of the closing keyword.
			int nEndSpaceCount = this._lexer.GetPreSpaceCount(PeekToken().Position);

			this.ExamineToken();
			this.AcceptToken();

			// [custom, separator, EBLOCK, endcustm].
			ReduceBegin(4);
			ElementBlock elemBlock = (ElementBlock)this._aryReduceList[2].Value;
			ElementBase elemCustomHeader = new ElementFunctionDefined((FunctionEntry)this._aryReduceList[0].Value);
			ElementBase elemCustomEnd = new ElementFunctionDefined((FunctionEntry)this._aryReduceList[3].Value);

			// Separators and blank lines pass, and every other line must be a Title or Item call.
			foreach (ElementBase elemBase in elemBlock.Statements) 
			{
				if (elemBase is ElementSeparator)
					continue;

				if (!(elemBase is ElementLine))
					throw new ParseErrorException(ProgramEditorResourceManager.GlobalResources.LoadString("CustomContents"), nStart, nLen);

				ElementBase elemBaby = ((ElementLine)elemBase).Encapsulated;

				if (elemBaby is ElementEmpty)
					continue;

				if (!(elemBaby is ElementFunctionDefined))
					throw new ParseErrorException(ProgramEditorResourceManager.GlobalResources.LoadString("CustomContents"), nStart, nLen);

				ElementFunctionDefined eBabyFunction = (ElementFunctionDefined)elemBaby;

				// Compared by full two-byte tag.
				if (eBabyFunction.Entry.Tag == FullCommandTag(CommandTags.TITLE_TAG) || eBabyFunction.Entry.Tag == FullCommandTag(CommandTags.ITEM_TAG))
					continue;

				throw new ParseErrorException(ProgramEditorResourceManager.GlobalResources.LoadString("CustomContents"), nStart, nLen);
			}	                                                                                

            ReduceFinalize(new TokenInfo("CUSTOM", new ElementGenericBlock(nSpaceCount, elemCustomHeader, (ElementSeparator)_aryReduceList[1].Value, elemBlock, nEndSpaceCount, elemCustomEnd)));
			return true;
		}
		/// <summary>
		/// Parse a Toolbar statement
		/// </summary>
		/// <returns>returns true if this was a good thing to try</returns>
		protected bool ParseToolbar() 
		{
			// Same scheme as ParseCustom, with the same two commands allowed inside.
			if (this.PeekToken().TokenName != "toolbar")
				return false;
			// Refused in a function context before anything is consumed.
			if (this.PeekContext().ContextType == ContextBlock.ContextBlockType.CONTEXT_TYPE_FUNCTION)
				throw new ParseErrorException(ProgramEditorResourceManager.GlobalResources.LoadString("IllegalInFunctionContext"), PeekToken().Position, PeekToken().Length);

			int nLen = this.PeekToken().Length;
			int nStart = this.PeekToken().Position;
			int nSpaceCount = this._lexer.GetPreSpaceCount(nStart);

			ExamineToken();
			AcceptToken();

			if (!ParseSeparator())
				throw new ParseErrorException(ProgramEditorResourceManager.GlobalResources.LoadString("ExpectedCR"), PeekToken().Position, PeekToken().Length);

			if (!ParseEBlock())
				throw new ParseErrorException(ProgramEditorResourceManager.GlobalResources.LoadString("SyntaxError"), PeekToken().Position, PeekToken().Length);

			if (PeekToken().TokenName != "endtbar")
				throw new ParseErrorException(ProgramEditorResourceManager.GlobalResources.LoadString("ExpectedEndTBar"), PeekToken().Position, PeekToken().Length);

			// Indentation of the closing keyword.
			int nEndSpaceCount = this._lexer.GetPreSpaceCount(PeekToken().Position);

			this.ExamineToken();
			this.AcceptToken();

			// [toolbar, separator, EBLOCK, endtbar].
			ReduceBegin(4);
			ElementBlock elemBlock = (ElementBlock)this._aryReduceList[2].Value;
			ElementBase elemToolbarHeader = new ElementFunctionDefined((FunctionEntry)this._aryReduceList[0].Value);
			ElementBase elemToolbarEnd = new ElementFunctionDefined((FunctionEntry)this._aryReduceList[3].Value);

			// Separators and blank lines pass, and every other line must be a Title or Item call.
			foreach (ElementBase elemBase in elemBlock.Statements) 
			{
				if (elemBase is ElementSeparator)
					continue;

				if (!(elemBase is ElementLine))
					throw new ParseErrorException(ProgramEditorResourceManager.GlobalResources.LoadString("ToolbarContents"), nStart, nLen);

				ElementBase elemBaby = ((ElementLine)elemBase).Encapsulated;

				if (elemBaby is ElementEmpty)
					continue;

				if (!(elemBaby is ElementFunctionDefined))
					throw new ParseErrorException(ProgramEditorResourceManager.GlobalResources.LoadString("ToolbarContents"), nStart, nLen);

				ElementFunctionDefined eBabyFunction = (ElementFunctionDefined)elemBaby;

				if (eBabyFunction.Entry.Tag == FullCommandTag(CommandTags.TITLE_TAG) || eBabyFunction.Entry.Tag == FullCommandTag(CommandTags.ITEM_TAG))
					continue;

				throw new ParseErrorException(ProgramEditorResourceManager.GlobalResources.LoadString("ToolbarContents"), nStart, nLen);
			}	                                                                                

            ReduceFinalize(new TokenInfo("TOOLBAR", new ElementGenericBlock(nSpaceCount, elemToolbarHeader, (ElementSeparator)_aryReduceList[1].Value, elemBlock, nEndSpaceCount, elemToolbarEnd)));

			return true;
		}
        /// <summary>
        /// Parse a local declaration
        /// </summary>
        /// <returns>returns true if this was a good thing to try</returns>
        protected bool ParseLocal()
        {
            // The position of the first token is taken before the keyword check. It marks the
            // error for a rejected name.
            int nPos = this.PeekToken().Position;
            int nLen = this.PeekToken().Length;

            if (this.PeekToken().TokenName != "local")
                return false;

            // Indentation of the Local keyword.
            int nSpaceCount = this._lexer.GetPreSpaceCount(PeekToken().Position);

            this.ExamineToken();
            this.AcceptToken();

            // At least one name is required.
            if (!ParseVariableName())
                throw new ParseErrorException(ProgramEditorResourceManager.GlobalResources.LoadString("ExpectedVariableName"), PeekToken().Position, PeekToken().Length);

            ArrayList elemenlist = new ArrayList();

            // One ArrayList collects the names and is pushed again as PLIST after each addition.
            this.ReduceBegin(1);
            elemenlist.Add(this._aryReduceList[0].Value);
            this.ReduceFinalize(new TokenInfo("PLIST", elemenlist));

            while (PeekToken().TokenName == ",")
            {
                this.ExamineToken();
                this.AcceptToken();

                if (!ParseVariableName())
                    throw new ParseErrorException(ProgramEditorResourceManager.GlobalResources.LoadString("ExpectedVariableName"), PeekToken().Position, PeekToken().Length);

                // [PLIST, ',', VARIABLE]: the new name is at index 2.
                this.ReduceBegin(3);
                elemenlist.Add(this._aryReduceList[2].Value);
                this.ReduceFinalize(new TokenInfo("PLIST", elemenlist));
            }

            foreach (ElementVariable element in elemenlist)
            {
                // A name containing a backslash is rejected.
                if (element.ToString().IndexOf("\\") >= 0)
                    throw new ParseErrorException(ProgramEditorResourceManager.GlobalResources.LoadString("LocalFolderIllegal"), nPos, nLen);

                // Declared names go into the innermost context, so later references in that
                // context become ElementLocalVariable. References earlier in the block are not
                // affected.
                PeekContext().AddLocalVariable(element.ToString());
            }



            // [local, PLIST].
            this.ReduceBegin(2);
            this.ReduceFinalize(new TokenInfo("LOCAL", new ElementLocal(nSpaceCount, elemenlist)));

            return true;


        }
        /// <summary>
        /// Parse a separator
        /// </summary>
        /// <returns>returns true if this was a good thing to try</returns>
        protected bool ParseSeparator()
        {
            // A comment serves as a separator that carries the comment text.
            if (this.PeekToken().TokenName == "comment")
            {
                int nPosOriginal = this.PeekToken().Position;
                // The comment's leading spaces are kept in its element.
                int nSpaceCount = this._lexer.GetPreSpaceCount(nPosOriginal);
                ExamineToken();
                AcceptToken();

                // The raw comment token is popped here and replaced by the COMMENT token built
                // below.
                this.ReduceBegin(1);

                // The lexer is rewound to one character past the start of the comment token, and
                // the rest of the line is read as raw text. This works because Examine and Accept
                // left the incoming stack empty.
                _lexer.ResetInput(nPosOriginal + 1);

                string strRestOfLine = _lexer.ReadRestOfLine();
                // The comment text is stored in the calculator's internal character set.
                byte[] detokenizedComment = TokensAndFonts.ConvertPCToInternal(strRestOfLine, TIPCFont.TI_PC_FONT_EXTENSION, TIInternalCharacterSet.TI_92_CHARACTER_SET);
                // The token after the comment text is read from the lexer and dropped, so the
                // comment stands in for that line's separator.
                _lexer.GetNextToken(); 

                this.ReduceFinalize(new TokenInfo("COMMENT", new ElementComment(nSpaceCount, detokenizedComment)));

                this.ReduceBegin(1);
                // COMMENT is reduced once more into a separator token labelled ':' that wraps the
                // comment, so callers see an ElementSeparator in every case.
                this.ReduceFinalize(new TokenInfo(":", new ElementSeparator((ElementComment)_aryReduceList[0].Value)));

                return true;
            }

            ElementSeparator elemNew;

            // A CR becomes an end-of-line separator, and a colon a colon separator.
            if (PeekToken().TokenName == "CR")
                elemNew = new ElementSeparator(SeparatorType.SEPARATOR_EOL);

            else if (PeekToken().TokenName == ":")
                elemNew = new ElementSeparator(SeparatorType.SEPARATOR_COLON);

            else
                return false;

            this.ExamineToken();
            this.AcceptToken();

            this.ReduceBegin(1);

            // Every separator token is labelled ':', whatever its kind.
            this.ReduceFinalize(new TokenInfo(":", elemNew));

            return true;
        }
        /// <summary>
        /// Parse a statement
        /// </summary>
        /// <returns>returns true if this was a good thing to try</returns>
        protected bool ParseStatement()
        {
            // The indentation is measured from the statement's first token, before anything is
            // consumed.
            TokenInfo tokenFirst = PeekToken();
            int nInitPos = tokenFirst.Position;
            byte nIndent = CountIndent(tokenFirst);

            // Commands are tried first, since they start with a command token.
            if (ParseCommand())
            {
                ReduceBegin(1);
                ReduceFinalize(new TokenInfo("STATEMENT", new ElementLine((ElementBase)_aryReduceList[0].Value, nIndent)));
                return true;
            }

            if (!ParseExpression())
            {
                //see if it's an empty line with various space outside
                if (PeekToken().TokenName == ":" || PeekToken().TokenName == "CR" || PeekToken().TokenName =="comment")
                {
                    // A line holding only a separator or comment becomes an empty statement.
                    // Nothing is consumed, and ReduceBegin(0) lets the new token be pushed without
                    // taking any.
                    this.ReduceBegin(0);
                    int nNew;

                    if (PeekToken().TokenName == "comment")
                        nNew = 0;   //comment doesn't incur any preceeding space
                    else
                        nNew = this._lexer.GetPreSpaceCount(PeekToken().Position);  //CR and : may have preceeding space
                    // The separator itself is consumed afterwards by the caller's ParseSeparator.
                    ReduceFinalize(new TokenInfo("STATEMENT", new ElementLine(new ElementEmpty(), (byte)nNew)));

                    return true;
                }
                return false;
            }

            // An expression followed by the store marker assigns to a target.
            if (this.PeekToken().TokenName == "store")
            {

                // Position of the store marker, used for the local-only error in function
                // contexts.
                int nPos = this.PeekToken().Position;
                int nLen = this.PeekToken().Length;


                this.ExamineToken();
                this.AcceptToken();

                // The target is parsed at level 4, so indexed targets such as 5→m[2] are accepted.
                if (!ParseLvl4())
                    throw new ParseErrorException(ProgramEditorResourceManager.GlobalResources.LoadString("ExpectedVariableName"), PeekToken().Position, PeekToken().Length);

                // [EXPR, store, target]: the value is at 0 and the target at 2.
                this.ReduceBegin(3);

                // A target that parsed as a call to a user function, as in x^2→f(x), makes the
                // line a one-line function definition. The right side was parsed before its
                // parameters were known as locals, so the line is parsed again.
                if (_aryReduceList[2].Value is ElementFunctionCustom)
                {
                    ArrayList elemlist = ((ElementFunctionCustom)_aryReduceList[2].Value).Parameters;

                    // A dummy token is pushed and popped so that the three reduced tokens leave
                    // the stack; the reduce listener does receive this event.
                    ReduceFinalize(new TokenInfo("unused", null));

                    _stkAcceptStack.Pop();

                    // Lookahead is dropped and the lexer rewound to the start of the statement.
                    _stkIncomingTokens.Clear();

                    this._lexer.ResetInput(nInitPos);

                    // A new context holds the call's arguments as locals during the second pass,
                    // and is popped afterwards.
                    this.PushNewContext();

                    foreach (ElementVariable param in elemlist)
                        this.PeekContext().AddLocalVariable(param.ToString());

                    // ParseOneLineFunctionDef leaves the finished STATEMENT on the accept stack.
                    this.ParseOneLineFunctionDef();

                    this.PopContext();

                    return true;
                }

                // In a function context a store target must be local.
                if (this.PeekContext().ContextType == ContextBlock.ContextBlockType.CONTEXT_TYPE_FUNCTION && !this.PeekContext().IsElementVariableLocal((ElementBase)_aryReduceList[2].Value))
                    throw new ParseErrorException(ProgramEditorResourceManager.GlobalResources.LoadString("LocalCantStoreGlobal"), nPos, nLen);

                // STORE operands: the value first, the target second.
                this.ReduceFinalize(new TokenInfo("STORE", new ElementBinaryOperator(BinaryOperatorTag.STORE_TAG, (ElementBase)_aryReduceList[0].Value, (ElementBase)_aryReduceList[2].Value)));

                //complete this silly statement!
                ReduceBegin(1);
                // The STORE value is wrapped as a line with the indentation measured at the start.
                this.ReduceFinalize(new TokenInfo("STATEMENT", new ElementLine((ElementBase)_aryReduceList[0].Value, nIndent)));

                return true;
            }
            else if (PeekToken().TokenName == "conversion")
            {
                ExamineToken();
                AcceptToken();

                // [EXPR, conversion], the same as in ParseConvertedExpression, but then wrapped as
                // a statement.
                ReduceBegin(2);

                ElementFunctionDefined elemFunction = new ElementFunctionDefined((FunctionEntry)_aryReduceList[1].Value);
                elemFunction.AddParameter((ElementBase)_aryReduceList[0].Value);

                this.ReduceFinalize(new TokenInfo("CONVERSION", elemFunction));

                //complete this silly statement!
                ReduceBegin(1);
                this.ReduceFinalize(new TokenInfo("STATEMENT", new ElementLine((ElementBase)_aryReduceList[0].Value, nIndent)));
                
                return true;
            }
            else if (PeekToken().TokenName == "convert")
            {
                ExamineToken();
                AcceptToken();

                // Position after the convert marker, used to mark a name that is not a unit.
                int nUnitPos = _lexer.GetInputPosition();

                if (!ParseVariableName())
                    throw new ParseErrorException(ProgramEditorResourceManager.GlobalResources.LoadString("ExpectedUnit"), PeekToken().Position, PeekToken().Length);

                // [EXPR, convert, VARIABLE].
                ReduceBegin(3);
                string strName = ((ElementVariable)_aryReduceList[2].Value).ToString();

                // The unit must start with an underscore, as in ParseConvertedExpression.
                if (strName[0] != '_')
                    throw new ParseErrorException(ProgramEditorResourceManager.GlobalResources.LoadString("NotAUnit"), nUnitPos, strName.Length);

                this.ReduceFinalize(new TokenInfo("CONVERSION", new ElementBinaryOperator(BinaryOperatorTag.CONVERT_TAG, (ElementBase)_aryReduceList[0].Value, (ElementBase)_aryReduceList[2].Value)));

                //complete this silly statement!
                ReduceBegin(1);
                this.ReduceFinalize(new TokenInfo("STATEMENT", new ElementLine((ElementBase)_aryReduceList[0].Value, nIndent)));

                return true;
            }
            else
            {
                // Any other expression is a statement by itself.
                ReduceBegin(1);
                ElementLine elemNew = new ElementLine((ElementBase)_aryReduceList[0].Value, nIndent);
                ReduceFinalize(new TokenInfo("STATEMENT", elemNew));

                return true;
            }
        }
        /// <summary>
        /// Compute the indent amount
        /// </summary>
        /// <param name="firstTokenOnLine">The first token on this line</param>
        /// <returns></returns>
        protected byte CountIndent(TokenInfo firstTokenOnLine)
        {
            // Leading spaces before the first token of the line.
            int nIndent = _lexer.GetPreSpaceCount(firstTokenOnLine.Position);
            // The count must fit the byte stored in ElementLine: 0 to 255 is kept, and 256 leading
            // spaces throw TooManySpaces.
            if (nIndent < 0 || nIndent > 255)
                throw new ParseErrorException(ProgramEditorResourceManager.GlobalResources.LoadString("TooManySpaces"), firstTokenOnLine.Position, 1);

            return (byte)nIndent;
        }
        /// <summary>
        /// Parse a command
        /// </summary>
        /// <returns>returns true if this was a good thing to try</returns>
        protected bool ParseCommand()
        {
            // Starts only at a command token from the function dictionary.
            if (PeekToken().TokenName != "command")
                return false;

            // Position and length of the command name, used for the count and context errors.
            int nStart = PeekToken().Position;
            int nCommandLength = PeekToken().Length;

            ExamineToken();
            AcceptToken();

            ElementFunctionDefined elemFunction;
            FunctionEntry fe;
            
            // A command followed directly by a separator or comment has no arguments: [command].
            if (PeekToken().TokenName == ":" || PeekToken().TokenName == "CR" || PeekToken().TokenName == "comment")
            {
                ReduceBegin(1);
                fe = (FunctionEntry)_aryReduceList[0].Value;
                elemFunction = new ElementFunctionDefined(fe);
            }
            else
            {
                // The arguments are a convertible element list, so each may carry a unit
                // conversion.
                if (!ParseECList())
                    throw new ParseErrorException(ProgramEditorResourceManager.GlobalResources.LoadString("ExpectedParameterList"), PeekToken().Position, PeekToken().Length);

                // [command, ECLIST]: the entry is at 0 and the argument ArrayList at 1.
                ReduceBegin(2);
                fe = (FunctionEntry)_aryReduceList[0].Value;
                elemFunction = new ElementFunctionDefined(fe);

                ArrayList elementList = (ArrayList)this._aryReduceList[1].Value;

                foreach (ElementBase elemParam in elementList)
                    elemFunction.AddParameter(elemParam);
            }

            // When VerifyParameterCount returns false, the error marks the command name.
            if (!elemFunction.VerifyParameterCount())
                throw new ParseErrorException(ProgramEditorResourceManager.GlobalResources.LoadString("BadParameterCount"), nStart, nCommandLength);

            // Inside a function context, only commands with flag bit 16 set are allowed.
            if (PeekContext().ContextType == ContextBlock.ContextBlockType.CONTEXT_TYPE_FUNCTION && (fe.Flags & 16) == 0)
                throw new ParseErrorException(ProgramEditorResourceManager.GlobalResources.LoadString("IllegalInFunctionContext"), nStart, nCommandLength);

            // Cycle and Exit are recognized by name and replaced by transfer elements bound to the
            // innermost loop being parsed. The loop element reaches the helper later, when that
            // loop finishes.
            if (fe.Name == "Cycle")
            {
                // Without an enclosing loop there is no helper to bind to.
                if (_loopStack.Count == 0)
                    throw new ParseErrorException(ProgramEditorResourceManager.GlobalResources.LoadString("CycleOutsideLoop"), nStart, nCommandLength);

                this.ReduceFinalize(new TokenInfo("COMMAND", new ElementTransfer(CommandTags.CYCLE_TAG, (ElementTransferHelper)_loopStack.Peek())));
            }

            else if (fe.Name == "Exit") {
                if (_loopStack.Count == 0)
                    throw new ParseErrorException(ProgramEditorResourceManager.GlobalResources.LoadString("ExitOutsideLoop"), nStart, nCommandLength);
                this.ReduceFinalize(new TokenInfo("COMMAND", new ElementTransfer(CommandTags.EXIT_TAG, (ElementTransferHelper)_loopStack.Peek())));
            }

            else
                this.ReduceFinalize(new TokenInfo("COMMAND", elemFunction));


            return true;
        }
        /// <summary>
        /// Parse a parameter list
        /// </summary>
        /// <returns>returns true if this was a good thing to try</returns>
        protected bool ParseParameterList()
        {
            // The parameters are bare names parsed with ParseVariableName, so neither local
            // wrapping nor primes apply.
            if (PeekToken().TokenName != "(")
                return false;

            this.ExamineToken();
            this.AcceptToken();

            ElementParameterList elist = new ElementParameterList();

            if (PeekToken().TokenName == ")")
            {
                this.ExamineToken();
                this.AcceptToken();

                // ['(', ')'] gives an empty ElementParameterList.
                this.ReduceBegin(2);
                this.ReduceFinalize(new TokenInfo("PARAMETERLIST", elist));
                return true;
            }

            if (!ParseVariableName())
                throw new ParseErrorException(ProgramEditorResourceManager.GlobalResources.LoadString("ExpectedVariableName"), PeekToken().Position, PeekToken().Length);

            // The first name starts the list.
            this.ReduceBegin(1);

            elist.AddParameter((ElementVariable)_aryReduceList[0].Value);
            this.ReduceFinalize(new TokenInfo("PLIST", elist));

            while (PeekToken().TokenName == ",")
            {
                this.ExamineToken();
                this.AcceptToken();

                if (!ParseVariableName())
                    throw new ParseErrorException(ProgramEditorResourceManager.GlobalResources.LoadString("ExpectedVariableName"), PeekToken().Position, PeekToken().Length);

                // [PLIST, ',', VARIABLE]: the new name is at index 2.
                this.ReduceBegin(3);

                elist.AddParameter((ElementVariable)_aryReduceList[2].Value);
                this.ReduceFinalize(new TokenInfo("PLIST", elist));
            }

            // The list must close with ')'.
            if (PeekToken().TokenName != ")")
                throw new ParseErrorException(ProgramEditorResourceManager.GlobalResources.LoadString("Expected)"), PeekToken().Position, PeekToken().Length);

            this.ExamineToken();
            this.AcceptToken();

            // ['(', PLIST, ')']: the list at index 1 is the same ElementParameterList object that
            // was filled above.
            this.ReduceBegin(3);

            this.ReduceFinalize(new TokenInfo("PARAMETERLIST", _aryReduceList[1].Value));

            return true;
        }
        /// <summary>
        /// Parse a function definition (the guts for the func program, in
        /// effect, since we don't encapsulate the Func token in our parse tree)
        /// </summary>
        /// <param name="plist">the parameter list for this function</param>
        /// <returns>returns true if this was a good thing to try</returns>
        protected bool ParseFunctionDefinition(ElementParameterList plist)
        {
            // The caller has already pushed the function context holding the parameters.
            if (PeekToken().TokenName != "func")
                return false;

            this.ExamineToken();
            this.AcceptToken();

            // Func must be followed by a separator.
            if (!ParseSeparator())
                throw new ParseErrorException(ProgramEditorResourceManager.GlobalResources.LoadString("ExpectedCR"), PeekToken().Position, PeekToken().Length);

            // The body may be empty when EndFunc comes next.
            if (!ParseEBlock())
            {
                if (PeekToken().TokenName != "endfunc")
                    throw new ParseErrorException(ProgramEditorResourceManager.GlobalResources.LoadString("ExpectedEndFunc"), PeekToken().Position, PeekToken().Length);

                this.ExamineToken();
                this.AcceptToken();

                // [func, separator, endfunc]. The indentation of EndFunc is read from its token
                // position.
                this.ReduceBegin(3);
                this.ReduceFinalize(new TokenInfo("FUNCTIONDEFINITION", 
					                              new ElementFunctionBlock(
                                                      plist, 
                                                      (ElementSeparator)_aryReduceList[1].Value, 
                                                      (ElementBase)new ElementBlock(), 
					                                  _lexer.GetPreSpaceCount(this._aryReduceList[2].Position))));

                return true;
            }
            else
            {

                if (PeekToken().TokenName != "endfunc")
                    throw new ParseErrorException(ProgramEditorResourceManager.GlobalResources.LoadString("ExpectedEndFunc"), PeekToken().Position, PeekToken().Length);

                this.ExamineToken();
                this.AcceptToken();

                // [func, separator, EBLOCK, endfunc]: the body is at 2 and EndFunc at 3.
                this.ReduceBegin(4);
                this.ReduceFinalize(new TokenInfo("FUNCTIONDEFINITION", 
					                              new ElementFunctionBlock(plist, 
					                                                       (ElementSeparator)_aryReduceList[1].Value, 
                                                                           (ElementBase)(ElementBlock)_aryReduceList[2].Value,
					                                                       _lexer.GetPreSpaceCount(this._aryReduceList[3].Position))));

                return true;
            }
        }
        /// <summary>
        /// Parse a top-level function
        /// </summary>
        /// <returns>returns true if this was a good thing to try</returns>
        protected bool ParseTopLevelFunction()
        {
            // Function input starts with its parameter list, which is required.
            if (!ParseParameterList())
                throw new ParseErrorException(ProgramEditorResourceManager.GlobalResources.LoadString("ExpectedParameterList"), PeekToken().Position, PeekToken().Length);

            // The PARAMETERLIST token is on top of the accept stack.
            ElementParameterList elemlist = (ElementParameterList)((TokenInfo)_stkAcceptStack.Peek()).Value;

            // The parameter line must end with a CR; a colon is not accepted here.
            if (PeekToken().TokenName != "CR") 
				throw new ParseErrorException(ProgramEditorResourceManager.GlobalResources.LoadString("ExpectedCR"), PeekToken().Position, PeekToken().Length);

            // The CR is accepted as a raw token rather than through ParseSeparator.
            this.ExamineToken();
            this.AcceptToken();

            // Everything after the parameter line is parsed in a function context with the
            // parameters as locals.
            this.PushNewContext();
            this.PeekContext().ContextType = ContextBlock.ContextBlockType.CONTEXT_TYPE_FUNCTION;
            ArrayList arrellement = elemlist.Parameters;

            foreach (ElementVariable param in arrellement)
                this.PeekContext().AddLocalVariable(param.ToString());

            //new form of function definition [29223]
            if (PeekToken().TokenName != "func")
            {
                // Without Func, the body is a single expression.
                if (!ParseExpression())
                    throw new ParseErrorException(ProgramEditorResourceManager.GlobalResources.LoadString("FuncExpected"), PeekToken().Position, PeekToken().Length);

                // [PARAMETERLIST, CR, EXPR]: the expression is wrapped with the parameters into a
                // function block.
                this.ReduceBegin(3);

                ElementBase ehf = new ElementUserDefined(new ElementFunctionBlock(elemlist, (ElementBase)_aryReduceList[2].Value));

                this.ReduceFinalize(new TokenInfo("TOPLEVELFUNC", ehf));

                return true;
            }

            // With Func, the body runs through EndFunc.
            if (!ParseFunctionDefinition(elemlist))
                throw new ParseErrorException(ProgramEditorResourceManager.GlobalResources.LoadString("FunctionDeclarationError"), PeekToken().Position, PeekToken().Length);

            // [PARAMETERLIST, CR, FUNCTIONDEFINITION].
            this.ReduceBegin(3);

            this.ReduceFinalize(new TokenInfo("TOPLEVELFUNC", new ElementUserDefined((ElementBase)_aryReduceList[2].Value)));

            return true;
        }
        /// <summary>
        /// Parse a one liner function definition as stored in the variable table
        /// This function routine exists because of a bug in VTI-135 V2.3
        /// </summary>
        /// <returns></returns>
        protected bool ParseOneLineFunctionDef()
        {
            // The indentation is measured again from the first token of the second pass.
            TokenInfo tokenFirst = PeekToken();
            byte nLine = CountIndent(tokenFirst);

            // The value is parsed again, now with the parameters declared as locals by
            // ParseStatement.
            if (!ParseExpression()) 
                throw new ParseErrorException("Unexpected", PeekToken().Position, PeekToken().Length);

            if (PeekToken().TokenName == "store")
            {
                this.ExamineToken();
                this.AcceptToken();

                // This time the target is read as a name plus a parameter list, not as a call.
                if (!ParseVariableName())
                    throw new ParseErrorException("Expected variable name", PeekToken().Position, PeekToken().Length);

                if (!ParseParameterList())
                    throw new ParseErrorException(ProgramEditorResourceManager.GlobalResources.LoadString("ExpectedParameterList"), PeekToken().Position, PeekToken().Length);

                // [EXPR, store, VARIABLE, PARAMETERLIST].
                this.ReduceBegin(4);

                ElementVariable storee = (ElementVariable)this._aryReduceList[2].Value;

                // The target name is checked against the context that holds the parameters.
                if (this.PeekContext().IsVariableLocal(storee.ToString()))
                    storee = new ElementLocalVariable(storee);

                // The target is rebuilt as a custom function element holding the parameter names.
                ElementFunctionCustom elemNew = new ElementFunctionCustom(storee);
                ElementParameterList elemlist = (ElementParameterList)this._aryReduceList[3].Value;

                foreach (ElementBase elem in elemlist.Parameters)
                    elemNew.AddParameter(elem);

                // STORE operands: the function body first, the target second.
                this.ReduceFinalize(new TokenInfo("STORE", new ElementBinaryOperator(BinaryOperatorTag.STORE_TAG, (ElementBase)_aryReduceList[0].Value, elemNew)));

                //complete this silly statement!
                ReduceBegin(1);
                // Completed as a line with the indentation measured at the start of this pass.
                this.ReduceFinalize(new TokenInfo("STATEMENT", new ElementLine((ElementBase)_aryReduceList[0].Value, nLine)));

                return true;
            }
            
            // Reached only if the second pass finds no store token.
            throw new ParseErrorException("Unexpected.", PeekToken().Position, PeekToken().Length);


        }
        /// <summary>
        /// Parse a program
        /// </summary>
        /// <returns>returns true if this was a good thing to try</returns>
		protected bool ParseTopLevelProgram()
        {
            // Program input starts with its parameter list, which is required.
            if (!ParseParameterList())
                throw new ParseErrorException(ProgramEditorResourceManager.GlobalResources.LoadString("ExpectedParameterList"), PeekToken().Position, PeekToken().Length);

            ElementParameterList elemlist = (ElementParameterList)((TokenInfo)_stkAcceptStack.Peek()).Value;

			// The parameter line must end with a CR.
			if (PeekToken().TokenName != "CR") 
				throw new ParseErrorException(ProgramEditorResourceManager.GlobalResources.LoadString("ExpectedCR"), PeekToken().Position, PeekToken().Length);
			

			this.ExamineToken();
			this.AcceptToken();

            // Everything after the parameter line is parsed in a program context with the
            // parameters as locals.
            this.PushNewContext();
            this.PeekContext().ContextType = ContextBlock.ContextBlockType.CONTEXT_TYPE_PROGRAM;
            ArrayList arrellement = elemlist.Parameters;
            foreach (ElementVariable param in arrellement)
                this.PeekContext().AddLocalVariable(param.ToString());

            // The body must be a Prgm ... EndPrgm block.
            if (!ParseProgramDefinition(elemlist))
                throw new ParseErrorException(ProgramEditorResourceManager.GlobalResources.LoadString("ProgramDeclarationError"), PeekToken().Position, PeekToken().Length);

            // [PARAMETERLIST, CR, PROGRAMDEFINITION]: the block at 2 is wrapped as a user-defined
            // element.
            this.ReduceBegin(3);


            this.ReduceFinalize(new TokenInfo("TOPLEVELPROG", new ElementUserDefined((ElementBase)_aryReduceList[2].Value)));

            return true;
        }
        /// <summary>
        /// Parse a program
        /// </summary>
        /// <returns>returns true if this was a good thing to try</returns>
        protected bool ParseProgramDefinition(ElementParameterList plist)
        {
            // The caller has already pushed the program context holding the parameters.
            if (PeekToken().TokenName != "program")
                return false;

            this.ExamineToken();
            this.AcceptToken();

            // Prgm must be followed by a separator.
            if (!ParseSeparator())
                throw new ParseErrorException(ProgramEditorResourceManager.GlobalResources.LoadString("ExpectedCR"), PeekToken().Position, PeekToken().Length);

            // The body may be empty when EndPrgm comes next.
            if (!ParseEBlock())
            {
                if (PeekToken().TokenName != "endprogram")
                    throw new ParseErrorException(ProgramEditorResourceManager.GlobalResources.LoadString("ExpectedEndPrgm"), PeekToken().Position, PeekToken().Length);

                this.ExamineToken();
                this.AcceptToken();

                this.ReduceBegin(3);
                // [prgm, separator, endprogram]. The indentation of EndPrgm is read from its token
                // position.
                this.ReduceFinalize(new TokenInfo("PROGRAMDEFINITION", new ElementProgramBlock(plist, (ElementSeparator)_aryReduceList[1].Value, new ElementBlock(), _lexer.GetPreSpaceCount(_aryReduceList[2].Position))));

                return true;
            }
            else
            {

                if (PeekToken().TokenName != "endprogram")
                    throw new ParseErrorException(ProgramEditorResourceManager.GlobalResources.LoadString("ExpectedEndPrgm"), PeekToken().Position, PeekToken().Length);

                this.ExamineToken();
                this.AcceptToken();

                this.ReduceBegin(4);
			
                // [prgm, separator, EBLOCK, endprogram]: the body is at 2 and EndPrgm at 3.
                this.ReduceFinalize(new TokenInfo("PROGRAMDEFINITION", new ElementProgramBlock(plist, (ElementSeparator)_aryReduceList[1].Value, (ElementBlock)_aryReduceList[2].Value, _lexer.GetPreSpaceCount(this._aryReduceList[3].Position))));

                return true;
            }
        }
        #endregion
        #endregion
        #endregion
        #region Detokenizer methods
        /// <summary>
        /// Detokenize straight text such as a program name or variable name
        /// </summary>
        /// <param name="tokenizedBytes">The bytes to detokenize</param>
        /// <param name="start">the location in the byte array to start</param>
        /// <param name="length">the max length to detokenize from the array</param>
        /// <param name="strDetokenizedString">the resulting detokenization of the data</param>
        /// <returns>true if the detokenization was successful</returns>
        protected bool DetokenizeStraightText(byte[] tokenizedBytes, int start, int length, out string strDetokenizedString)
        {
            int nEndPos = start;

            // Stops at the first zero byte or after length bytes from start, whichever comes
            // first.
            for (;nEndPos < start + length && tokenizedBytes[nEndPos] != 0;nEndPos++)
            {}

            byte[] crunchedDown = new byte[nEndPos];
            Array.Copy(tokenizedBytes, 0, crunchedDown, 0, nEndPos);

            byte bytEscape;

            // The escape byte depends on the calculator model.
            if (this._parserType == TI92FamilySubclass.TI92)
                bytEscape = 0xa8;
            else
                bytEscape = 0xa9;

            //add escapes to the sprinkled carriage returns
            bool bInside = false;
            // After an escape byte, the scan is inside an escaped run until the next 0x0D. Each
            // 0x0A in that run gets a new escape byte and 0x7E inserted after it. With E as the
            // escape byte, E,41,0A,42,0D becomes E,41,0A,E,7E,42,0D.
            int i = 0;
            for (i = 0; i < crunchedDown.Length; i++)
            {
                if (bInside)
                {
                    if (crunchedDown[i] == 0x0D)
                        bInside = false;
                    else if (crunchedDown[i] == 0x0A)
                    {
                        // The buffer grows by two for every insertion, so each match replaces
                        // crunchedDown.
                        byte[] newbuf = new byte[crunchedDown.Length + 2];
                        Array.Copy(crunchedDown, 0, newbuf, 0, i + 1);
                        newbuf[i + 1] = bytEscape; //detoken table said E2, not 2E
                        newbuf[i + 2] = 0x7E;
                        Array.Copy(crunchedDown, i + 1, newbuf, i + 3, crunchedDown.Length - (i + 1));
                        crunchedDown = newbuf;
                        // Moves past the two inserted bytes.
                        i += 2;          							
					}

                }
                else if (crunchedDown[i] == bytEscape)	
                        bInside = true;
            }

            // The bytes are converted from the calculator character set to PC text.
            strDetokenizedString = TokensAndFonts.ConvertInternalToPC(crunchedDown, 0, crunchedDown.Length, TIInternalCharacterSet.TI_92_CHARACTER_SET, TIPCFont.TI_PC_FONT_EXTENSION);
            // Remaining carriage returns in the PC text become newlines.
            strDetokenizedString = strDetokenizedString.Replace("\r", "\n");

            return true;
        }
        /// <summary>
        /// Build the detokenized tree below the given parent, reading the tokenized
        /// data backwards from the given position
        /// </summary>
        /// <param name="tokenizedBytes">The bytes to detokenize</param>
        /// <param name="nPosition">the position to start reading at</param>
        /// <param name="parentObject">the root of the tree to build</param>
        /// <returns>the number of bytes consumed</returns>
        protected int DetokenizeEngine(byte[] tokenizedBytes, int nPosition, DetokenBase parentObject)
        {
            int nRead = 0;
            int nTotal = 0;

            // The root reads its own header bytes first. Positions move downward, because the data
            // is read from the end.
            nRead = parentObject.ReadInitialInfo(tokenizedBytes, nPosition);
            nTotal += nRead;
            nPosition -= nRead;

            // An explicit stack replaces recursion. The top object is the one currently gathering
            // children.
            Stack stkDetokens = new Stack();
            stkDetokens.Push(parentObject);

            while (stkDetokens.Count > 0)
            {
                DetokenBase detokParent = (DetokenBase)stkDetokens.Peek();

                byte bytCurrent;
                // Past either end the byte reads as 0, which lets IsDone decide; asking for
                // another child there throws below.
                if (nPosition >= tokenizedBytes.Length || nPosition < 0)
                    bytCurrent = 0;
                else
                    bytCurrent = tokenizedBytes[nPosition];

                if (detokParent.IsDone(bytCurrent))
                {
                    // Some objects own the byte that ends them, and it is consumed here.
                    if (detokParent.IsEatingLastTag)
                    {
                        nPosition--;
                        nTotal++;
                    }
                    stkDetokens.Pop();
                    continue;
                }

                if (nPosition >= tokenizedBytes.Length || nPosition < 0)
                    throw new Exception("DetokenBase requesting more children after end of input");

                // A parent may dictate the type of its next child; otherwise the tag decides.
                DetokenBase detokChild = detokParent.GetChildTypeOverride();

                if (detokChild == null)
                {
                    // The single byte is looked up first.
                    ushort wTag = tokenizedBytes[nPosition];

                    if (!_hashDetokenTable.ContainsKey(wTag))
                    {
                        // Next comes a two-byte tag, with the current byte high and the byte below
                        // it in memory low. A 228 byte with command byte c below it gives
                        // 228*256+c, the same value FullCommandTag builds.
                        wTag <<= 8;
                        if (nPosition > 0)
                            wTag += tokenizedBytes[nPosition - 1];

                        if (!_hashDetokenTable.ContainsKey(wTag))
                        {
                            // A tag missing from the table is looked up in the function
                            // dictionary, first as the single byte and then as the two-byte tag.
                            FunctionEntry fe = (FunctionEntry)_lexer.Detokenizer.FindToken((ushort)(wTag >> 8));
                            if (fe == null)
                                fe = (FunctionEntry)_lexer.Detokenizer.FindToken(wTag);

                            // An unknown tag is reported in hex.
                            if (fe == null)
                                throw new DetokenizationException(string.Format(ProgramEditorResourceManager.GlobalResources.LoadString("TagNotFound"), wTag.ToString("X")));

                            // Commands, functions and conversions share the generic function
                            // reader, and other entries get the unknown-function reader.
                            if (fe.Token == "command" || fe.Token == "function" || fe.Token == "conversion")
                                detokChild = new DetokenFunctionGeneric(fe);
                            else
                                detokChild = new DetokenUnknownFunction(fe);
                        }
                    }

                    if (detokChild == null)
                    {
                        object objEntry = _hashDetokenTable[wTag];

                        // Registered types are created through their parameterless constructor.
                        // Operators share one DetokenOperator class configured by their
                        // OperatorInfo.
                        if (objEntry is Type)
                            detokChild = (DetokenBase)Activator.CreateInstance((Type)objEntry);
                        else if (objEntry is OperatorInfo)
                            detokChild = new DetokenOperator((OperatorInfo)objEntry);
                    }
                }

                // The child reads its own header bytes and is then pushed, so its children are
                // gathered before the parent's next child.
                nRead = detokChild.ReadInitialInfo(tokenizedBytes, nPosition);
                nTotal += nRead;
                nPosition -= nRead;

                detokParent.AddChild(detokChild);
                stkDetokens.Push(detokChild);
            }

            // Callers subtract this count from their position.
            return nTotal;
        }
        /// <summary>
        /// Fill the table mapping tags to the objects which detokenize them
        /// </summary>
        protected void InitializeDetokenEngine()
        {
            // Hashtable.Add throws on a duplicate key, so each tag can be registered only once.
            _hashDetokenTable = new Hashtable();

            // Each operator entry records the symbol from the function dictionary, a precedence
            // level and an operand count.
            AddDetokenOperator(GetOperatorInfo(139, 95, 2));
            AddDetokenOperator(GetOperatorInfo(141, 90, 2));
            AddDetokenOperator(GetOperatorInfo(143, 85, 2));
            AddDetokenOperator(GetOperatorInfo(145, 80, 2));

            OperatorInfo oinfo = GetOperatorInfo(147, 50, 2);
            // ReverseOrder is set on selected binary operators only.
            oinfo.ReverseOrder = true;
            AddDetokenOperator(oinfo);

            // Unary entries pass a fourth argument that marks whether the operator is written
            // after its operand.
            AddDetokenOperator(GetOperatorInfo(122, 60, 1, false));
            AddDetokenOperator(GetOperatorInfo(128, 150, 2));
            // 58117, 58113 and 58132 equal 227*256 plus a small byte, the form FullSecondaryTag
            // builds.
            AddDetokenOperator(GetOperatorInfo(58117, 150, 2));
            AddDetokenOperator(GetOperatorInfo(58113, 20, 1, false));
            AddDetokenOperator(GetOperatorInfo(121, 110, 1, false));

            oinfo = GetOperatorInfo(148, 50, 2);
            oinfo.ReverseOrder = true;
            AddDetokenOperator(oinfo);

            AddDetokenOperator(GetOperatorInfo(144, 85, 2));
            AddDetokenOperator(GetOperatorInfo(146, 80, 2));
            AddDetokenOperator(GetOperatorInfo(140, 95, 2));
            AddDetokenOperator(GetOperatorInfo(142, 90, 2));
            AddDetokenOperator(GetOperatorInfo(58132, 70, 2));

            AddDetokenOperator(GetOperatorInfo(117, 40, 1, true));
            AddDetokenOperator(GetOperatorInfo(118, 40, 1, true));
            AddDetokenOperator(GetOperatorInfo(119, 40, 1, true));
            AddDetokenOperator(GetOperatorInfo(120, 40, 1, true));
            AddDetokenOperator(GetOperatorInfo(239, 10, 1, true));

            oinfo = GetOperatorInfo(131, 130, 2);
            oinfo.ReverseOrder = true;
            AddDetokenOperator(oinfo);

            oinfo = GetOperatorInfo(132, 120, 2);
            oinfo.ReverseOrder = true;
            AddDetokenOperator(oinfo);

            oinfo = GetOperatorInfo(130, 130, 2);
            oinfo.ReverseOrder = true;
            AddDetokenOperator(oinfo);

            oinfo = GetOperatorInfo(133, 100, 2);
            oinfo.ReverseOrder = true;
            AddDetokenOperator(oinfo);

            oinfo = GetOperatorInfo(134, 100, 2);
            oinfo.ReverseOrder = true;
            AddDetokenOperator(oinfo);

            oinfo = GetOperatorInfo(135, 100, 2);
            oinfo.ReverseOrder = true;
            AddDetokenOperator(oinfo);

            oinfo = GetOperatorInfo(136, 100, 2);
            oinfo.ReverseOrder = true;
            AddDetokenOperator(oinfo);

            oinfo = GetOperatorInfo(137, 100, 2);
            oinfo.ReverseOrder = true;
            AddDetokenOperator(oinfo);

            oinfo = GetOperatorInfo(138, 100, 2);
            oinfo.ReverseOrder = true;
            AddDetokenOperator(oinfo);

            oinfo = GetOperatorInfo(129, 140, 2);
            oinfo.ReverseOrder = true;
            AddDetokenOperator(oinfo);

            // Generic entries are types, so a fresh reader is created for each occurrence of the
            // tag.
            AddDetokenGeneric(0, typeof(DetokenVariableName));
            AddDetokenGeneric(240, typeof(DetokenLocalVariable));
            AddDetokenGeneric(231, typeof(DetokenSeparator));
            AddDetokenGeneric(232, typeof(DetokenSeparator));
            AddDetokenGeneric(218, typeof(DetokenFunctionCustom));
            AddDetokenGeneric(31, typeof(DetokenNonNegativeInt));
            AddDetokenGeneric(32, typeof(DetokenNegativeInt));
            // Static strings are set on the Detoken classes, so every parser instance that is
            // constructed overwrites them with names from its own dictionary.
            DetokenNegativeInt.NegationString = GetOperatorInfo(122, 60, 1, false).Symbol;
            AddDetokenGeneric(35, typeof(DetokenFloat));
            AddDetokenGeneric(33, typeof(DetokenFraction));
            DetokenFraction.DivideString = GetOperatorInfo(145, 80, 2, false).Symbol;
            AddDetokenGeneric(34, typeof(DetokenNegativeFraction));
            AddDetokenGeneric(45, typeof(DetokenString));
            AddDetokenGeneric(217, typeof(DetokenList));
            AddDetokenGeneric(213, typeof(DetokenSubscript));
            AddDetokenGeneric(30, typeof(DetokenArbInt));

            // The 26 consecutive tags 2 through 27 share DetokenSingleCharVar.
            for (byte bytVar = 2; bytVar <= 27; bytVar++)
                AddDetokenGeneric(bytVar, typeof(DetokenSingleCharVar));

            // Keyword strings are taken from the dictionary by the full command tag, and the same
            // tag is registered.
            ushort wTag = FullCommandTag(CommandTags.IF_TAG);
            DetokenIf.IfString = ((FunctionEntry)_lexer.Detokenizer.FindToken(wTag)).Name;
            AddDetokenGeneric(wTag, typeof(DetokenIf));

            wTag = FullCommandTag(CommandTags.ELSEIF_TAG);
            DetokenIf.ElseIfString = ((FunctionEntry)_lexer.Detokenizer.FindToken(wTag)).Name;
            AddDetokenGeneric(wTag, typeof(DetokenElseIf));

            // Then only supplies the keyword text for DetokenIf; its tag is not registered.
            wTag = FullCommandTag(CommandTags.THEN_TAG);
            DetokenIf.ThenString = ((FunctionEntry)_lexer.Detokenizer.FindToken(wTag)).Name;

            // The combined If-Then tag is registered without its own string.
            wTag = FullCommandTag(CommandTags.IFTHEN_TAG);
            AddDetokenGeneric(wTag, typeof(DetokenIfThen));

            wTag = FullCommandTag(CommandTags.END_FOR_TAG);
            DetokenForLoop.EndForString = ((FunctionEntry)_lexer.Detokenizer.FindToken(wTag)).Name;
            AddDetokenGeneric(wTag, typeof(DetokenEndFor));

            wTag = FullCommandTag(CommandTags.FOR_TAG);
            DetokenForLoop.ForString = ((FunctionEntry)_lexer.Detokenizer.FindToken(wTag)).Name;
            AddDetokenGeneric(wTag, typeof(DetokenForLoop));

            wTag = FullCommandTag(CommandTags.END_WHILE_TAG);
            DetokenWhileLoop.EndWhileString = ((FunctionEntry)_lexer.Detokenizer.FindToken(wTag)).Name;
            AddDetokenGeneric(wTag, typeof(DetokenEndWhile));

            wTag = FullCommandTag(CommandTags.WHILE_TAG);
            DetokenWhileLoop.WhileString = ((FunctionEntry)_lexer.Detokenizer.FindToken(wTag)).Name;
            AddDetokenGeneric(wTag, typeof(DetokenWhileLoop));

            wTag = FullCommandTag(CommandTags.END_LOOP_TAG);
            DetokenEndLoop.EndLoopString = ((FunctionEntry)_lexer.Detokenizer.FindToken(wTag)).Name;
            AddDetokenGeneric(wTag, typeof(DetokenEndLoop));

            wTag = FullCommandTag(CommandTags.EXIT_TAG);
            DetokenExit.ExitString = ((FunctionEntry)_lexer.Detokenizer.FindToken(wTag)).Name;
            AddDetokenGeneric(wTag, typeof(DetokenExit));

            wTag = FullCommandTag(CommandTags.CYCLE_TAG);
            DetokenCycle.CycleString = ((FunctionEntry)_lexer.Detokenizer.FindToken(wTag)).Name;
            AddDetokenGeneric(wTag, typeof(DetokenCycle));

            wTag = FullCommandTag(CommandTags.DEFINE_TAG);
            DetokenDefine.DefineString = ((FunctionEntry)_lexer.Detokenizer.FindToken(wTag)).Name;
            AddDetokenGeneric(wTag, typeof(DetokenDefine));

            wTag = FullCommandTag(CommandTags.LOCAL_TAG);
            DetokenLocal.LocalString = ((FunctionEntry)_lexer.Detokenizer.FindToken(wTag)).Name;
            AddDetokenGeneric(wTag, typeof(DetokenLocal));

            // Tag 230 also maps to DetokenSeparator, alongside 231 and 232, and supplies the
            // comment keyword.
            wTag = 230;
            DetokenComment.CommentString = ((FunctionEntry)_lexer.Detokenizer.FindToken(wTag)).Name;
            AddDetokenGeneric(wTag, typeof(DetokenSeparator));

            wTag = 205;
            DetokenDMS.DegreesString = ((FunctionEntry)_lexer.Detokenizer.FindToken(wTag)).Name;
            AddDetokenGeneric(wTag, typeof(DetokenDMS));

            // The angle name is fetched for polar vectors, and the three tags ParsePolarVector
            // uses are registered to one reader.
            wTag = FullSecondaryTag(SecondaryTags.ANGLE_TAG);
            DetokenPolarVector.AngleString = ((FunctionEntry)_lexer.Detokenizer.FindToken(wTag)).Name;
            AddDetokenGeneric(123, typeof(DetokenPolarVector));
            AddDetokenGeneric(125, typeof(DetokenPolarVector));
            AddDetokenGeneric(124, typeof(DetokenPolarVector));

            wTag = FullSecondaryTag(SecondaryTags.POLAR_COMPLEX_TAG);
            AddDetokenGeneric(wTag, typeof(DetokenPolarComplex));

            // 46 is the placeholder that ParseEndEList and ParseEndECList use for an empty list
            // slot.
            wTag = 46;
            AddDetokenGeneric(wTag, typeof(DetokenEmpty));

            // The name behind tag 173, which ParseLvl3 routes to ParseAugment, supplies the
            // augment text. The ROWAUG secondary tag is the one registered.
            wTag = 173;
            DetokenRowaug.AugmentString = ((FunctionEntry)_lexer.Detokenizer.FindToken(wTag)).Name;
            wTag = FullSecondaryTag(SecondaryTags.ROWAUG_TAG);
            AddDetokenGeneric(wTag, typeof(DetokenRowaug));
        }
        /// <summary>
        /// Register a detokenizer type for a tag
        /// </summary>
        protected void AddDetokenGeneric(ushort tag, Type detokenType)
        {
            // Throws when the tag is already present.
            _hashDetokenTable.Add(tag, detokenType);
        }
        /// <summary>
        /// Register an operator for its tag
        /// </summary>
        protected void AddDetokenOperator(OperatorInfo oinfo)
        {
            // The operator's own tag, taken from its dictionary entry, is the key.
            _hashDetokenTable.Add(oinfo.Tag, oinfo);
        }
        /// <summary>
        /// Build the operator information for a tag
        /// </summary>
        protected OperatorInfo GetOperatorInfo(ushort tag, int precedenceLevel, int parameterCount, bool bIsPostOperator)
        {
            // The symbol and tag come from the function dictionary entry for the requested tag.
            FunctionEntry fe = (FunctionEntry)_lexer.Detokenizer.FindToken(tag);
            OperatorInfo oinfo = new OperatorInfo(fe.Name, fe.Tag, precedenceLevel, parameterCount, bIsPostOperator);
            return oinfo;
        }
        /// <summary>
        /// Build the operator information for a tag of a non postfix operator
        /// </summary>
        protected OperatorInfo GetOperatorInfo(ushort tag, int precedenceLevel, int parameterCount)
        {
            // The three-argument form covers operators not written after their operand.
            return GetOperatorInfo(tag, precedenceLevel, parameterCount, false);
        }
        #endregion

        #region I_TIParser Members

        /// <summary>
        /// Parse a program
        /// </summary>
        /// <param name="strInput">the program to parse</param>
        /// <returns>true iff the program is syntactically correct</returns>
        public bool ParseProgram(string strInput)
        {
            // Discards the tree and returns only the result.
            return ParseProgram(strInput, out ParsedObject parsedObj);
        }

        /// <summary>
        /// Parse a program and return the parse tree
        /// </summary>
        /// <param name="strInput">the program to parse</param>
        /// <param name="parsedObject">the parse tree as generated for a correct program</param>
        /// <returns></returns>
        public bool ParseProgram(string strInput, out ParsedObject parsedObject)
        {
            parsedObject = null;
            // All stacks and flags are reset for this input.
            InitializeParseSesssion(strInput);
			
            bool bResult = false;
            try 
            {
                // ParseTopLevelProgram throws rather than returning false for most bad input.
                bResult = ParseTopLevelProgram();
                
                if (bResult) {									
                    // Trailing CRs are examined and popped from the examined stack, which discards
                    // them, so blank lines after EndPrgm do not count as extra input.
                    while (PeekToken().TokenName == "CR") {
                        ExamineToken();
                        this._stkLookingAtTokens.Pop();
                        
                    }
					
                    // Only end of input may follow the program.
                    if (PeekToken().TokenName == "EOF") {
                        // The program element becomes the root of a ParsedObject, pushed as START
                        // so the listener sees the final reduction.
                        ReduceBegin(1);
                        parsedObject = new ParsedObject(_aryReduceList[0].Value);
                        this.ReduceFinalize(new TokenInfo("START", parsedObject));
                        return true;
                    }
					
                    // On failure the ParsedObject wraps the input text instead of a tree.
                    parsedObject = new ParsedObject(strInput);
                    _lastError = new ParseErrorException("Unexpected token", PeekToken().Position, PeekToken().Length);
                    return false;
                }
				
                parsedObject = new ParsedObject(strInput);
                _lastError = new ParseErrorException(ProgramEditorResourceManager.GlobalResources.LoadString("UnexpectedToken"), PeekToken().Position, PeekToken().Length);
                return false;
            }
            catch (ParseErrorException e) 
            {
                // Only parse errors are caught here; other exception types reach the caller.
                _lastError = e;
                parsedObject = new ParsedObject(strInput);
                return false;
            }
        }
        /// <summary>
        /// Is this a full-fledged parser?
        /// </summary>
        public bool SupportsPrograms{
            get{ return true;}
        }
        /// <summary>
        /// Does this parser implement full-fledged standalone expression parsing?
        /// </summary>
        public bool SupportsExpressions{
            get{return false;}
        }
        /// <summary>
        /// Does this parser implement function parsing?
        /// </summary>
        public bool SupportsFunctions{
            get{ return true;}
        }
        /// <summary>
        /// Get the last parse error caught by this parser
        /// </summary>
        public ParseErrorException LastParseError{
            get {return _lastError;}
        }
        /// <summary>
        /// Reduce event handler delegate method
        /// </summary>
        public ReduceEventDelegate ReduceDelegate {
            // Write-only. Setting null turns reduce events off.
            set { _reduceDelegate = value;}
        }
        /// <summary>
        /// Parse a function and give back the parse tree
        /// </summary>
        /// <param name="strInput">the program to parse</param>
        /// <param name="parsedObject">the parse tree as generated for a correct program</param>
        /// <returns></returns>
        public bool ParseFunction(string strInput, out ParsedObject parsedObject)
        {
            // Follows the same steps as ParseProgram, starting from the function grammar.
            parsedObject = null;
            InitializeParseSesssion(strInput);

            bool bResult = false;

            try 
            {
                bResult = ParseTopLevelFunction();

                if (bResult)
                {					
                    // Trailing CRs are discarded before the end-of-input check.
                    while (PeekToken().TokenName == "CR")
                    {
                        ExamineToken();
                        _stkLookingAtTokens.Pop();
                    }

                    if (PeekToken().TokenName == "EOF")
                    {
                        ReduceBegin(1);
                        // The function element becomes the root of the ParsedObject.
                        parsedObject = new ParsedObject(_aryReduceList[0].Value);
                        this.ReduceFinalize(new TokenInfo("START", parsedObject));

                        return true;
                    }

                    _lastError = new ParseErrorException(ProgramEditorResourceManager.GlobalResources.LoadString("UnexpectedToken"), PeekToken().Position, PeekToken().Length);
                    // On failure the ParsedObject wraps the input text.
                    parsedObject = new ParsedObject(strInput);

                    return false;
                }
			
                this._lastError = new ParseErrorException(ProgramEditorResourceManager.GlobalResources.LoadString("UnexpectedToken"), PeekToken().Position, PeekToken().Length);
                parsedObject = new ParsedObject(strInput);
                return false;
            }
            catch (ParseErrorException e) 
            {
                // The caught error becomes LastError.
                _lastError = e;
                parsedObject = new ParsedObject(strInput);

                return false;
            }
        }
        /// <summary>
        /// Parse an expression
        /// </summary>
        /// <param name="strInput">expression</param>
        /// <param name="parsedObject"></param>
        /// <returns></returns>
        public bool ParseExp(string strInput, out ParsedObject parsedObject)
        {
            parsedObject = null;
            InitializeParseSesssion(strInput);
			
            bool bResult = false;
            try 
            {
                // The whole input must be one expression; only trailing CRs may follow it.
                bResult = ParseExpression();
			
                if (bResult) {									
                    while (PeekToken().TokenName == "CR") {
                        ExamineToken();
                        _stkLookingAtTokens.Pop();
                    }
					
                    if (PeekToken().TokenName == "EOF") {
                        ReduceBegin(1);
                        // The expression value becomes the root of the ParsedObject.
                        parsedObject = new ParsedObject(this._aryReduceList[0].Value);
                        this.ReduceFinalize(new TokenInfo("START", parsedObject));

                        return true;
                    }

						
                    this._lastError = new ParseErrorException(ProgramEditorResourceManager.GlobalResources.LoadString("UnexpectedToken"), PeekToken().Position, PeekToken().Length);
                    parsedObject = new ParsedObject(strInput);
                    return false;
                }
				
                this._lastError = new ParseErrorException(ProgramEditorResourceManager.GlobalResources.LoadString("UnexpectedToken"), PeekToken().Position, PeekToken().Length);
                // On failure the ParsedObject wraps the input text.
                parsedObject = new ParsedObject(strInput);
                return false;
            }
            catch (ParseErrorException e) 
            {
                _lastError = e;
                parsedObject = new ParsedObject(strInput);
                return false;
            }
        }
		/// <summary>
		/// Parse a function
		/// </summary>
		/// <param name="strInput"></param>
		/// <returns></returns>
		public bool ParseFunction(string strInput) 
		{
            // Discards the tree and returns only the result.
            return ParseFunction(strInput, out ParsedObject parsedObj);
		}		
		/// <summary>
		/// Parse an expression and give back the parse tree
		/// </summary>
		/// <param name="strInput">the expression to parse</param>
		/// <param name="parsedObject">the parse tree as generated for a correct expression</param>
		/// <returns></returns>
		bool I_TIParser.ParseExpression(string strInput, out ParsedObject parsedObject) 
		{
			// Explicit interface implementation: on the class itself, the name ParseExpression
			// belongs to the grammar method.
			return this.ParseExp(strInput, out parsedObject); 
		}

		/// <summary>
		/// Parse an expression
		/// </summary>
		/// <param name="strInput">the expression to parse</param>
		/// <returns>true iff the expression is syntactically correct</returns>
		bool I_TIParser.ParseExpression(string strInput) 
		{
			// Discards the tree and returns only the result.
			return this.ParseExp(strInput, out ParsedObject parsedObject);
		}

		/// <summary>
		/// Get the name of the font used by this target
		/// </summary>
		string I_TIParser.FontName 
		{
			get 
			{
				// A fixed font name, whatever the calculator model.
				return "Ti92Pluspc";
			}
		}

		/// <summary>
		/// Exposes the lexer's function dictionary.
		/// </summary>
		FunctionDictionary I_TIParser.Functions 
		{
			get 
			{
				return this._lexer.Functions;
			}
		}

		/// <summary>
		/// Turn a parsed program, function or expression into the calculator's token bytes
		/// </summary>
		/// <param name="parsedObject">the parse tree as generated for a correct input</param>
		/// <param name="tokenizedBytes">a 2-byte big-endian length followed by the tokens</param>
		/// <returns>true iff the parsed object could be tokenized</returns>
		bool I_TIParser.Tokenize(ParsedObject parsedObject, out byte[] tokenizedBytes)
		{
			tokenizedBytes = null;

			// A failed parse leaves the input string as Data, which is not an ElementBase, so
			// tokenizing it fails with SyntaxError at position 0.
			ElementBase element = parsedObject.Data as ElementBase;
			if (element == null)
			{
				_lastTokenizingError = new TokenizationErrorInfo(ProgramEditorResourceManager.GlobalResources.LoadString("SyntaxError"), 0);
				return false;
			}

			// FileDataObject reports the size first, and the element is then written into a buffer
			// of exactly that length from offset 0.
			FileDataObject dataObject = new FileDataObject(element);
			tokenizedBytes = new byte[dataObject.Length];
			dataObject.WriteObject(tokenizedBytes, 0);
			return true;
		}
		/// <summary>
		/// Detokenize a program
		/// </summary>
		/// <param name="tokenizedBytes">The bytes to detokenize</param>
		/// <param name="start">the location of the 2-byte length in the byte array</param>
		/// <param name="length">the length of the program data, including the 2-byte length</param>
		/// <param name="strProgram">the program text</param>
		/// <returns>true if the detokenization was successful</returns>
		bool I_TIParser.DetokenizeProgram(byte[] tokenizedBytes, int start, int length, out string strProgram)
		{
			// A program is read with the program body reader.
			return DetokenizeUserDefined(tokenizedBytes, start, length, false, out strProgram);
		}
		/// <summary>
		/// Detokenize a function, in its Func...EndFunc or its one-line form
		/// </summary>
		/// <param name="tokenizedBytes">The bytes to detokenize</param>
		/// <param name="start">the location of the 2-byte length in the byte array</param>
		/// <param name="length">the length of the function data, including the 2-byte length</param>
		/// <param name="strFunction">the function text</param>
		/// <returns>true if the detokenization was successful</returns>
		bool I_TIParser.DetokenizeFunction(byte[] tokenizedBytes, int start, int length, out string strFunction)
		{
			// A function is read with the function body reader, or as a single expression.
			return DetokenizeUserDefined(tokenizedBytes, start, length, true, out strFunction);
		}
		/// <summary>
		/// Detokenize a program or a function: its parameter list, then its body
		/// </summary>
		/// <param name="tokenizedBytes">The bytes to detokenize</param>
		/// <param name="start">the location of the 2-byte length in the byte array</param>
		/// <param name="length">the length of the data, including the 2-byte length</param>
		/// <param name="bFunction">true for a function, false for a program</param>
		/// <param name="strText">the program or function text</param>
		/// <returns>true if the detokenization was successful</returns>
		protected bool DetokenizeUserDefined(byte[] tokenizedBytes, int start, int length, bool bFunction, out string strText)
		{
			strText = null;
			// Reading starts at the last byte and moves toward start.
			int nPosition = start + length - 1;

			try
			{
				// The last byte must be the USER_DEFINED tag.
				if (tokenizedBytes[nPosition] != (byte)MiscTags.USER_DEFINED)
					throw new DetokenizationException(bFunction ? "Function expected" : "Program expected");
				// The tag byte and the three bytes below it are skipped without being read.
				nPosition -= 4;

				DetokenParameterList detokParameters = new DetokenParameterList();
				// The parameter list lies nearest the end, so it is read first.
				nPosition -= DetokenizeEngine(tokenizedBytes, nPosition, detokParameters);

				DetokenBase detokBody;
				// A program always uses a program block. A function uses a function block when the
				// next bytes are the command tag followed, downward, by FUNC_TAG, and otherwise a
				// single expression.
				if (!bFunction)
					detokBody = new DetokenProgramBlock();
				else if (tokenizedBytes[nPosition] == (byte)MiscTags.COMMAND_TAG && tokenizedBytes[nPosition - 1] == (byte)CommandTags.FUNC_TAG)
					detokBody = new DetokenFunctionBlock();
				else
					detokBody = new DetokenExpression();
				nPosition -= DetokenizeEngine(tokenizedBytes, nPosition, detokBody);

				//an expression leaves the end of the function to us
				if (detokBody is DetokenExpression)
				{
					// The one-line form ends with an END_OF_SEGMENT tag, consumed here.
					if (tokenizedBytes[nPosition] != (byte)MiscTags.END_OF_SEGMENT_TAG)
						throw new DetokenizationException("End of function expected");
					nPosition--;
				}

				// After everything is read, the position must sit at start+1, the second of the
				// two length bytes. Any other value means the length and the content disagree.
				if (nPosition != start + 1)
					throw new DetokenizationException("Length mismatch");

				// The output puts the parameter list on the first line and the body after a
				// newline.
				System.Text.StringBuilder sb = new System.Text.StringBuilder();
				detokParameters.OutputToken(sb);
				sb.Append('\n');
				detokBody.OutputToken(sb);
				strText = sb.ToString();
				return true;
			}
			catch (Exception e)
			{
				// Every exception, including an index outside the array, is recorded with the
				// position reached and reported as false.
				_lastTokenizingError = new TokenizationErrorInfo(e.Message, nPosition);
				return false;
			}
		}
		/// <summary>
		/// Detokenize an expression
		/// </summary>
		/// <param name="tokenizedBytes">The bytes to detokenize</param>
		/// <param name="start">the location of the 2-byte length in the byte array</param>
		/// <param name="length">the length of the expression data, including the 2-byte length</param>
		/// <param name="strExpression">the expression text</param>
		/// <returns>true if the detokenization was successful</returns>
		bool I_TIParser.DetokenizeExpression(byte[] tokenizedBytes, int start, int length, out string strExpression)
		{
			strExpression = null;
			// Reading starts at the last byte. There is no USER_DEFINED header to check here.
			int nPosition = start + length - 1;

			try
			{
				DetokenExpression detokExpression = new DetokenExpression();
				// The engine returns the bytes consumed, which moves the position down.
				nPosition -= DetokenizeEngine(tokenizedBytes, nPosition, detokExpression);

				// As with programs, reading must end at start+1.
				if (nPosition != start + 1)
					throw new DetokenizationException("Expression length mismatch");

				System.Text.StringBuilder sb = new System.Text.StringBuilder();
				detokExpression.OutputToken(sb);
				strExpression = sb.ToString();
				return true;
			}
			catch (Exception e)
			{
				// The position reached goes into the error.
				_lastTokenizingError = new TokenizationErrorInfo(e.Message, nPosition);
				return false;
			}
		}
		/// <summary>
		/// Set by Tokenize and by the detokenize methods. A successful call does not clear it.
		/// </summary>
		TokenizationErrorInfo I_TIParser.LastTokenizingError 
		{
			get 
			{
				return _lastTokenizingError;
			}
		}
		#endregion
	}
}
