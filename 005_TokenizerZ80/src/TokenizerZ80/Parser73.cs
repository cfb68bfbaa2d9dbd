/*
 * Recursive-descent parser that checks source text against a calculator program grammar and hands
 * text to its lexer for conversion to token bytes and back. Each Parse method tries one grammar
 * rule. It peeks tokens from the lexer and moves them between three stacks as it examines and
 * accepts them. On success it pops the rule's parts off the accept stack, pushes one combined
 * token in their place and notifies the optional reduce delegate. A method returns false when its
 * rule does not begin at the next token, and throws ParseErrorException once a rule has committed
 * and then meets a bad token. ParseProgram and the I_TIParser ParseExpression entry points reset
 * the stacks, run the top rule, demand EOF and turn a ParseErrorException into a false result
 * stored in LastError, while Tokenize and the Detokenize methods call the same lexer without using
 * the stacks.
 */
#region using statements

using System;
using System.Collections;

using TIParserLib;
using TIFunctionDictionary;

#endregion

namespace TokenizerZ80
{
	/// <summary>
	/// The Parser parses Strings in the consistency of given TI-Syntax using the corresponding Lexer
	/// </summary>
	public class Parser73 : I_TIParser
	{
		#region Class-level variables

		// Object-Variables
		protected Lexer73		_lexer = null;

        // after parsing
        protected byte []		_bLastTokenizedInput = null;
        /// <summary>
        /// Set by Tokenize only after its input checks pass, to whatever the lexer returned, so it
        /// can be null after a failed tokenization; parsing never touches it.
        /// </summary>
        public byte [] LastTokenizedInput
        {
            get { return _bLastTokenizedInput; }
        }

		// Parsing stacks:
		protected Stack _stkIncomingTokens;
		/// <summary>
		/// Tokens flow between three stacks. PeekToken fills the incoming stack from the lexer,
		/// ExamineToken moves its top onto this looking-at stack, and AcceptToken moves the top of
		/// this stack to the accept stack. ThrowTokensBack returns looked-at tokens to the incoming
		/// stack, which is how a rule backs out of a token it only inspected.
		/// </summary>
		protected Stack _stkLookingAtTokens;
		/// <summary>
		/// Holds accepted terminals and the combined tokens built by reductions, oldest at the
		/// bottom; a successful rule leaves one token here for its caller to reduce.
		/// </summary>
		protected Stack _stkAcceptStack;

		// Stuff for Reduce-Delegates:
		protected ReduceEventDelegate	_reduceDelegate = null;
		/// <summary>
		/// Filled by ReduceBegin and read by the current rule before ReduceFinalize, with index 0
		/// as the earliest part of the rule. It is shared, so no other parse method may run between
		/// a ReduceBegin and its ReduceFinalize, or the array would be replaced before the delegate
		/// sees it.
		/// </summary>
		protected TokenInfo []			_aryReduceList = null;

		// The last error that occured: (for I_TIParser interface)
		protected ParseErrorException	_lastError = null;

		#endregion
	
		#region Constructor and initialization routines

		/// <summary>
		/// Constructor of the Parser. Creates the corresponding Lexer.
		/// </summary>
		public Parser73()
		{
			// One lexer serves every parse, tokenize and detokenize call on this instance; each
			// parse restarts it through InitializeParseSesssion.
			_lexer = new Lexer73();
		}

		/// <summary>
		/// The method clears the parse sesssion and prepares it for reparsing.
		/// </summary>
		/// <param name="strInput"></param>
		protected void InitializeParseSesssion(String strInput)
		{
            // Fresh stacks drop anything left from an earlier parse, including tokens and partial
            // results abandoned when a ParseErrorException was thrown, before the lexer is
            // restarted on the new text.
            _stkIncomingTokens = new Stack();
			_stkLookingAtTokens = new Stack();
			_stkAcceptStack = new Stack();

			_lexer.StartTokenizing(strInput);
		}

		/// <summary>
		/// Called by the Parser to set the Delegates to the functions
		/// That handle the Reduce Events.
		/// </summary>
        public ReduceEventDelegate ReduceDelegate
        {
            // Write-only; while it is null, reductions still happen on the accept stack but no one
            // is notified.
            set { _reduceDelegate = value; }
        }

		/// <summary>
		/// Get the last Parse Error that occured.
		/// </summary>
		public ParseErrorException LastError
		{
			get { return _lastError; }
		}

		#endregion
	
		#region Parsing helper functions

		/// <summary>
		/// When called, The parser requests a token from the lexer and returns the information to the
		/// Parser while still storing it.
		/// </summary>
		/// <returns></returns>
		protected TokenInfo PeekToken()
		{
			// Lookahead comes from the incoming stack first, so tokens returned by ThrowTokensBack
			// are read again before the lexer is asked for new ones. Repeated calls without an
			// ExamineToken between them return the same token and fetch nothing.
			if(_stkIncomingTokens.Count > 0)
			{
				return (TokenInfo)_stkIncomingTokens.Peek();
			}

			try
			{
				_stkIncomingTokens.Push(_lexer.GetNextToken());
			}
			catch(LexerException ex)
			{
				// A lexer failure becomes a parse error one character wide, placed one before the
				// lexer's current input position.
				throw ( new ParseErrorException( ex.Message, _lexer.GetInputPosition() - 1, 1 ) );
			}

			return (TokenInfo)_stkIncomingTokens .Peek();
		}

		/// <summary>
		/// Called, when the parse wasn't successfull and the tokens that where looked at need to be reparsed again.
		/// This is necessary, because only tokens that are accepted are removed from the Token Stream.
		/// </summary>
		/// <param name="count"></param>
		protected void ThrowTokensBack(int count)
		{
			// Popping the looking-at stack and pushing onto the incoming stack restores the
			// original order: after examining A then B, ThrowTokensBack(2) leaves A on top, so
			// PeekToken returns A again. Count must not exceed the looking-at stack's size, or Pop
			// throws InvalidOperationException.
			for(int i = 0; i < count; i++)
			{
				_stkIncomingTokens.Push(_stkLookingAtTokens.Pop());
			}
		}

		/// <summary>
		/// Accept one token after ExamineToken was called before just after all stuff in a Rule was successfull.
		/// </summary>
		protected void AcceptToken()
		{
			// Needs a prior ExamineToken, and accepts the most recently examined token. Rules
			// often examine a token, peek past it and only then accept it, which gives them two
			// tokens of lookahead.
			_stkAcceptStack.Push(_stkLookingAtTokens.Pop());
		}

		/// <summary>
		/// Looks at a certain Token, not removing it from the Token Stream.
		/// </summary>
		protected void ExamineToken()
		{
			// PeekToken must have run first, since the incoming stack may be empty and Pop would
			// then throw.
			_stkLookingAtTokens.Push(_stkIncomingTokens.Pop());
		}

		/// <summary>
		/// Called just before the reduce event to get items from the Accept Stack
		/// </summary>
		/// <param name="nTokenCount"></param>
		protected void ReduceBegin(int nTokenCount)
		{
			// A count of zero gives an empty array and pops nothing.
			_aryReduceList = new TokenInfo[nTokenCount];

			for(int i = 0; i < nTokenCount; i++)
			{
				// Filling from the end puts the parts back in source order: with '{', ELIST, '}'
				// on the accept stack ('}' on top), ReduceBegin(3) yields ['{', ELIST, '}'].
				_aryReduceList[nTokenCount - 1 - i] = (TokenInfo)_stkAcceptStack.Pop();
			}
		}

		/// <summary>
		/// Call just after the reduce fase has finished and the delegates have been called.
		/// </summary>
		/// <param name="newToken"></param>
		protected void ReduceFinalize(TokenInfo newToken)
		{
			// The new token takes the place of the popped parts on the accept stack, so the
			// caller's next ReduceBegin picks it up as one item.
			_stkAcceptStack.Push(newToken);

			// The delegate receives the new token together with the parts collected by the
			// preceding ReduceBegin.
			if(_reduceDelegate != null)
				_reduceDelegate(new ReduceEventInfo(newToken, _aryReduceList));
		}
		#endregion

		#region Actual Parsing Methods

		// Parses Numbers (see grammar in ParseObject )
		protected bool ParseNumber()
		{
			// Number, variable, string and constant tokens are each wrapped into one named token
			// whose value is the terminal itself; on a mismatch the token stays unconsumed and
			// false is returned.
			if(PeekToken().TokenName == "number")
			{
				ExamineToken();
				AcceptToken();

				ReduceBegin(1);
					ReduceFinalize(new TokenInfo("NUMBER", _aryReduceList[0]));

				return true;
			}

			return false;					
		}

		// Parses Variables ( see grammar in ParseObject )
		protected bool ParseVariable()
		{
            if (PeekToken().TokenName == "variable")
            {
                ExamineToken();
                AcceptToken();

                ReduceBegin(1);
                    ReduceFinalize(new TokenInfo("VARIABLE", _aryReduceList[0]));

                return true;
            }

            else if (PeekToken().TokenName == "list")
            {
                // A list name may take an index in parentheses; the list token and '(' are
                // accepted before the index expression is parsed.
                ExamineToken(); AcceptToken();

                if (PeekToken().TokenName == "(")
                {
                    ExamineToken(); AcceptToken();

                    if (!ParseExpression())
                        throw (new ParseErrorException(
                            ProgramEditorResourceManager.GlobalResources.LoadString("SyntaxError"),
                            PeekToken().Position, PeekToken().Length));

                    // The closing parenthesis may be left out when the line or statement ends
                    // right after the index, so CR and ':' are allowed here but not consumed.
                    if (PeekToken().TokenName != ")" && PeekToken().TokenName != "CR" && PeekToken().TokenName != ":")
                        throw (new ParseErrorException(
                            ProgramEditorResourceManager.GlobalResources.LoadString("Expected)"),
                            PeekToken().Position, PeekToken().Length));

                    // With ')' the parts are list, '(', EXPR and ')'; without it only the first
                    // three. Either way the resulting VARIABLE carries the list token at index 0.
                    if (PeekToken().TokenName == ")")
                    {
                        ExamineToken(); AcceptToken();

                        ReduceBegin(4);
                    }
                    else
                        ReduceBegin(3);

                    ReduceFinalize(new TokenInfo("VARIABLE", _aryReduceList[0]));

                    return true;
                }

                // A list name with no index reduces alone.
                ReduceBegin(1);
                    ReduceFinalize(new TokenInfo("VARIABLE", _aryReduceList[0]));

                return true;
            }

			return false;

		}

		// Parses Strings (see grammar in ParseObject )
		protected bool ParseString()
		{
			if(PeekToken().TokenName == "string")
			{
				ExamineToken();
				AcceptToken();

				ReduceBegin(1);
                    ReduceFinalize(new TokenInfo("STRING", _aryReduceList[0]));

				return true;
			}
			return false;
		}

		/// <summary>
		/// Label text does not go through normal token lookup. Any buffered lookahead is discarded
		/// and the lexer rewound to the start of the token on top of the incoming stack, so
		/// ReadLabel scans the raw characters from there. The LABELNAME token is pushed straight
		/// onto the accept stack without a reduce event, and its position is the lexer position
		/// taken before reading.
		/// </summary>
		protected bool ParseLabelName()
		{
			if(_stkIncomingTokens.Count > 0)
			{
				_lexer.ResetInput(PeekToken().Position);
				_stkIncomingTokens.Clear();
			}

			int position = _lexer.GetInputPosition();
			String strIdentifier;

			if (_lexer.ReadLabel(out strIdentifier))
			{
				_stkAcceptStack.Push(new TokenInfo("LABELNAME", strIdentifier, position, strIdentifier.Length));

				return true;
			}

			return false;
		}

		/// <summary>
		/// Uses the same rewind-and-read approach as ParseLabelName, but through ReadIdentifier,
		/// and pushes IDENTIFIER directly with no reduce event.
		/// </summary>
		protected bool ParseProgramName()
		{
			if(_stkIncomingTokens.Count > 0)
			{
				_lexer.ResetInput(PeekToken().Position);
				_stkIncomingTokens.Clear();
			}

			int position = _lexer.GetInputPosition();
			String strIdentifier;

			if (_lexer.ReadIdentifier(out strIdentifier))
			{
				// A name longer than eight characters is an error spanning the whole name; a
				// nine-letter name at position 20 reports position 20, length 9.
				if(strIdentifier.Length > 8)
				{
					throw new ParseErrorException(
						ProgramEditorResourceManager.GlobalResources.LoadString("ProgramName8"),
						position, strIdentifier.Length);
				}

				_stkAcceptStack.Push(new TokenInfo("IDENTIFIER", strIdentifier, position, strIdentifier.Length));

				return true;
			}

			return false;
		}

		// Parses a constant ( see grammar in ParseObject )
		protected bool ParseConstant()
		{
			if(PeekToken().TokenName == "constant")
			{
				ExamineToken();
				AcceptToken();

				ReduceBegin(1);
                    ReduceFinalize(new TokenInfo("CONSTANT", _aryReduceList[0]));

				return true;
			}

			return false;
		}


		/// <summary>
		/// ParseObject: Parses numbers, variables, strings, lists, 
		///				and constants.
		/// </summary>
		/// <returns></returns>
        protected bool ParseObject()
        {
            // If a number:
            if (ParseNumber())
            {
                // Each alternative has already reduced itself to one token, which is wrapped again
                // here as OBJECT.
                ReduceBegin(1);
                    ReduceFinalize(new TokenInfo("OBJECT", _aryReduceList[0]));

                return true;
            }

            // If a variable:
            if (ParseVariable())
            {
                ReduceBegin(1);
                    ReduceFinalize(new TokenInfo("OBJECT", _aryReduceList[0]));

                return true;
            }

            // If a string:
            if (ParseString())
            {
                ReduceBegin(1);
                    ReduceFinalize(new TokenInfo("OBJECT", _aryReduceList[0]));

                return true;
            }

            // If a list:
            if (ParseList())
            {
                ReduceBegin(1);
                    ReduceFinalize(new TokenInfo("OBJECT", _aryReduceList[0]));

                return true;
            }

            // If a constant:
            if (ParseConstant())
            {
                ReduceBegin(1);
                    ReduceFinalize(new TokenInfo("OBJECT", _aryReduceList[0]));

                return true;
            }

            // if a program name:
            if (PeekToken().TokenName == "program")
            {
                // A program token must be followed by a program name read straight from the source
                // text. The two parts reduce to a STATEMENT token, not an OBJECT, whose value is
                // the program token.
                this.ExamineToken();
                this.AcceptToken();

                if (!this.ParseProgramName())
                    throw (new ParseErrorException(
                        ProgramEditorResourceManager.GlobalResources.LoadString("ExpectedProgramName"),
                        PeekToken().Position, PeekToken().Length));

                this.ReduceBegin(2);
                    this.ReduceFinalize(new TokenInfo(
                        "STATEMENT", _aryReduceList[0]));

                return true;
            }
            return false;
        }

        // Parses user-defined functions.
        protected bool ParseUserFunction()
        {
            // A user function token may stand alone or be followed by '(' and an argument list.
            // The name is only examined at first so the next token can be peeked, and it is
            // accepted in both branches.
            if ( PeekToken().TokenName != "userfunction" ) {
                return( false );
            }

            int position = this.PeekToken().Position;

            ExamineToken();

            if ( PeekToken().TokenName == "(" ) {
                // Accepts the examined name, then examines and accepts '('.
                AcceptToken();
                ExamineToken();
                AcceptToken();

                if ( !ParseEList() )
                    throw ( new ParseErrorException(
                        ProgramEditorResourceManager.GlobalResources.LoadString("ExpectedParameterList"),
                        PeekToken().Position, PeekToken().Length));

                // As with list indexes, ')' may be omitted before CR or ':'.
                if ( PeekToken().TokenName != ")" && PeekToken().TokenName != "CR" && PeekToken().TokenName != ":" ) {
                    throw ( new ParseErrorException(") expected", PeekToken().Position,
                        PeekToken().Length) );
                }

                if ( PeekToken().TokenName == ")") {
                    ExamineToken();
                    AcceptToken();

                        // Parts are name, '(', ELIST and the optional ')'; the FUNCTION token
                        // carries the name token.
                        ReduceBegin(4);
                } else {
                        ReduceBegin(3);
                }

                ReduceFinalize(new TokenInfo("FUNCTION", _aryReduceList[0]));

                return true;                
            }

            AcceptToken();

            ReduceBegin(1);
                ReduceFinalize(new TokenInfo("FUNCTION", _aryReduceList[0]));

                return true;
        
        }


		// Parses TI-Functions (see grammar in ParseLvl2 )
		protected bool ParseFunction()
		{
            // Handles built-in function tokens and the dim token. The token's Value is cast to
            // FunctionEntry, whose Overloads give the allowed argument counts. The function token
            // is examined first so that a ')' right after it can be recognised as an empty
            // argument list.
            int position;
            bool ok = false;

            if ( PeekToken().TokenName != "function" && PeekToken().TokenName != "dim" ) {
                return( false );
            }

			FunctionEntry fe = (FunctionEntry)PeekToken().Value;

			// Position and length of the function token are kept so that a bad argument count is
			// reported on the function name rather than on its arguments.
			position = PeekToken().Position;
			int length = PeekToken().Length;

			ExamineToken();
			if( PeekToken().TokenName == ")")
			{
				AcceptToken();
				ExamineToken();
				AcceptToken();

				ReduceBegin(2);

					// An empty call passes only if some overload has Count 0 or NoParameterLimit
					// set.
					foreach (ParameterList l in fe.Overloads)
					{
						if (l.Count == 0 || l.NoParameterLimit)
							ok = true;
					}

					if (!ok)
						throw (new ParseErrorException(ProgramEditorResourceManager.GlobalResources.LoadString("BadParameterCount"), position, length));

					ReduceFinalize(new TokenInfo("FUNCTION", _aryReduceList[0]));

				return true;
			}
			
			AcceptToken();

			// Otherwise at least one argument expression must follow.
			if (!ParseEList())
				throw (new ParseErrorException(
					ProgramEditorResourceManager.GlobalResources.LoadString("ExpectedParameterList"), 
					PeekToken().Position, PeekToken().Length));

			if(PeekToken().TokenName != ")" && PeekToken().TokenName != "CR" && PeekToken().TokenName != ":")
				throw (new ParseErrorException(
					ProgramEditorResourceManager.GlobalResources.LoadString("Expected)"), 
					PeekToken().Position, PeekToken().Length));

			// Parts are function, ELIST and the optional ')', so the ELIST sits at index 1 in both
			// cases.
			if(PeekToken().TokenName == ")")
			{
				ExamineToken();
				AcceptToken();

				ReduceBegin(3);
			}
			else
				ReduceBegin(2);

			// The ELIST value holds one entry per argument. Three arguments pass if any overload
			// has Count 3 or NoParameterLimit, and otherwise BadParameterCount is thrown.
			ArrayList l1 = (ArrayList)_aryReduceList[1].Value;

				foreach (ParameterList l in fe.Overloads)
				{
					if (l.Count == l1.Count || l.NoParameterLimit)
						ok = true;
				}

				if (!ok)
					throw (new ParseErrorException(ProgramEditorResourceManager.GlobalResources.LoadString("BadParameterCount"), position, length));

				ReduceFinalize(new TokenInfo("FUNCTION", _aryReduceList[0]));

			return true;
		}

		// Parses a list (sequence of expressions seperated by commas, see grammar in ParseObject )
		protected bool ParseList()
		{
			// Braces are required on both sides, and an empty list is rejected because ParseEList
			// needs at least one expression.
			if(PeekToken().TokenName != "{")
			{
				return false;
			}			

			ExamineToken();
			AcceptToken();

			if(!ParseEList())
				throw (new ParseErrorException(
					ProgramEditorResourceManager.GlobalResources.LoadString("ExpectedExpressionList"), 
					PeekToken().Position, PeekToken().Length));

			if(PeekToken().TokenName != "}")
				throw (new ParseErrorException(
					ProgramEditorResourceManager.GlobalResources.LoadString("Expected}"), 
					PeekToken().Position, PeekToken().Length));

			ExamineToken();
			AcceptToken();

			// Parts are '{', ELIST and '}'; the LIST token carries the ELIST at index 1.
			ReduceBegin(3);
                ReduceFinalize(new TokenInfo("LIST", _aryReduceList[1]));

			return true;
		}
		
		/// <summary>
		/// Builds a comma-separated expression list whose Value is one ArrayList that grows in
		/// place. The first expression is wrapped as ELIST holding a one-item list. Each further ',
		/// expr' becomes an ELISTEND that is appended to that same ArrayList, and a new ELIST token
		/// is pushed around it. For '1,2,3' the final list holds the first EXPR and two ELISTEND
		/// tokens, so its Count equals the number of expressions.
		/// </summary>
		protected bool ParseEList()
		{
			if(!ParseExpression())
			{
				return false;
			}
			ReduceBegin(1);
				ArrayList exprlist = new ArrayList(4);
				exprlist.Add(_aryReduceList[0]);
				ReduceFinalize(new TokenInfo("ELIST", exprlist));

			while(true)
			{
				if(!ParseEndEList())
					break;

				// Parts are the running ELIST and the new ELISTEND.
				ReduceBegin(2);
                    ((ArrayList)_aryReduceList[0].Value).Add(_aryReduceList[1]);
                    ReduceFinalize(new TokenInfo("ELIST", _aryReduceList[0].Value));
			}

			return true;
		}

		/// <summary>
		/// A comma commits to another expression, so a trailing comma is an error rather than the
		/// end of the list.
		/// </summary>
		protected bool ParseEndEList()
		{
			if(PeekToken().TokenName == ",")
			{
				ExamineToken();
				AcceptToken();

				if(!ParseExpression())
					throw (new ParseErrorException(
						ProgramEditorResourceManager.GlobalResources.LoadString("ExpectedExpression"), 
						PeekToken().Position, PeekToken().Length));

				// Parts are ',' and EXPR; ELISTEND carries the EXPR.
				ReduceBegin(2);
					ReduceFinalize(new TokenInfo("ELISTEND", _aryReduceList[1]));

				return true;
			}
			return false;
		}

		/// <summary>
		/// Parses elements separated by CR or ':'. ParseStatement accepts an empty statement at CR,
		/// ':' or EOF, so blank lines and leading separators are consumed as empty elements. The
		/// block ends when a separator is followed by a token no element can start with, such as
		/// end or else.
		/// </summary>
		protected bool ParseEBlock()
		{
			if(!ParseElement())
			{
				return false;
			}
			ReduceBegin(1);
				ReduceFinalize(new TokenInfo("EBLOCK", _aryReduceList[0]));

			while(true)
			{
				if(PeekToken().TokenName != "CR" && PeekToken().TokenName != ":")
					break;

				ExamineToken();
				AcceptToken();
				
				if(!ParseElement())
				{
					// The separator before the failed element is moved from the accept stack back
					// to the looking-at stack and then to the incoming stack. It stays unconsumed
					// for the caller, which in the if and loop rules must see it before 'end'.
					_stkLookingAtTokens.Push(_stkAcceptStack.Pop());
					ThrowTokensBack(1);
					return true;
				}

				// Parts are the running EBLOCK, the separator and the new ELEMENT.
				ReduceBegin(3);
					ReduceFinalize(new TokenInfo("EBLOCK", _aryReduceList[0]));
			}
			return true;
		}

		/// <summary>
		/// Tightest-binding level: a parenthesised expression or a single object. Here the closing
		/// ')' is mandatory, unlike after function arguments.
		/// </summary>
		protected bool ParseLvl1()
		{
			if(PeekToken().TokenName == "(")
			{
				ExamineToken();
				AcceptToken();
				
				if(!ParseExpression())
					throw (new ParseErrorException(
						ProgramEditorResourceManager.GlobalResources.LoadString("SyntaxError"), 
						PeekToken().Position, PeekToken().Length));

				if(PeekToken().TokenName != ")")
					throw (new ParseErrorException(
						ProgramEditorResourceManager.GlobalResources.LoadString("Expected)"), 
						PeekToken().Position, PeekToken().Length));

				ExamineToken();
				AcceptToken();

				// Parts are '(', EXPR and ')'; LVL1 carries index 0.
				ReduceBegin(3);
					ReduceFinalize(new TokenInfo("LVL1", _aryReduceList[0]));

				return true;
		
			}
			if(ParseObject())
			{
				ReduceBegin(1);
					ReduceFinalize(new TokenInfo("LVL1", _aryReduceList[0]));

				return true;
			}

			return false;
		}

		/// <summary>
		/// Function calls are tried before plain operands; each alternative leaves one token, which
		/// is rewrapped as LVL2.
		/// </summary>
		protected bool ParseLvl2()
		{
			if (ParseFunction())
			{
				ReduceBegin(1);
					ReduceFinalize(new TokenInfo("LVL2", _aryReduceList[0]));

				return true;
			}

            if (ParseUserFunction())
            {
                ReduceBegin(1);
                    ReduceFinalize(new TokenInfo("LVL2", _aryReduceList[0]));

                return true;
            }

            if(ParseLvl1())
			{
				ReduceBegin(1);
					ReduceFinalize(new TokenInfo("LVL2", _aryReduceList[0]));

				return true;
			}
			return false;
		}

		/// <summary>
		/// Optional unit conversion suffix: operand, unit, convert, unit. With no unit token after
		/// the operand, the LVL2 token is left on the accept stack unchanged and the method still
		/// succeeds.
		/// </summary>
		protected bool ParseLvl25()
		{	
			if(!ParseLvl2())
				return false;

			if (PeekToken().TokenName == "unit")
			{
				ExamineToken();
				AcceptToken();

                if (PeekToken().TokenName != "convert")
                {
                    throw (
                        new ParseErrorException(
                        ProgramEditorResourceManager.GlobalResources.LoadString("ExpectedConvert"),
                        PeekToken().Position, PeekToken().Length));
                }

                ExamineToken();
                AcceptToken();

                if (PeekToken().TokenName != "unit")
                {
                    throw (
                        new ParseErrorException(
                        ProgramEditorResourceManager.GlobalResources.LoadString("ExpectedUnit"),
                        PeekToken().Position, PeekToken().Length));
                }

                ExamineToken();
                AcceptToken();

                ReduceBegin(4);
                    // Parts are operand, source unit, convert and target unit; both unit tokens
                    // carry FunctionEntry values.
                    int src = ((FunctionEntry)_aryReduceList[1].Value).Tag;
                    int dest = ((FunctionEntry)_aryReduceList[3].Value).Tag;
                    // The two tags must match above their low four bits. Tags 0x21 and 0x25 both
                    // shift to 0x2 and pass, while 0x21 and 0x31 give 0x2 and 0x3 and raise
                    // UnitMismatch at the convert token.
                    if ((src >> 4) != (dest >> 4))
                    {
                        throw (
                            new ParseErrorException(
                            ProgramEditorResourceManager.GlobalResources.LoadString("UnitMismatch"),
                            _aryReduceList[2].Position, _aryReduceList[2].Length));
                    }

                    // The result takes the operand's Value rather than the operand token itself.
                    ReduceFinalize(new TokenInfo("LVL25", _aryReduceList[0].Value));

				return true;
            }


			return true;
		}

		/// <summary>
		/// Applies postfix operators left to right to one LVL25 operand, each step reducing the
		/// running result and the operator into a new LVL3. The degrees operator may be followed by
		/// a number-minutes group and then a number-seconds group.
		/// </summary>
		protected bool ParseLvl3()
		{
			if(!ParseLvl25())
				return false;

			while(true)
			{
				if(PeekToken().TokenName == "!" || PeekToken().TokenName == "%" ||
					PeekToken().TokenName == "radians" ||
					PeekToken().TokenName == "squared" || PeekToken().TokenName == "cubed" ||
					PeekToken().TokenName == "inverse")
				{
					ExamineToken();
					AcceptToken();
		
					// Parts are the running result and the postfix operator.
					ReduceBegin(2);
						ReduceFinalize(new TokenInfo("LVL3", _aryReduceList[0]));

				} else if(PeekToken().TokenName == "degrees")
				{
					ExamineToken();
					AcceptToken();

					ReduceBegin(2);
						ReduceFinalize(new TokenInfo("LVL3", _aryReduceList[0]));

					if(PeekToken().TokenName == "number")
					{
						// The number is only examined; if no minutes token follows, it is thrown
						// back so later rules can read it as an operand.
						ExamineToken();
						if(PeekToken().TokenName != "minutes")
							ThrowTokensBack(1);
						else
						{
							AcceptToken();
							ExamineToken();
							AcceptToken();

							// Parts are the running LVL3, the number and the minutes mark; the
							// result has no value.
							ReduceBegin(3);
								ReduceFinalize(new TokenInfo("LVL3", null));

							// If no number follows the minutes mark, the loop ends at once and no
							// further postfix operator is applied.
							if(PeekToken().TokenName == "number")
							{
								ExamineToken();
								if(PeekToken().TokenName != "seconds")
									ThrowTokensBack(1);
								else
								{
									AcceptToken();
									ExamineToken();
									AcceptToken();

									// Same pattern for seconds; afterwards the loop goes on and
									// may apply more postfix operators.
									ReduceBegin(3);
										ReduceFinalize(new TokenInfo("LVL3", null));
								}
							}
							else
								break;
						}

					}
					else
						break;
				}
				else
					break;
			}

			// The final result is wrapped once more so the caller always gets a single LVL3 token.
			ReduceBegin(1);
				ReduceFinalize(new TokenInfo("LVL3", _aryReduceList[0]));

			return true;
		}

		/// <summary>
		/// Power and root chains: each '^' or xroot with its operand is collected as END4 and
		/// merged into the running LVL4 from the left, so '2^3^2' groups as (2^3)^2.
		/// </summary>
		protected bool ParseLvl4()
		{
			if(!ParseLvl3())
				return false;

			while(true)
			{
				if(!ParseEnd4())
					break;

				ReduceBegin(2);
					ReduceFinalize(new TokenInfo("LVL4", _aryReduceList[0]));			
			}

			ReduceBegin(1);
				ReduceFinalize(new TokenInfo("LVL4", _aryReduceList[0]));

			return true;
		}

		protected bool ParseEnd4()
		{
			if(PeekToken().TokenName == "^")
			{
				ExamineToken();
				
				AcceptToken();

				// The right operand may be negated, as in '2^-3': ParseLvl5 is tried when
				// ParseLvl3 fails, and it covers a leading negation token.
				if(!ParseLvl3() && !ParseLvl5())
					throw (new ParseErrorException(
						ProgramEditorResourceManager.GlobalResources.LoadString("SyntaxError"), 
						PeekToken().Position, PeekToken().Length));

				// Parts are the operator and its operand; END4 carries the operator token.
				ReduceBegin(2);
					ReduceFinalize(new TokenInfo("END4", _aryReduceList[0]));

				return true;
			}

			if(PeekToken().TokenName == "xroot")
			{
				ExamineToken();
				AcceptToken();

				if(!ParseLvl3() && !ParseLvl5())
					throw (new ParseErrorException(
						ProgramEditorResourceManager.GlobalResources.LoadString("SyntaxError"), 
						PeekToken().Position, PeekToken().Length));

				ReduceBegin(2);
					ReduceFinalize(new TokenInfo("END4", _aryReduceList[0]));

				return true;
			}
			return false;
		}

		/// <summary>
		/// Prefix negation binds looser than powers, so '-2^2' parses the power first and then
		/// negates it. Negation may repeat, since its operand is parsed by this same method.
		/// </summary>
		protected bool ParseLvl5()
		{
			if(PeekToken().TokenName == "negation")
			{
				ExamineToken();
				AcceptToken();

				if(!ParseLvl5())
					throw (new ParseErrorException(
						ProgramEditorResourceManager.GlobalResources.LoadString("SyntaxError"), 
						PeekToken().Position, PeekToken().Length));

				// Parts are the negation token and its operand.
				ReduceBegin(2);
					ReduceFinalize(new TokenInfo("LVL5", _aryReduceList[0]));

				return true;			
			}
			if(!ParseLvl4())
				return false;

			ReduceBegin(1);
				ReduceFinalize(new TokenInfo("LVL5", _aryReduceList[0]));

			return true;
		}

		/// <summary>
		/// Combinations and permutations sit between negation and multiplication and chain left to
		/// right.
		/// </summary>
		protected bool ParseLvl55()
		{
			if(!ParseLvl5())
				return false;

			while( PeekToken().TokenName == "combinations" || PeekToken().TokenName == "permutations")
			{
				ExamineToken();
				AcceptToken();

				if(!ParseLvl5())
					throw (new ParseErrorException(
						ProgramEditorResourceManager.GlobalResources.LoadString("SyntaxError"), 
						PeekToken().Position, PeekToken().Length));

				// Parts are left operand, operator and right operand.
				ReduceBegin(3);
					ReduceFinalize(new TokenInfo("LVL5.5", _aryReduceList[0]));

			}

			ReduceBegin(1);
				ReduceFinalize(new TokenInfo("LVL5.5", _aryReduceList[0]));

			return true;
		}

		/// <summary>
		/// Multiplication level; each END6 is merged into the running LVL6 from the left.
		/// </summary>
		protected bool ParseLvl6()
		{
			if(!ParseLvl55())
				return false;

			while(true)
			{
				if(!ParseEnd6())
					break;

				ReduceBegin(2);
					ReduceFinalize(new TokenInfo("LVL6", _aryReduceList[0]));			
			}

			ReduceBegin(1);
				ReduceFinalize(new TokenInfo("LVL6", _aryReduceList[0]));

			return true;
		}

		/// <summary>
		/// An explicit operator (*, /, b/c, int/) takes a Lvl55 operand. Without one, any following
		/// value that ParseLvl5 accepts is taken as an implied product, as in '2X' or '3(4)', so
		/// this returns false only when no such value follows.
		/// </summary>
		protected bool ParseEnd6()
		{
			if(PeekToken().TokenName == "*" || PeekToken().TokenName == "/" || 
				PeekToken().TokenName == "b/c" || PeekToken().TokenName == "int/")
			{
				ExamineToken();

				AcceptToken();

				if(!ParseLvl55())
					throw (new ParseErrorException(
						ProgramEditorResourceManager.GlobalResources.LoadString("SyntaxError"), 
						PeekToken().Position, PeekToken().Length));

				ReduceBegin(2);
					ReduceFinalize(new TokenInfo("END6", _aryReduceList[0]));

				return true;
			}

			if(ParseLvl5())
			{


				// Implied products reduce only the operand, so END6 carries the operand rather
				// than an operator.
				ReduceBegin(1);
					ReduceFinalize(new TokenInfo("END6", _aryReduceList[0]));

				return true;
			}

			return false;
		}

		/// <summary>
		/// Addition and subtraction over Lvl6 operands, merged left to right; the binary '-' token
		/// is distinct from the negation token handled in ParseLvl5.
		/// </summary>
		protected bool ParseLvl7()
		{
			if(!ParseLvl6())
				return false;

			while(true)
			{
				if(!ParseEnd7())
					break;

				ReduceBegin(2);
					ReduceFinalize(new TokenInfo("LVL7", _aryReduceList[0]));			
			}

			ReduceBegin(1);
				ReduceFinalize(new TokenInfo("LVL7", _aryReduceList[0]));

			return true;
		}

		protected bool ParseEnd7()
		{
			// Either sign commits to a Lvl6 operand; parts are the sign and the operand.
			if(PeekToken().TokenName == "+")
			{
				ExamineToken();
				AcceptToken();

				if(!ParseLvl6())
					throw (new ParseErrorException(
						ProgramEditorResourceManager.GlobalResources.LoadString("SyntaxError"), 
						PeekToken().Position, PeekToken().Length));

				ReduceBegin(2);
					ReduceFinalize(new TokenInfo("END7", _aryReduceList[0]));

				return true;
			}
			if(PeekToken().TokenName == "-")
			{
				ExamineToken();
				AcceptToken();

				if(!ParseLvl6())
					throw (new ParseErrorException(
						ProgramEditorResourceManager.GlobalResources.LoadString("SyntaxError"), 
						PeekToken().Position, PeekToken().Length));

				ReduceBegin(2);
					ReduceFinalize(new TokenInfo("END7", _aryReduceList[0]));

				return true;
			}
			return false;
		}

		/// <summary>
		/// At most one relational operator is taken. In '1&lt;2&lt;3' the second '&lt;' is left for
		/// the caller, and at the top level it ends up reported as an unexpected token.
		/// </summary>
		protected bool ParseLvl8()
		{
			if(!ParseLvl7())
				return false;
			
			switch(PeekToken().TokenName)
			{
				case ">":
				case "<":
				case ">=":
				case "<=":
				case "=":
				case "!=":

					ExamineToken();
					AcceptToken();

					if(!ParseLvl7())
						throw (new ParseErrorException(
							ProgramEditorResourceManager.GlobalResources.LoadString("SyntaxError"), 
							PeekToken().Position, PeekToken().Length));

					// Parts are left operand, operator and right operand; the LVL8 token has no
					// value.
					ReduceBegin(3);
						ReduceFinalize(new TokenInfo("LVL8", null));

					return true;
			}

			ReduceBegin(1);
				ReduceFinalize(new TokenInfo("LVL8", _aryReduceList[0]));

			return true;
		}

		/// <summary>
		/// 'and' chains over relational results; each step merges the running LVL10 and an END10
		/// into a new LVL10 with no value.
		/// </summary>
		protected bool ParseLvl10()
		{
			if(!ParseLvl8())
				return false;

			while(true)
			{
				if(!ParseEnd10())
					break;

				ReduceBegin(2);
                    ReduceFinalize(new TokenInfo("LVL10", null));			
			}

			ReduceBegin(1);
				ReduceFinalize(new TokenInfo("LVL10", _aryReduceList[0]));

			return true;
		}

		protected bool ParseEnd10()
		{
			if(PeekToken().TokenName == "and")
			{
				ExamineToken();
				AcceptToken();

				if(!ParseLvl8())
					throw (new ParseErrorException(
						ProgramEditorResourceManager.GlobalResources.LoadString("SyntaxError"), 
						PeekToken().Position, PeekToken().Length));

				ReduceBegin(2);
				// END10 carries the right operand at index 1, not the operator.
				ReduceFinalize(new TokenInfo("END10", _aryReduceList[1]));

				return true;
			}
			return false;
		}

		/// <summary>
		/// 'or' chains over LVL10 results in the same way, making it the loosest-binding operator.
		/// </summary>
		protected bool ParseLvl11()
		{
			if(!ParseLvl10())
				return false;

			while(true)
			{
				if(!ParseEnd11())
					break;

				ReduceBegin(2);
					ReduceFinalize(new TokenInfo("LVL11", null));			
			}

			ReduceBegin(1);
				ReduceFinalize(new TokenInfo("LVL11", _aryReduceList[0]));

			return true;
		}

		protected bool ParseEnd11()
		{
			if(PeekToken().TokenName == "or")
			{
				ExamineToken();
				AcceptToken();

				if(!ParseLvl10())
					throw (new ParseErrorException(
						ProgramEditorResourceManager.GlobalResources.LoadString("SyntaxError"), 
						PeekToken().Position, PeekToken().Length));

				ReduceBegin(2);
				// END11 carries the right operand at index 1.
				ReduceFinalize(new TokenInfo("END11", _aryReduceList[1]));

				return true;
			}
			return false;
		}

		/// <summary>
		/// Entry to the whole precedence chain, from 'or' at the loose end down to parenthesised
		/// and object operands.
		/// </summary>
		protected bool ParseExpression()
		{
			if(!ParseLvl11())
				return false;

			ReduceBegin(1);
				ReduceFinalize(new TokenInfo("EXPR", _aryReduceList[0]));

			return true;
		}

		/// <summary>
		/// Tries in order a command with optional arguments, goto or label with a raw label name,
		/// an empty statement, and an expression with an optional store or conversion suffix. The
		/// empty statement consumes nothing, so callers must consume the CR, ':' or EOF themselves.
		/// </summary>
		protected bool ParseStatement()
		{
            int position, length;
            bool ok = false;

			if(PeekToken().TokenName == "command")
			{
                // Position and length of the command token are kept so that a bad argument count
                // points at the command name.
                FunctionEntry fe = (FunctionEntry)PeekToken().Value;

                position = PeekToken().Position;
                length = PeekToken().Length;

                ExamineToken();
				AcceptToken();

				// Arguments follow the command directly, and their count must equal some
				// overload's Count unless one has NoParameterLimit.
				if(ParseEList())
				{
					ReduceBegin(2);

                        ArrayList l1 = (ArrayList)_aryReduceList[1].Value;

                        foreach (ParameterList l in fe.Overloads)
                        {
                            if (l.Count == l1.Count || l.NoParameterLimit)
                                ok = true;
                        }

                        if (!ok)
                            throw (new ParseErrorException(ProgramEditorResourceManager.GlobalResources.LoadString("BadParameterCount"), position, length));

                        ReduceFinalize(new TokenInfo("STATEMENT", null));

					return true;
				}

				// No arguments: allowed only by an overload with zero parameters or no limit.
				ReduceBegin(1);

                    foreach (ParameterList l in fe.Overloads)
                    {
                        if (l.Count == 0 || l.NoParameterLimit)
                            ok = true;
                    }

                    if (!ok)
                        throw (new ParseErrorException(ProgramEditorResourceManager.GlobalResources.LoadString("BadParameterCount"), position, length));

                    ReduceFinalize(new TokenInfo("STATEMENT", _aryReduceList[0]));

				return true;
			}
			
			if(PeekToken().TokenName == "goto")
			{
				ExamineToken();
				AcceptToken();
				
				// The label name is read raw from the source text, bypassing normal token lookup.
				if(!ParseLabelName())
					throw (new ParseErrorException(
						ProgramEditorResourceManager.GlobalResources.LoadString("ExpectedLabelName"), 
						PeekToken().Position, PeekToken().Length));

				ReduceBegin(2);
					ReduceFinalize(new TokenInfo("STATEMENT", _aryReduceList[0]));

				return true;
			}		

			if(PeekToken().TokenName == "label")
			{
				ExamineToken();
				AcceptToken();

				if(!ParseLabelName())
					throw (new ParseErrorException(
						ProgramEditorResourceManager.GlobalResources.LoadString("ExpectedLabelName"), 
						PeekToken().Position, PeekToken().Length));

				ReduceBegin(2);
				ReduceFinalize(new TokenInfo("STATEMENT", _aryReduceList[0]));

				return true;
			}

			if(PeekToken().TokenName == "CR" || PeekToken().TokenName == "EOF" || PeekToken().TokenName == ":")
			{
				// ReduceBegin(0) pops nothing, so the delegate receives an empty part list for an
				// empty statement.
				ReduceBegin(0);
				ReduceFinalize(new TokenInfo("STATEMENT", null));

				return true;
			}

			if(!ParseExpression())
				return false;

			if(PeekToken().TokenName == "store")
				{
					ExamineToken();
					AcceptToken();

					// After a store token the target is either a dim call or a variable, including
					// an indexed list element; anything else raises ExpectedVariableName.
					if(PeekToken().TokenName == "dim")
					{
						if(!ParseFunction())
							throw(new ParseErrorException(
								ProgramEditorResourceManager.GlobalResources.LoadString("SyntaxError"), 
								PeekToken().Position, PeekToken().Length));
					}
					else if(!ParseVariable())
						throw(new ParseErrorException(
						ProgramEditorResourceManager.GlobalResources.LoadString("ExpectedVariableName"), 
						PeekToken().Position, PeekToken().Length));

					// Parts are the value expression, the store token and the target.
					ReduceBegin(3);
						ReduceFinalize(new TokenInfo("STATEMENT", null));

					return true;
				}

				// A conversion suffix takes no operand; the STATEMENT carries the expression's
				// Value.
				if(PeekToken().TokenName == "conversion")
				{
					ExamineToken();
					AcceptToken();

					ReduceBegin(2);
                        ReduceFinalize(new TokenInfo("STATEMENT", _aryReduceList[0].Value));

					return true;
				}

			ReduceBegin(1);
				ReduceFinalize(new TokenInfo("STATEMENT", _aryReduceList[0]));

			return true;
		}

		protected bool ParseElement()
		{
			// Tries an if form, then a loop, then a plain statement; each success is wrapped as
			// ELEMENT.
			if(ParseIfStatement())
			{
				ReduceBegin(1);
					ReduceFinalize(new TokenInfo("ELEMENT", _aryReduceList[0]));

				return true;
			}

			if(ParseLoop())
			{
				ReduceBegin(1);
					ReduceFinalize(new TokenInfo("ELEMENT", _aryReduceList[0]));

				return true;
			}

			if(ParseStatement())
			{
				ReduceBegin(1);
					ReduceFinalize(new TokenInfo("ELEMENT", _aryReduceList[0]));

				return true;
			}

			return false;
		}

		/// <summary>
		/// Two forms. 'if cond' followed by 'then' opens a block form ending in 'end', with an
		/// optional 'else' block. Without 'then', only the condition is reduced and the next
		/// element is left to the enclosing block.
		/// </summary>
		protected bool ParseIfStatement()
		{
			if(PeekToken().TokenName != "if")
			{
				return false;
			}

			ExamineToken();
			AcceptToken();

			if(!ParseExpression())
				throw (new ParseErrorException(
					ProgramEditorResourceManager.GlobalResources.LoadString("ExpectedExpression"), 
					PeekToken().Position, PeekToken().Length));

			if(PeekToken().TokenName != "CR" && PeekToken().TokenName != ":")
				throw (new ParseErrorException(
					ProgramEditorResourceManager.GlobalResources.LoadString("ExpectedCR"), 
					PeekToken().Position, PeekToken().Length));
			// The separator is only examined so the token after it can be checked for 'then'.
			ExamineToken();

			if(PeekToken().TokenName == "then")
			{
				// Accepts the separator examined above, then 'then' itself.
				AcceptToken();
				ExamineToken();
				AcceptToken();

				if(PeekToken().TokenName != "CR" && PeekToken().TokenName != ":")
					throw (new ParseErrorException(
						ProgramEditorResourceManager.GlobalResources.LoadString("ExpectedCR"), 
						PeekToken().Position, PeekToken().Length));
				ExamineToken();
				AcceptToken();

				if(!ParseEBlock())
					throw (new ParseErrorException(
						ProgramEditorResourceManager.GlobalResources.LoadString("ExpectedStatementBlock"), 
						PeekToken().Position, PeekToken().Length));

				if(PeekToken().TokenName != "CR" && PeekToken().TokenName != ":")
					throw (new ParseErrorException(
						ProgramEditorResourceManager.GlobalResources.LoadString("ExpectedCR"), 
						PeekToken().Position, PeekToken().Length));
				ExamineToken();

				AcceptToken();

				if(PeekToken().TokenName == "else")
				{
					ExamineToken();
					AcceptToken();

					if(PeekToken().TokenName != "CR" && PeekToken().TokenName != ":")
						throw (new ParseErrorException(
							ProgramEditorResourceManager.GlobalResources.LoadString("ExpectedCR"), 
							PeekToken().Position, PeekToken().Length));
					ExamineToken();
					AcceptToken();

					if(!ParseEBlock())
						throw (new ParseErrorException(
							ProgramEditorResourceManager.GlobalResources.LoadString("ExpectedStatementBlock"), 
							PeekToken().Position, PeekToken().Length));

					if(PeekToken().TokenName != "CR" && PeekToken().TokenName != ":")
						throw (new ParseErrorException(
							ProgramEditorResourceManager.GlobalResources.LoadString("ExpectedCR"), 
							PeekToken().Position, PeekToken().Length));
					// The separator is examined first and only accepted once 'end' is confirmed
					// behind it.
					ExamineToken();

					if(PeekToken().TokenName != "end")
						throw (new ParseErrorException(
							ProgramEditorResourceManager.GlobalResources.LoadString("ExpectedEnd"), 
							PeekToken().Position, PeekToken().Length));
					AcceptToken();
				
					ExamineToken();
					AcceptToken();

					// Parts: if, EXPR, separator, then, separator, EBLOCK, separator, else,
					// separator, EBLOCK, separator, end, twelve in all.
					ReduceBegin(12);
						ReduceFinalize(new TokenInfo("IFSTATEMENT", null));

					return true;
				}
				
				if(PeekToken().TokenName != "end")
					throw (new ParseErrorException(
						ProgramEditorResourceManager.GlobalResources.LoadString("ExpectedEnd"), 
						PeekToken().Position, PeekToken().Length));
				ExamineToken();
				AcceptToken();

				// Without else the parts are if, EXPR, separator, then, separator, EBLOCK,
				// separator, end, eight in all.
				ReduceBegin(8);
					ReduceFinalize(new TokenInfo("IFSTATEMENT", null));

				return true;
			}
			else
			{
				// Returns the separator to the incoming stack, so the enclosing ParseEBlock
				// consumes it and parses the following line as a separate element; the result
				// holds only if and EXPR.
				ThrowTokensBack(1);
				ReduceBegin(2);
				ReduceFinalize(new TokenInfo("IFSTATEMENT", null));

				return true;
			}
		}
			
		/// <summary>
		/// Each loop method returns false only when its keyword is absent, so at most one of them
		/// consumes input.
		/// </summary>
		protected bool ParseLoop()
		{
			if(ParseForLoop())
				return true;

			if(ParseWhileLoop())
				return true;

			if(ParseRepeatLoop())
				return true;

			return false;
		}

		/// <summary>
		/// 'for' is followed by a comma list and a mandatory ')'. The body starts with the
		/// separator after ')', which ParseEBlock takes as an empty first statement.
		/// </summary>
		protected bool ParseForLoop()
		{
			if(PeekToken().TokenName != "for")
			{
				return false;
			}

            int position = PeekToken().Position;
            int length = PeekToken().Length;

            ExamineToken();
			AcceptToken();

			if(!ParseEList())
				throw (new ParseErrorException(
					ProgramEditorResourceManager.GlobalResources.LoadString("ExpectedForParameters"), 
					PeekToken().Position, PeekToken().Length));

			if(PeekToken().TokenName != ")")
				throw (new ParseErrorException(
					ProgramEditorResourceManager.GlobalResources.LoadString("Expected)"), 
					PeekToken().Position, PeekToken().Length));
			ExamineToken();
			AcceptToken();

			if(!ParseEBlock())
				throw (new ParseErrorException(
					ProgramEditorResourceManager.GlobalResources.LoadString("ExpectedStatementBlock"), 
					PeekToken().Position, PeekToken().Length));

			if(PeekToken().TokenName != "CR" && PeekToken().TokenName != ":")
				throw (new ParseErrorException(
					ProgramEditorResourceManager.GlobalResources.LoadString("ExpectedCR"), 
					PeekToken().Position, PeekToken().Length));
			// The separator before end is examined first and accepted once end is confirmed.
			ExamineToken();


			if(PeekToken().TokenName != "end")
				throw (new ParseErrorException(
					ProgramEditorResourceManager.GlobalResources.LoadString("ExpectedEnd"), 
					PeekToken().Position, PeekToken().Length));
			AcceptToken();

			ExamineToken();
			AcceptToken();


			// Parts are for, ELIST, ')', EBLOCK, separator and end.
			ReduceBegin(6);
            // The list must hold three or four expressions: 'A,1,10' or 'A,1,10,2' pass, while two
            // or five raise the error at the for token.
            int i = ((ArrayList)_aryReduceList[1].Value).Count;
            if (i != 3 && i != 4) {
                throw (new ParseErrorException("Incorrect number of parameters given to For loop", position, length));
            }

			ReduceFinalize(new TokenInfo("FORLOOP", null));

			return true;
		}

		/// <summary>
		/// The rule needs no separator of its own after the condition: the line break that follows
		/// is taken by ParseEBlock as an empty first statement. Parts are while, EXPR, EBLOCK,
		/// separator and end.
		/// </summary>
		protected bool ParseWhileLoop()
		{
			if(PeekToken().TokenName != "while")
			{
				return false;
			}

			ExamineToken();
			AcceptToken();

			if(!ParseExpression())
				throw (new ParseErrorException(
					ProgramEditorResourceManager.GlobalResources.LoadString("ExpectedCondition"), 
					PeekToken().Position, PeekToken().Length));

			if(!ParseEBlock())
				throw (new ParseErrorException(
					ProgramEditorResourceManager.GlobalResources.LoadString("ExpectedStatementBlock"), 
					PeekToken().Position, PeekToken().Length));

			if(PeekToken().TokenName != "CR" && PeekToken().TokenName != ":")
				throw (new ParseErrorException(
					ProgramEditorResourceManager.GlobalResources.LoadString("ExpectedCR"), 
					PeekToken().Position, PeekToken().Length));
			ExamineToken();

			if(PeekToken().TokenName != "end")
				throw (new ParseErrorException(
					ProgramEditorResourceManager.GlobalResources.LoadString("ExpectedEnd"), 
					PeekToken().Position, PeekToken().Length));
			AcceptToken();

			ExamineToken();
			AcceptToken();

			ReduceBegin(5);
				ReduceFinalize(new TokenInfo("WHILELOOP", null));

			return true;
		}

		/// <summary>
		/// Same layout as ParseWhileLoop, with the repeat keyword; the five parts reduce to
		/// REPEATLOOP.
		/// </summary>
		protected bool ParseRepeatLoop()
		{
			if(PeekToken().TokenName != "repeat")
			{
				return false;
			}

			ExamineToken();
			AcceptToken();

			if(!ParseExpression())
				throw (new ParseErrorException(
					ProgramEditorResourceManager.GlobalResources.LoadString("ExpectedCondition"), 
					PeekToken().Position, PeekToken().Length));

			if(!ParseEBlock())
				throw (new ParseErrorException(
					ProgramEditorResourceManager.GlobalResources.LoadString("ExpectedStatementBlock"), 
					PeekToken().Position, PeekToken().Length));

			if(PeekToken().TokenName != "CR" && PeekToken().TokenName != ":")
				throw (new ParseErrorException(
					ProgramEditorResourceManager.GlobalResources.LoadString("ExpectedCR"), 
					PeekToken().Position, PeekToken().Length));
			ExamineToken();

			if(PeekToken().TokenName != "end")
				throw (new ParseErrorException(
					ProgramEditorResourceManager.GlobalResources.LoadString("ExpectedEnd"), 
					PeekToken().Position, PeekToken().Length));
			AcceptToken();

			ExamineToken();
			AcceptToken();

			ReduceBegin(5);
				ReduceFinalize(new TokenInfo("REPEATLOOP", null));

			return true;
		}
		#endregion

		#region Public Methods for External Callers of Parser

		// (Unused)
		public String LastParseErrorString
		{
			// Always null; parse errors are read through LastError or LastParseError.
			get{ return null; }
		}

		/// <summary>
		/// Parses a TI-Program
		/// </summary>
		/// <param name="strInput"></param>
		/// <returns></returns>
		public bool ParseProgram(String strInput, out ParsedObject parsedObject)
		{
            // parsedObject is set on every path that returns, and on failure it still wraps the
            // input text.
            parsedObject = null;
			InitializeParseSesssion(strInput);

			bool parsed = false;

			try
			{
				// The whole program is one statement block that must be followed directly by EOF.
				parsed = ParseEBlock();
				
				if(parsed)
				{
					if(PeekToken().TokenName == "EOF")
					{
						// The reduction to START is the last reduce event the delegate sees for a
						// successful parse.
						ReduceBegin(1);
						ReduceFinalize(new TokenInfo("START", _aryReduceList[0]));

						parsedObject = new ParsedObject(strInput);
						return true;
					}
					else
					{
						// A block that stops early, for example at a stray 'end', leaves that
						// token next, and it is reported as unexpected at its position.
						this._lastError = new ParseErrorException(
							ProgramEditorResourceManager.GlobalResources.LoadString("UnexpectedToken"), 
							PeekToken().Position, PeekToken().Length);

						parsedObject = new ParsedObject(strInput);
						return false;
					}
				}
				else
				{
					this._lastError = new ParseErrorException(
						ProgramEditorResourceManager.GlobalResources.LoadString("UnexpectedToken"), 
						PeekToken().Position, PeekToken().Length);

					parsedObject = new ParsedObject(strInput);
					return false;
				}
			}
			catch(ParseErrorException e)
			{
				// Only ParseErrorException is caught; the exception is kept for LastError and
				// LastParseError.
				this._lastError = e;

				parsedObject = new ParsedObject(strInput);
				return false;
			}
		}

		/// <summary>
		/// This is a shortened version of ParseProgram
		/// </summary>
		/// <param name="strInput"></param>
		/// <returns></returns>
		public bool ParseProgram(String strInput)
		{
			ParsedObject po;
			return ParseProgram(strInput, out po);
		}

		/// <summary>
		/// Parses an Expression.
		/// Implementation of I_TIParser
		/// </summary>
		/// <param name="strInput"></param>
		/// <returns></returns>
		bool I_TIParser.ParseExpression(String strInput, out ParsedObject parsedObject)
		{
            // Same flow as ParseProgram, but the top rule is a single expression and a failed
            // ParsedObject wraps null instead of the input text.
            parsedObject = null;
			InitializeParseSesssion(strInput);

			bool parsed = false;

			try
			{
				parsed = ParseExpression();
				
				if(parsed)
				{
					if(PeekToken().TokenName == "EOF")
					{
						ReduceBegin(1);
						ReduceFinalize(new TokenInfo("START", _aryReduceList[0]));

						parsedObject = new ParsedObject(strInput);
						return true;
					}
					else
					{
						this._lastError = new ParseErrorException(
							ProgramEditorResourceManager.GlobalResources.LoadString("UnexpectedToken"), 
							PeekToken().Position, PeekToken().Length);

						parsedObject = new ParsedObject(null);
						return false;
					}
				}
				else
				{
					this._lastError = new ParseErrorException(
						ProgramEditorResourceManager.GlobalResources.LoadString("UnexpectedToken"), 
						PeekToken().Position, PeekToken().Length);

					parsedObject = new ParsedObject(null);
					return false;
				}
			}
			catch(ParseErrorException e)
			{
				this._lastError = e;

				parsedObject = new ParsedObject(null);
				return false;
			}
		}
		/// <summary>
		/// This is a shortened version of ParseExpression implmenting I_TIParser
		/// </summary>
		/// <param name="strInput"></param>
		/// <returns></returns>
		bool I_TIParser.ParseExpression(String strInput)
		{
			ParsedObject po;
			// Explicit interface members can only be called through the interface, hence the cast.
			return ((I_TIParser)this).ParseExpression(strInput, out po);
		}


		/// <summary>
		/// Determines whether or not the Parser supports Programs
		/// </summary>
		public Boolean SupportsPrograms
		{
			get { return true; }
		}

		/// <summary>
		/// Determines whether or not the Parser supports Expressions
		/// </summary>
		public Boolean SupportsExpressions
		{
			get { return true; }
		}

		/// <summary>
		/// Determines whether or not the Parser supports Functions
		/// </summary>
		public Boolean SupportsFunctions
		{
			get { return false; }
		}



		/// <summary>
		/// Implementation of I_TKZBase
		/// </summary>
		public ParseErrorException LastParseError
		{
			get{ return _lastError; }
		}

		/// <summary>
		/// Works from the text stored in the ParsedObject, not from the parse stacks. A null object
		/// or non-string Data returns false and leaves LastTokenizedInput unchanged.
		/// </summary>
		public bool Tokenize(ParsedObject parsedObject, out byte[] tokenizedBytes)
		{
            tokenizedBytes = null;
			if(parsedObject == null)
				return false;
			if(!(parsedObject.Data is String))
				return false;
			bool bTokenized = _lexer.Tokenize((String)parsedObject.Data, out tokenizedBytes);
			_bLastTokenizedInput = tokenizedBytes;
			return bTokenized;		
		}

		/// <summary>
		/// The lexer is given the range with its first two bytes skipped: start 10 and length 50
		/// become offset 12 and 48 bytes.
		/// </summary>
		public bool DetokenizeProgram(byte[] tokenizedBytes, int start, int length, out string strProgram)
		{
			// Detokenize the output
			if (_lexer.DeTokenize(out strProgram, tokenizedBytes, start+2, length-2))
			{
				return true;
			}
			return false;		
		}

		/// <summary>
		/// Uses the same two-byte offset as DetokenizeProgram.
		/// </summary>
		public bool DetokenizeExpression(byte[] tokenizedBytes, int start, int length, out string strExpression)
		{
			// Detokenize the output
			if (_lexer.DeTokenize(out strExpression, tokenizedBytes, start+2, length-2))			
			{
				// All okay
				return true;
			}
			return false;		
		}

        /// <summary>
        /// Consistent with SupportsFunctions, no function text is produced: the output is empty and
        /// the result false.
        /// </summary>
        public bool DetokenizeFunction(byte[] tokenizedBytes, int start, int length, out string strFunction)
        {
            strFunction = "";
            return false;
        }

		/// <summary>
		/// Returns the Function Dictionary being used by the Lexer.
		/// Implementation of I_TIParser
		/// </summary>
		public FunctionDictionary Functions
		{
			get{ return _lexer.Functions; }
		}

		/// <summary>
		/// The Name of the font to display tokens in.
		/// </summary>

        public string FontName
        {
            get
            {
                return "Ti73pc";
            }
        }

		/// <summary>
		/// Name of the device being emulated / supported.
		/// </summary>
		public string DeviceName
		{
			get {return "TI-83 Plus";}
		}

		/// <summary>
		/// Tokenizing failures are kept by the lexer, apart from the parse errors in LastError.
		/// </summary>
		public TokenizationErrorInfo LastTokenizingError
		{
			get{return _lexer.LastTokenizingError;}
		}

		#endregion

        /* These following functions do nothing for this implementation. */
        
        bool I_TIParser.ParseFunction(string strInput, out ParsedObject parsedObject) {
            // Function parsing is not offered here; both ParseFunction overloads return false and
            // parse nothing.
            parsedObject = null;
            return( false );
        }

        bool I_TIParser.ParseFunction(string strInput) {
            return( false );
        }

	}
}
