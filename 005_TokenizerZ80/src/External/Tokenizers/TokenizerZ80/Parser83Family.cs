/*
 * Recursive-descent parser that checks the syntax of TI-83-family program and expression text, and
 * passes tokenizing and detokenizing to a Lexer83Family it owns. Tokens move through three stacks:
 * PeekToken pulls one token from the lexer into the incoming stack, ExamineToken moves it to the
 * looking-at stack, AcceptToken commits it to the accept stack, and ThrowTokensBack returns
 * examined tokens to the incoming stack. On success, each sub-parser replaces the symbols it
 * consumed at the top of the accept stack with one named TokenInfo, using ReduceBegin followed by
 * ReduceFinalize, which also notifies the optional reduce delegate. The grammar runs from
 * statement blocks through control structures and statements down to expression levels Lvl11
 * (or/xor) through Lvl1 (parentheses and operands). The public entry points rebuild the stacks,
 * parse, require EOF, and record any ParseErrorException in the last-error field instead of
 * letting it escape.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TIParserLib;
using TIFunctionDictionary;

namespace TokenizerZ80
{
	/// <summary>
	/// All parse state lives in instance fields, so an instance can run only one parse at a time;
	/// each entry point recreates the stacks first, so anything left over from an aborted parse is
	/// discarded.
	/// </summary>
	public class Parser83Family : I_TIParser
	{
		/// <summary>
		/// Created once in the constructor. It supplies tokens during parsing and also performs the
		/// byte-level Tokenize and DeTokenize calls.
		/// </summary>
		protected Lexer83Family _lexer;

		/// <summary>
		/// Holds whatever byte array the lexer returned from the most recent Tokenize call,
		/// including when the lexer reported failure.
		/// </summary>
		protected byte[] _bLastTokenizedInput;

		public byte[] LastTokenizedInput
		{
			get { return _bLastTokenizedInput; }
		}
		
		/// <summary>
		/// Lookahead buffer. It holds tokens already read from the lexer but not yet examined, so
		/// repeated peeks do not advance the lexer.
		/// </summary>
		protected Stack _stkIncomingTokens;
		/// <summary>
		/// Tokens that were examined but not yet committed. They can be pushed back onto the
		/// incoming stack with ThrowTokensBack when a tentative match fails.
		/// </summary>
		protected Stack _stkLookingAtTokens;
		/// <summary>
		/// Parse stack of committed tokens and reduced nonterminals. After a successful sub-parse,
		/// its single result token sits on top.
		/// </summary>
		protected Stack _stkAcceptStack;

		/// <summary>
		/// Optional callback, settable only. When null, reductions happen silently.
		/// </summary>
		protected ReduceEventDelegate _reduceDelegate = null;
		/// <summary>
		/// Children of the reduction in progress, oldest first. Every ReduceBegin replaces it, and
		/// any nested parse call overwrites it, so callers read it only between ReduceBegin and the
		/// matching ReduceFinalize.
		/// </summary>
		protected TokenInfo[] _aryReduceList = null;
		/// <summary>
		/// Assigned only on the failure paths of the entry points. A successful parse leaves the
		/// earlier value in place.
		/// </summary>
		protected ParseErrorException _lastError = null;

		/// <summary>
		/// The subclass value is passed through to the lexer, which determines
		/// CompatibilityVersion, Functions and the byte tables used by Tokenize.
		/// </summary>
		public Parser83Family( TI83FamilySubclass type )
		{
			_lexer = new Lexer83Family(type);
		}

		public int CompatibilityVersion
		{
			get { return _lexer.CompatibilityVersion; }
		}

		public ReduceEventDelegate ReduceDelegate
		{
			set	{ _reduceDelegate = value; }
		}

		public ParseErrorException LastError
		{
			get	{ return _lastError; }
		}

		#region Parsing State Utilities
		/// <summary>
		/// Must run before any sub-parser. It gives each parse empty stacks and restarts the lexer
		/// on the new text.
		/// </summary>
		protected void InitializeParseSesssion( string strInput )
		{
			_stkIncomingTokens = new Stack();
			_stkLookingAtTokens = new Stack();
			_stkAcceptStack = new Stack();

			_lexer.StartTokenizing(strInput);
		}

		/// <summary>
		/// Returns the next token without consuming it. It reads exactly one token from the lexer
		/// only when the incoming stack is empty, so calling it many times in a row returns the
		/// same token.
		/// </summary>
		protected TokenInfo PeekToken()
		{
			if( _stkIncomingTokens.Count > 0 )
				return (TokenInfo)_stkIncomingTokens.Peek();

			try
			{
				_stkIncomingTokens.Push(_lexer.GetNextToken());
			}
			catch( LexerException le )
			{
				// Lexer failures are converted into parse errors. The error is one character long
				// and points just before the lexer's current input position.
				throw new ParseErrorException( le.Message, _lexer.GetInputPosition()-1, 1 );
			}

			return (TokenInfo)_stkIncomingTokens.Peek();
		}

		/// <summary>
		/// Reverses ExamineToken for the last count examined tokens. Because both are stacks, the
		/// most recently examined token ends up back on top and is seen first.
		/// </summary>
		protected void ThrowTokensBack( int count )
		{
			for( int n = 0; n < count; n++ )
			{
				_stkIncomingTokens.Push( _stkLookingAtTokens.Pop() );
			}
		}

		/// <summary>
		/// Commits the most recently examined token. ExamineToken must have run first, or the Pop
		/// fails on an empty stack.
		/// </summary>
		protected void AcceptToken()
		{
			_stkAcceptStack.Push( _stkLookingAtTokens.Pop() );
		}

		/// <summary>
		/// Assumes PeekToken has just filled the incoming stack. Every caller peeks before
		/// examining.
		/// </summary>
		protected void ExamineToken()
		{
			_stkLookingAtTokens.Push( _stkIncomingTokens.Pop() );
		}

		/// <summary>
		/// Pops nTokenCount symbols and stores them in source order. For example, with A, B, C on
		/// the accept stack (C on top), ReduceBegin(2) yields [B, C]. A count of 0 gives an empty
		/// array.
		/// </summary>
		protected void ReduceBegin( int nTokenCount )
		{
			_aryReduceList = new TokenInfo[nTokenCount];

			for( int n = 0; n < nTokenCount; n++ )
			{
				_aryReduceList[nTokenCount-1 - n] = (TokenInfo)_stkAcceptStack.Pop();
			}
		}

		/// <summary>
		/// Pushes the replacement symbol first and then reports it, together with the children
		/// popped by the preceding ReduceBegin, to the delegate.
		/// </summary>
		protected void ReduceFinalize( TokenInfo newToken )
		{
			_stkAcceptStack.Push( newToken );
			if( _reduceDelegate != null )
			{
				_reduceDelegate( new ReduceEventInfo( newToken, _aryReduceList ) );
			}
		}
		#endregion

		#region Sub-Parsers
		/// <summary>
		/// Shows the pattern shared by the single-token parsers: peek, examine, accept, then reduce
		/// that one token into a named nonterminal whose Value is the child token.
		/// </summary>
		protected bool ParseNumber()	 // NUMBER
		{
			if( PeekToken().TokenName == "number" )
			{
				ExamineToken();
				AcceptToken();
				ReduceBegin(1);
				ReduceFinalize( new TokenInfo( "NUMBER", _aryReduceList[0] ) );
				return true;
			}
			return false;
		}

		/// <summary>
		/// Accepts three shapes: a plain variable token; a list token with an optional
		/// parenthesised index expression; or a matrix token with an optional parenthesised index
		/// list.
		/// </summary>
		protected bool ParseVariable()	// VARIABLE
		{
			if( PeekToken().TokenName == "variable" )
			{
				ExamineToken();
				AcceptToken();
				ReduceBegin(1);
				ReduceFinalize( new TokenInfo( "VARIABLE", _aryReduceList[0] ) );
				return true;
			}
			else if( PeekToken().TokenName == "list" )
			{
				ExamineToken();
				AcceptToken();
				if( PeekToken().TokenName == "(" )
				{
					ExamineToken();
					AcceptToken();
					// Once "(" is committed, a missing index expression is a hard error rather
					// than a false return.
					if( ParseExpression() == false )
						throw new ParseErrorException( ProgramEditorResourceManager.GlobalResources.LoadString( "SyntaxError" ), PeekToken().Position, PeekToken().Length );
					// The closing parenthesis may be left off when the line or statement ends
					// there, so CR, ":" or EOF are also accepted at this point.
					if( PeekToken().TokenName != ")"
						&& PeekToken().TokenName != "CR"
						&& PeekToken().TokenName != ":"
						&& PeekToken().TokenName != "EOF" )
						throw new ParseErrorException( ProgramEditorResourceManager.GlobalResources.LoadString( "Expected)" ), PeekToken().Position, PeekToken().Length );
					if( PeekToken().TokenName == ")" )
					{
						ExamineToken();
						AcceptToken();
						// Reduces four symbols (list, "(", EXPR, ")") when the parenthesis is
						// present, or three without it.
						ReduceBegin(4);
					}
					else
					{
						ReduceBegin(3);
					}
					ReduceFinalize( new TokenInfo( "VARIABLE", _aryReduceList[0] ) );
					return true;
				}
				else
				{
					ReduceBegin(1);
					ReduceFinalize( new TokenInfo( "VARIABLE", _aryReduceList[0] ) );
					return true;
				}
			}
			else if( PeekToken().TokenName == "matrix" )
			{
				ExamineToken();
				AcceptToken();
				if( PeekToken().TokenName == "(" )
				{
					ExamineToken();
					AcceptToken();
					if( ParseEList() == false )
						throw new ParseErrorException( ProgramEditorResourceManager.GlobalResources.LoadString( "SyntaxError" ), PeekToken().Position, PeekToken().Length );
					// Captured before the optional ")" is consumed, so a wrong index count is
					// reported at the token that follows the index list.
					int nPos = PeekToken().Position;
					if( PeekToken().TokenName != ")"
						&& PeekToken().TokenName != "CR"
						&& PeekToken().TokenName != ":"
						&& PeekToken().TokenName != "EOF" )
						throw new ParseErrorException( ProgramEditorResourceManager.GlobalResources.LoadString( "Expected)" ), PeekToken().Position, PeekToken().Length );
					if( PeekToken().TokenName == ")" )
					{
						ExamineToken();
						AcceptToken();
						ReduceBegin(4);
					}
					else
					{
						ReduceBegin(3);
					}
					// Element 2 is the ELIST whose Value is the list of indices. Exactly two are
					// required, so one index or three indices raises Expected2.
					if( ((ArrayList)_aryReduceList[2].Value).Count != 2 )
						throw new ParseErrorException( ProgramEditorResourceManager.GlobalResources.LoadString( "Expected2" ), nPos, 1 );
					ReduceFinalize( new TokenInfo( "VARIABLE", _aryReduceList[0] ) );
					return true;
				}
				else
				{
					ReduceBegin(1);
					ReduceFinalize( new TokenInfo( "VARIABLE", _aryReduceList[0] ) );
					return true;
				}
			}
			return false;
		}

		protected bool ParseString()	// STRING
		{
			if( PeekToken().TokenName == "string" )
			{
				ExamineToken();
				AcceptToken();
				ReduceBegin(1);
				ReduceFinalize( new TokenInfo( "STRING", _aryReduceList[0] ) );
				return true;
			}
			return false;
		}

		protected bool ParseLabelName()	// LABELNAME
		{
			// this can't be handled by the lexer normally since a double-quote ends a label!
			if( _stkIncomingTokens.Count > 0 )
			{
				// The lexer must reread raw text here. A token that was already peeked is dropped,
				// and the lexer is rewound to that token's start.
				_lexer.ResetInput( ((TokenInfo)PeekToken()).Position );
				_stkIncomingTokens.Clear();
			}
			int nStart = _lexer.GetInputPosition();
			string strLabel;
			if( _lexer.ReadLabel( out strLabel ) )
			{
				// Pushed straight onto the accept stack without ReduceFinalize, so the delegate
				// never receives LABELNAME on its own; it appears only as a child of the enclosing
				// statement.
				_stkAcceptStack.Push( new TokenInfo( "LABELNAME", strLabel, nStart, strLabel.Length ) );
				return true;
			}
			return false;
		}

		protected bool ParseProgramName()	// IDENTIFIER
		{
			if( _stkIncomingTokens.Count > 0 )
			{
				_lexer.ResetInput( ((TokenInfo)PeekToken()).Position );
				_stkIncomingTokens.Clear();
			}
			int nStart = _lexer.GetInputPosition();
			string strIdent;
			if( _lexer.ReadIdentifier( out strIdent ) )
			{
				// Names longer than eight characters are rejected. A nine-character name raises
				// ProgramName8, spanning all nine characters from its start.
				if( strIdent.Length > 8)
					throw new ParseErrorException(ProgramEditorResourceManager.GlobalResources.LoadString("ProgramName8"), nStart, strIdent.Length);
				_stkAcceptStack.Push( new TokenInfo( "IDENTIFIER", strIdent, nStart, strIdent.Length ) );
				return true;
			}
			return false;
		}

		/// <summary>
		/// Matches "[" "[" ROWS "]". The first "[" is only examined, so when the second token is
		/// not "[", ThrowTokensBack restores it and the caller can try something else.
		/// </summary>
		protected bool ParseMatrix()	// [ rows ] ]
		{
			if( PeekToken().TokenName != "[" )
				return false;
			ExamineToken();
			if( PeekToken().TokenName != "[" )
			{
				ThrowTokensBack(1);
				return false;
			}
			AcceptToken();
			if( ParseRows() == false )
				return false;
			if( PeekToken().TokenName != "]" )
				return false;
			ExamineToken();
			AcceptToken();
			// The three symbols are the outer "[", ROWS and the final "]". The inner brackets were
			// already consumed by ParseRow.
			ReduceBegin(3);
			ReduceFinalize( new TokenInfo( "MATRIX", _aryReduceList[1] ) );
			return true;
		}

		protected bool ParseConstant() // CONSTANT
		{
			if( PeekToken().TokenName == "constant" )
			{
				ExamineToken();
				AcceptToken();
				ReduceBegin(1);
				ReduceFinalize( new TokenInfo( "CONSTANT", _aryReduceList[0] ) );
				return true;
			}
			return false;
		}

		/// <summary>
		/// Tries each operand form in a fixed order and wraps whichever matches into an OBJECT.
		/// </summary>
		protected bool ParseObject()	// OBJECT
		{
			if( ParseNumber() )
			{
				ReduceBegin(1);
				ReduceFinalize( new TokenInfo( "OBJECT", _aryReduceList[0] ) );
				return true;
			}
			if( ParseVariable() )
			{
				ReduceBegin(1);
				ReduceFinalize( new TokenInfo( "OBJECT", _aryReduceList[0] ) );
				return true;
			}
			if( ParseString() )
			{
				ReduceBegin(1);
				ReduceFinalize( new TokenInfo( "OBJECT", _aryReduceList[0] ) );
				return true;
			}
			if( ParseList() )
			{
				ReduceBegin(1);
				ReduceFinalize( new TokenInfo( "OBJECT", _aryReduceList[0] ) );
				return true;
			}
			if( ParseMatrix() )
			{
				ReduceBegin(1);
				ReduceFinalize( new TokenInfo( "OBJECT", _aryReduceList[0] ) );
				return true;
			}
			if( ParseConstant() )
			{
				ReduceBegin(1);
				ReduceFinalize( new TokenInfo( "OBJECT", _aryReduceList[0] ) );
				return true;
			}
			// A program keyword followed by a program name reduces to a two-symbol STATEMENT
			// rather than an OBJECT. It still returns true, so ParseLvl1 wraps it like any other
			// operand.
			if( PeekToken().TokenName == "program" )
			{
				ExamineToken();
				AcceptToken();
				if( ParseProgramName() == false )
					throw new ParseErrorException( ProgramEditorResourceManager.GlobalResources.LoadString("ExpectedProgramName"), PeekToken().Position, PeekToken().Length );
				ReduceBegin(2);
				ReduceFinalize( new TokenInfo( "STATEMENT", _aryReduceList[0] ) );
				return true;
			}
			return false;
		}

		/// <summary>
		/// After the userfunction token has been seen, this method returns true or throws; it never
		/// returns false.
		/// </summary>
		protected bool ParseUserFunction() // USERFUNCTION
		{
			if( PeekToken().TokenName != "userfunction" )
				return false;
			int nStart = PeekToken().Position;
			ExamineToken();
			if( PeekToken().TokenName == "(" )
			{
				// The userfunction token is still only examined, so it is accepted first; the "("
				// is then examined and accepted, keeping the accept stack in source order.
				AcceptToken();
				ExamineToken();
				AcceptToken();
				if( ParseEList() == false )
					throw new ParseErrorException( ProgramEditorResourceManager.GlobalResources.LoadString("ExpectedParameterList"), PeekToken().Position, PeekToken().Length );
				if( PeekToken().TokenName != ")"
					&& PeekToken().TokenName != "CR"
					&& PeekToken().TokenName != ":"
					&& PeekToken().TokenName != "EOF" )
					throw new ParseErrorException( ProgramEditorResourceManager.GlobalResources.LoadString("Expected)"), PeekToken().Position, PeekToken().Length );
				if( PeekToken().TokenName == ")" )
				{
					ExamineToken();
					AcceptToken();
					ReduceBegin(4);
				}
				else
				{
					ReduceBegin(3);
				}
				ReduceFinalize( new TokenInfo( "FUNCTION", _aryReduceList[0] ) );
				return true;
			}
			else
			{
				AcceptToken();
				ReduceBegin(1);
				ReduceFinalize( new TokenInfo( "FUNCTION", _aryReduceList[0] ) );
				return true;
			}
		}

		protected bool ParseFunction() // FUNCTION
		{
			int n;
			bool bFoundMatch = false;

			// This is the start of just about everything!
			if( PeekToken().TokenName != "function" && PeekToken().TokenName != "dim" ) // no arguments - must be constant or program
				return false;
			// Read before ExamineToken, while the function token is still the one being peeked.
			// Its FunctionEntry supplies the overloads, and its position supplies the error span.
			FunctionEntry function = (FunctionEntry)PeekToken().Value;
			n = PeekToken().Position;
			int nLen = PeekToken().Length;

			ExamineToken();
			// No separate "(" token is consumed after the function token. An immediate ")" means
			// the call has no arguments.
			if( PeekToken().TokenName == ")" ) // no parameters
			{
				AcceptToken();
				ExamineToken();
				AcceptToken();
				ReduceBegin(2);
				// With no arguments, at least one overload must take zero parameters or have no
				// parameter limit; otherwise BadParameterCount is raised over the function token.
				foreach( ParameterList param in function.Overloads )
				{
					if( param.Count == 0 || param.NoParameterLimit )
						bFoundMatch = true;
				}
				if( bFoundMatch == false )
				{
					throw new ParseErrorException( ProgramEditorResourceManager.GlobalResources.LoadString("BadParameterCount"), n, nLen );
				}
				ReduceFinalize( new TokenInfo( "FUNCTION", _aryReduceList[0] ) );
				return true;
			}
			else
			{
				AcceptToken();
				if( ParseEList() == false )
					throw new ParseErrorException( ProgramEditorResourceManager.GlobalResources.LoadString("ExpectedParameterList"), PeekToken().Position, PeekToken().Length );
				// As with list indexing, the closing parenthesis is optional at CR, ":" or EOF.
				if( PeekToken().TokenName != ")"
					&& PeekToken().TokenName != "CR"
					&& PeekToken().TokenName != ":"
					&& PeekToken().TokenName != "EOF" )
					throw new ParseErrorException( ProgramEditorResourceManager.GlobalResources.LoadString("Expected)"), PeekToken().Position, PeekToken().Length );
				if( PeekToken().TokenName == ")" )
				{
					ExamineToken();
					AcceptToken();
					ReduceBegin(3);
				}
				else
				{
					ReduceBegin(2);
				}
				// Element 1 is the ELIST, and its Value holds one entry per argument. For example,
				// three arguments match only an overload with Count 3 or one with
				// NoParameterLimit.
				ArrayList plist = (ArrayList)_aryReduceList[1].Value;
				foreach( ParameterList param in function.Overloads )
				{
					if( param.Count == plist.Count || param.NoParameterLimit )
						bFoundMatch = true;
				}
				if( bFoundMatch == false )
				{
					throw new ParseErrorException( ProgramEditorResourceManager.GlobalResources.LoadString("BadParameterCount"), n, nLen );
				}
				ReduceFinalize( new TokenInfo( "FUNCTION", _aryReduceList[0] ) );
				return true;
			}
		}

		protected bool ParseList()	// { EList }
		{
			if( PeekToken().TokenName != "{" )
				return false;
			ExamineToken();
			AcceptToken();
			// Once "{" is committed, an empty or invalid list body raises an error instead of
			// returning false.
			if( ParseEList() == false )
				throw new ParseErrorException( ProgramEditorResourceManager.GlobalResources.LoadString("ExpectedExpressionList"), PeekToken().Position, PeekToken().Length );
			if( PeekToken().TokenName != "}" )
				throw new ParseErrorException( ProgramEditorResourceManager.GlobalResources.LoadString("Expected}"), PeekToken().Position, PeekToken().Length );
			ExamineToken();
			AcceptToken();
			ReduceBegin(3);
			ReduceFinalize( new TokenInfo( "LIST", _aryReduceList[1] ) );
			return true;
		}

		protected bool ParseEList()	// expr [, EList] ... | READLIST"
		{
			if( ParseExpression() == false )
				return false;
			ReduceBegin(1);
			// Every ELIST built from this point shares one ArrayList. Its Count equals the number
			// of comma-separated expressions: the first entry is the EXPR token and each later one
			// is an ELISTEND token.
			ArrayList list = new ArrayList(4); // actual elist returned here
			list.Add(_aryReduceList[0]);
			ReduceFinalize( new TokenInfo( "ELIST", list ) );
			// Each loop pass reduces [ELIST, ELISTEND] and appends the new item to the shared
			// list. For example, "a,b,c" produces a Count of 3.
			while( ParseEndEList() )
			{
				// expr, blah again
				ReduceBegin(2);
				((ArrayList)_aryReduceList[0].Value).Add(_aryReduceList[1]);
				ReduceFinalize( new TokenInfo( "ELIST", _aryReduceList[0].Value ) );
			}
			return true;
		}

		/// <summary>
		/// A comma commits the parser to another expression, so a trailing comma raises
		/// ExpectedExpression.
		/// </summary>
		protected bool ParseEndEList()
		{
			if( PeekToken().TokenName == "," )
			{
				ExamineToken();
				AcceptToken();
				if( ParseExpression() == false )
					throw new ParseErrorException( ProgramEditorResourceManager.GlobalResources.LoadString("ExpectedExpression"), PeekToken().Position, PeekToken().Length );
				// The ELISTEND Value is the EXPR token at index 1; index 0 is the comma.
				ReduceBegin(2);
				ReduceFinalize( new TokenInfo( "ELISTEND", _aryReduceList[1] ) );
				return true;
			}
			return false;
		}

		protected bool ParseRows()	// row1
		{
			if( ParseRow() == false )
				return false;
			ReduceBegin(1);
			// Holds one ArrayList per row, each being the row's ELIST list of elements.
			ArrayList rows = new ArrayList(4); // actual elist returned here
			rows.Add(_aryReduceList[0].Value);
			ReduceFinalize( new TokenInfo( "ROWS", rows ) );
			while( ParseRow() )
			{
				ReduceBegin(2);
				rows = (ArrayList)_aryReduceList[0].Value;
				// Every row must have as many elements as the first row. For example, with [1,2]
				// followed by [3], 1 is not equal to 2, and MatrixDimensionMismatch is raised at
				// the token after the short row.
				if( ((ArrayList)_aryReduceList[1].Value).Count != ((ArrayList)rows[0]).Count )
					throw new ParseErrorException( ProgramEditorResourceManager.GlobalResources.LoadString("MatrixDimensionMismatch"), PeekToken().Position, PeekToken().Length );
				rows.Add(_aryReduceList[1].Value);
				ReduceFinalize( new TokenInfo( "ROWS", rows ) );
			}
			return true;
		}

		protected bool ParseRow()	// [ EList ]
		{
			if( PeekToken().TokenName != "[" )
				return false;
			ExamineToken();
			AcceptToken();
			if( ParseEList() == false )
				throw new ParseErrorException( ProgramEditorResourceManager.GlobalResources.LoadString("ExpectedElementList"), PeekToken().Position, PeekToken().Length );
			if( PeekToken().TokenName != "]" )
				throw new ParseErrorException( ProgramEditorResourceManager.GlobalResources.LoadString("Expected]"), PeekToken().Position, PeekToken().Length );
			ExamineToken();
			AcceptToken();
			ReduceBegin(3);
			// The ROW Value is the ELIST's ArrayList itself, not the ELIST token.
			ReduceFinalize( new TokenInfo( "ROW", _aryReduceList[1].Value ) );
			return true;
		}

		protected bool ParseEBlock()	// stat1:stat2:stat3
		{
			if( ParseElement() == false )
				return false;
			ReduceBegin(1);
			ReduceFinalize( new TokenInfo( "EBLOCK", _aryReduceList[0] ) );
			// A separator with nothing between separators still counts as an element, because
			// ParseStatement accepts an empty statement at CR, ":" or EOF. The block therefore
			// ends only at a token that no element can start with, such as "end" or "else".
			while( PeekToken().TokenName == "CR" || PeekToken().TokenName == ":" )
			{
				ExamineToken();
				AcceptToken();
				// The separator is moved back from the accept stack through the looking-at stack
				// into the incoming stack, so the caller can still find the separator that
				// precedes "end" or "else".
				if( ParseElement() == false ) // Do not throw away newlines on unsuccessful element parse!
				{
					_stkLookingAtTokens.Push( _stkAcceptStack.Pop() );
					ThrowTokensBack(1);
					return true;
				}
				// The three symbols are the block so far, the separator and the new element.
				ReduceBegin(3);
				ReduceFinalize( new TokenInfo( "EBLOCK", _aryReduceList[0] ) );
			}
			return true;
		}

		protected bool ParseLvl1()	// handles parentheses and non-compound expressions
		{
			if( PeekToken().TokenName == "(" )
			{
				ExamineToken();
				AcceptToken();
				if( ParseExpression() == false )
					throw new ParseErrorException( ProgramEditorResourceManager.GlobalResources.LoadString("SyntaxError"), PeekToken().Position, PeekToken().Length );
				// A parenthesised expression may be left unclosed at the end of a line or
				// statement, in which case only "(" and EXPR are reduced.
				if( PeekToken().TokenName == "CR"
					|| PeekToken().TokenName == ":"
					|| PeekToken().TokenName == "EOF" )
				{
					ReduceBegin(2);
					ReduceFinalize( new TokenInfo( "LVL1", _aryReduceList[0] ) );
					return true;
				}
				if( PeekToken().TokenName != ")" )
					throw new ParseErrorException( ProgramEditorResourceManager.GlobalResources.LoadString("Expected)"), PeekToken().Position, PeekToken().Length );
				ExamineToken();
				AcceptToken();
				ReduceBegin(3);
				ReduceFinalize( new TokenInfo( "LVL1", _aryReduceList[0] ) );
				return true;
			}
			else if( ParseObject() )
			{
				ReduceBegin(1);
				ReduceFinalize( new TokenInfo( "LVL1", _aryReduceList[0] ) );
				return true;
			}
			return false;
		}

		/// <summary>
		/// Function calls are tried before plain operands, so a function or dim token is never
		/// treated as an object.
		/// </summary>
		protected bool ParseLvl2()	// handles functions and complex non-compound expressions
		{
			if( ParseFunction() )
			{
				ReduceBegin(1);
				ReduceFinalize( new TokenInfo( "LVL2", _aryReduceList[0] ) );
				return true;
			}
			else if( ParseUserFunction() )
			{
				ReduceBegin(1);
				ReduceFinalize( new TokenInfo( "LVL2", _aryReduceList[0] ) );
				return true;
			}
			else if( ParseLvl1() )
			{
				ReduceBegin(1);
				ReduceFinalize( new TokenInfo( "LVL2", _aryReduceList[0] ) );
				return true;
			}
			return false;
		}

		protected bool ParseLvl3()	// handles hr:min:sec syntax and postifix
		{
			if( ParseLvl2() == false )
				return false;

			// Any number of postfix operators may follow an operand, each reduced together with
			// what precedes it. For example, an operand followed by "squared" and then "!" is
			// reduced twice.
			while( true )
			{
				if( PeekToken().TokenName == "!" )
				{
					ExamineToken();
					AcceptToken();
					ReduceBegin(2);
					ReduceFinalize( new TokenInfo( "LVL3", _aryReduceList[0] ) );
				}
				else if( PeekToken().TokenName == "radians" )
				{
					ExamineToken();
					AcceptToken();
					ReduceBegin(2);
					ReduceFinalize( new TokenInfo( "LVL3", _aryReduceList[0] ) );
				}
				else if( PeekToken().TokenName == "transpose" )
				{
					ExamineToken();
					AcceptToken();
					ReduceBegin(2);
					ReduceFinalize( new TokenInfo( "LVL3", _aryReduceList[0] ) );
				}
				else if( PeekToken().TokenName == "squared" )
				{
					ExamineToken();
					AcceptToken();
					ReduceBegin(2);
					ReduceFinalize( new TokenInfo( "LVL3", _aryReduceList[0] ) );
				}
				else if( PeekToken().TokenName == "cubed" )
				{
					ExamineToken();
					AcceptToken();
					ReduceBegin(2);
					ReduceFinalize( new TokenInfo( "LVL3", _aryReduceList[0] ) );
				}
				else if( PeekToken().TokenName == "inverse" )
				{
					ExamineToken();
					AcceptToken();
					ReduceBegin(2);
					ReduceFinalize( new TokenInfo( "LVL3", _aryReduceList[0] ) );
				}
				else if( PeekToken().TokenName == "degrees" )
				{
					ExamineToken();
					AcceptToken();
					ReduceBegin(2);
					ReduceFinalize( new TokenInfo( "LVL3", _aryReduceList[0] ) );
					// After "degrees", a number followed by "minutes" continues the angle, and a
					// further number followed by "seconds" extends it again. Each step reduces
					// three symbols.
					if( PeekToken().TokenName == "number" )
					{
						ExamineToken();
						if( PeekToken().TokenName != "minutes" )
						{
							// The number is not part of the angle, so it is returned to the input;
							// the next loop pass stops at it.
							ThrowTokensBack(1);
						}
						else
						{
							AcceptToken();
							ExamineToken();
							AcceptToken();
							ReduceBegin(3);
							ReduceFinalize( new TokenInfo( "LVL3", null ) ); // blank token
							if( PeekToken().TokenName == "number" )
							{
								ExamineToken();
								if( PeekToken().TokenName != "seconds" )
								{
									ThrowTokensBack(1);
								}
								else
								{
									AcceptToken();
									ExamineToken();
									AcceptToken();
									ReduceBegin(3);
									ReduceFinalize( new TokenInfo( "LVL3", null ) ); // blank token
								}
							}
							else
							{
								// After the minutes part, anything other than a number ends
								// postfix handling, including any further postfix operator.
								break;
							}
						}
					} // end hr:min:sec
					else
					{
						// A "degrees" operator that is not followed by a number also ends the
						// loop, so no further postfix operators are read after it.
						break;
					}
				}
				else
				{
					break;
				}
			} // end while

			ReduceBegin(1);
			ReduceFinalize( new TokenInfo( "LVL3", _aryReduceList[0] ) );
			return true;
		}

		protected bool ParseLvl4()	// handles powers/roots and postfix operations
		{
			if( ParseLvl3() == false )
				return false;

			// Powers chain from left to right. For example, 2^3^2 reduces LVL3(2) with END4(^3),
			// and then that result with END4(^2).
			while( ParseEnd4() )
			{
				ReduceBegin( 2 );
				ReduceFinalize( new TokenInfo( "LVL4", _aryReduceList[0] ) );
			}
			ReduceBegin(1);
			ReduceFinalize( new TokenInfo( "LVL4", _aryReduceList[0] ) );
			return true;
		}

		protected bool ParseEnd4()	// ^Lvl3 | xRootLvl3
		{
			if( PeekToken().TokenName == "^" )
			{
				ExamineToken();
				AcceptToken();
				// When Lvl3 fails, Lvl5 is tried so that an exponent or root can begin with a
				// negation token.
				if( !ParseLvl3() && !ParseLvl5() )
					throw new ParseErrorException( ProgramEditorResourceManager.GlobalResources.LoadString("SyntaxError"), PeekToken().Position, PeekToken().Length );
				ReduceBegin(2);
				ReduceFinalize( new TokenInfo( "END4", _aryReduceList[0] ) );
				return true;
			}
			else if( PeekToken().TokenName == "xroot" )
			{
				ExamineToken();
				AcceptToken();
				if( !ParseLvl3() && !ParseLvl5() )
					throw new ParseErrorException( ProgramEditorResourceManager.GlobalResources.LoadString("SyntaxError"), PeekToken().Position, PeekToken().Length );
				ReduceBegin(2);
				ReduceFinalize( new TokenInfo( "END4", _aryReduceList[0] ) );
				return true;
			}
			return false;
		}

		protected bool ParseLvl5()	// handles negation (-)
		{
			if( PeekToken().TokenName == "negation" )
			{
				ExamineToken();
				AcceptToken();
				// Negation recurses into itself, so repeated negation tokens nest. It also binds
				// more loosely than powers, so negation followed by 2^2 negates the whole power.
				if( ParseLvl5() == false )
					throw new ParseErrorException( ProgramEditorResourceManager.GlobalResources.LoadString("SyntaxError"), PeekToken().Position, PeekToken().Length );
				ReduceBegin(2);
				ReduceFinalize( new TokenInfo( "LVL5", _aryReduceList[0] ) );
				return true;
			}

			if( ParseLvl4() == false )
				return false;

			ReduceBegin(1);
			ReduceFinalize( new TokenInfo( "LVL5", _aryReduceList[0] ) );
			return true;
		}

		protected bool ParseLvl55()
		{
			if( ParseLvl5() == false )
				return false;

			// nCr and nPr chain from left to right on Lvl5 operands, reducing three symbols each
			// time.
			while( PeekToken().TokenName == "combinations"
				|| PeekToken().TokenName == "permutations" ) // nCr, nPr
			{
				ExamineToken();
				AcceptToken();
				if( ParseLvl5() == false )
					throw new ParseErrorException( ProgramEditorResourceManager.GlobalResources.LoadString("SyntaxError"), PeekToken().Position, PeekToken().Length );
				ReduceBegin(3);
				ReduceFinalize( new TokenInfo( "LVL5.5", _aryReduceList[0] ) );
			}
			ReduceBegin(1);
			ReduceFinalize( new TokenInfo( "LVL5.5", _aryReduceList[0] ) );
			return true;
		}

		protected bool ParseLvl6()	// handles multiplication and division
		{
			if( ParseLvl55() == false )
				return false;

			// The loop takes both explicit and implied multiplication, so "2X" becomes two factors
			// without any operator token.
			while( ParseEnd6() )
			{
				ReduceBegin( 2 );
				ReduceFinalize( new TokenInfo( "LVL6", _aryReduceList[0] ) );
			}
			ReduceBegin(1);
			ReduceFinalize( new TokenInfo( "LVL6", _aryReduceList[0] ) );
			return true;
		}

		protected bool ParseEnd6()	// *Lvl55 | /Lvl55 | Lvl5
		{
			if( PeekToken().TokenName == "*" )
			{
				ExamineToken();
				AcceptToken();
				if( ParseLvl55() == false )
					throw new ParseErrorException( ProgramEditorResourceManager.GlobalResources.LoadString("SyntaxError"), PeekToken().Position, PeekToken().Length );
				ReduceBegin(2);
				ReduceFinalize( new TokenInfo( "END6", _aryReduceList[0] ) );
				return true;
			}
			else if( PeekToken().TokenName == "/" )
			{
				ExamineToken();
				AcceptToken();
				if( ParseLvl55() == false )
					throw new ParseErrorException( ProgramEditorResourceManager.GlobalResources.LoadString("SyntaxError"), PeekToken().Position, PeekToken().Length );
				ReduceBegin(2);
				ReduceFinalize( new TokenInfo( "END6", _aryReduceList[0] ) );
				return true;
			}
			else if( ParseLvl5() )
			{
				ReduceBegin(1);
				ReduceFinalize( new TokenInfo( "END6", _aryReduceList[0] ) );
				return true;
			}
			return false;
		}

		protected bool ParseLvl7()	// handles addition and subtraction
		{
			if( ParseLvl6() == false )
				return false;

			// Addition and subtraction chain from left to right on Lvl6 operands.
			while( ParseEnd7() )
			{
				ReduceBegin( 2 );
				ReduceFinalize( new TokenInfo( "LVL7", _aryReduceList[0] ) );
			}
			ReduceBegin(1);
			ReduceFinalize( new TokenInfo( "LVL7", _aryReduceList[0] ) );
			return true;
		}

		protected bool ParseEnd7()	// +Lvl6 | -Lvl6
		{
			if( PeekToken().TokenName == "+" )
			{
				ExamineToken();
				AcceptToken();
				if( ParseLvl6() == false )
					throw new ParseErrorException( ProgramEditorResourceManager.GlobalResources.LoadString("SyntaxError"), PeekToken().Position, PeekToken().Length );
				ReduceBegin(2);
				ReduceFinalize( new TokenInfo( "END7", _aryReduceList[0] ) );
				return true;
			}
			else if( PeekToken().TokenName == "-" )
			{
				ExamineToken();
				AcceptToken();
				if( ParseLvl6() == false )
					throw new ParseErrorException( ProgramEditorResourceManager.GlobalResources.LoadString("SyntaxError"), PeekToken().Position, PeekToken().Length );
				ReduceBegin(2);
				ReduceFinalize( new TokenInfo( "END7", _aryReduceList[0] ) );
				return true;
			}
			return false;
		}

		protected bool ParseLvl8()	// handles logical comparisons
		{
			if( ParseLvl7() == false )
				return false;

			// At most one comparison is consumed per call. In a<b<c, the second "<" is left as the
			// next token for the caller.
			switch( PeekToken().TokenName )
			{
				case ">":
				case "<":
				case ">=":
				case "<=":
				case "=":
				case "!=":
					ExamineToken();
					AcceptToken();
					if( ParseLvl7() == false )
						throw new ParseErrorException( ProgramEditorResourceManager.GlobalResources.LoadString("SyntaxError"), PeekToken().Position, PeekToken().Length );
					ReduceBegin(3);
					// The three symbols are the left operand, the operator and the right operand.
					// The resulting token carries no Value.
					ReduceFinalize( new TokenInfo( "LVL8", null ) ); // blank token
					return true;
				default:
					ReduceBegin(1);
					ReduceFinalize( new TokenInfo( "LVL8", _aryReduceList[0] ) );
					return true;
			}
		}

		protected bool ParseLvl9()	// handles 'not'
		{
			// The operand is Lvl8 rather than Lvl9, so a second "not" immediately after the first
			// fails in Lvl8 and raises SyntaxError.
			if( PeekToken().TokenName == "not" )
			{
				ExamineToken();
				AcceptToken();
				if( ParseLvl8() == false )
					throw new ParseErrorException( ProgramEditorResourceManager.GlobalResources.LoadString("SyntaxError"), PeekToken().Position, PeekToken().Length );
				ReduceBegin(2);
				// The Value is the operand at index 1; index 0 is the "not" token.
				ReduceFinalize( new TokenInfo( "LVL9", _aryReduceList[1] ) );
				return true;
			}

			if( ParseLvl8() == false )
				return false;

			ReduceBegin(1);
			ReduceFinalize( new TokenInfo( "LVL9", _aryReduceList[0] ) );
			return true;
		}

		protected bool ParseLvl10()
		{
			if( ParseLvl9() == false )
				return false;

			// "and" chains from left to right over Lvl9 operands. Each combined result carries no
			// Value.
			while( ParseEnd10() )
			{
				ReduceBegin( 2 );
				ReduceFinalize( new TokenInfo( "LVL10", null ) ); // blank token
			}
			ReduceBegin(1);
			ReduceFinalize( new TokenInfo( "LVL10", _aryReduceList[0] ) );
			return true;
		}

		protected bool ParseEnd10()	// AndLvl9
		{
			if( PeekToken().TokenName == "and" )
			{
				ExamineToken();
				AcceptToken();
				if( ParseLvl9() == false )
					throw new ParseErrorException( ProgramEditorResourceManager.GlobalResources.LoadString("SyntaxError"), PeekToken().Position, PeekToken().Length );
				ReduceBegin(2);
				// The Value is the right-hand operand, not the "and" token.
				ReduceFinalize( new TokenInfo( "END10", _aryReduceList[1] ) );
				return true;
			}
			return false;
		}

		protected bool ParseLvl11()
		{
			if( ParseLvl10() == false )
				return false;

			// "or" and "xor" share one precedence level and chain from left to right over Lvl10
			// operands.
			while( ParseEnd11() )
			{
				ReduceBegin( 2 );
				ReduceFinalize( new TokenInfo( "LVL11", null ) ); // blank token
			}
			ReduceBegin(1);
			ReduceFinalize( new TokenInfo( "LVL11", _aryReduceList[0] ) );
			return true;
		}

		protected bool ParseEnd11()	// OrLvl10
		{
			if( PeekToken().TokenName == "or" )
			{
				ExamineToken();
				AcceptToken();
				if( ParseLvl10() == false )
					throw new ParseErrorException( ProgramEditorResourceManager.GlobalResources.LoadString("SyntaxError"), PeekToken().Position, PeekToken().Length );
				ReduceBegin(2);
				ReduceFinalize( new TokenInfo( "END11", _aryReduceList[1] ) );
				return true;
			}
			else if( PeekToken().TokenName == "xor" )
			{
				ExamineToken();
				AcceptToken();
				if( ParseLvl10() == false )
					throw new ParseErrorException( ProgramEditorResourceManager.GlobalResources.LoadString("SyntaxError"), PeekToken().Position, PeekToken().Length );
				ReduceBegin(2);
				ReduceFinalize( new TokenInfo( "END11", _aryReduceList[1] ) );
				return true;
			}
			return false;
		}

		#region Basic parsers
		protected bool ParseExpression()
		{                       // EXPR											(no reduced obj)
			// Top of the expression grammar, used by statements, arguments, list and matrix
			// elements, and conditions.
			if( ParseLvl11() )
			{
				ReduceBegin(1);
				ReduceFinalize( new TokenInfo( "EXPR", _aryReduceList[0] ) );
				return true;
			}
			else
				return false;
		}

		protected bool ParseStatement()
		{
			// A command token takes an optional argument list with no parentheses. Its argument
			// count is checked against the command's overloads in the same way as function calls.
			if( PeekToken().TokenName == "command" )
			{
				FunctionEntry function = (FunctionEntry)PeekToken().Value;
				int n = PeekToken().Position;
				int nLen = PeekToken().Length;
				bool bFoundMatch = false;
				ExamineToken();
				AcceptToken();
				// A failed ParseEList here consumes nothing and means the command has no
				// arguments. Overloads with zero parameters or no parameter limit are then
				// accepted.
				if( ParseEList() )
				{
					ReduceBegin(2);
					// Any exception thrown after ReduceBegin leaves the accept stack partly
					// popped. This is harmless only because every entry point recreates the stacks
					// before parsing.
					ArrayList plist = (ArrayList)_aryReduceList[1].Value;
					foreach( ParameterList param in function.Overloads )
					{
						if( param.Count == plist.Count || param.NoParameterLimit )
							bFoundMatch = true;
					}
					if( bFoundMatch == false )
					{
						throw new ParseErrorException( ProgramEditorResourceManager.GlobalResources.LoadString("BadParameterCount"), n, nLen );
					}
					ReduceFinalize( new TokenInfo( "STATEMENT", null ) );
					return true;
				}
				else
				{
					ReduceBegin(1);
					foreach( ParameterList param in function.Overloads )
					{
						if( param.Count == 0 || param.NoParameterLimit )
							bFoundMatch = true;
					}
					if( bFoundMatch == false )
					{
						throw new ParseErrorException( ProgramEditorResourceManager.GlobalResources.LoadString("BadParameterCount"), n, nLen );
					}
					ReduceFinalize( new TokenInfo( "STATEMENT", _aryReduceList[0] ) );
					return true;
				}
			}
			else if( PeekToken().TokenName == "goto" )
			{
				// goto and label both need the raw-text label reader, because the name that
				// follows is not read as normal tokens.
				ExamineToken();
				AcceptToken();
				if( ParseLabelName() == false )
					throw new ParseErrorException( ProgramEditorResourceManager.GlobalResources.LoadString("ExpectedLabelName"), PeekToken().Position, PeekToken().Length );
				ReduceBegin(2);
				ReduceFinalize( new TokenInfo( "STATEMENT", _aryReduceList[0] ) );
				return true;
			}
			else if( PeekToken().TokenName == "label" )
			{
				ExamineToken();
				AcceptToken();
				if( ParseLabelName() == false )
					throw new ParseErrorException( ProgramEditorResourceManager.GlobalResources.LoadString("ExpectedLabelName"), PeekToken().Position, PeekToken().Length );
				ReduceBegin(2);
				ReduceFinalize( new TokenInfo( "STATEMENT", _aryReduceList[0] ) );
				return true;
			}
			else if( PeekToken().TokenName == "CR"
				|| PeekToken().TokenName == "EOF"
				|| PeekToken().TokenName == ":" )
			{
				// Zero symbols are reduced, so the delegate receives an empty child list. This
				// empty statement is what lets blank lines and consecutive separators parse.
				ReduceBegin(0);
				ReduceFinalize( new TokenInfo( "STATEMENT", null ) );
				return true;
			}
			else if( ParseExpression() )
			{
				// A store reduces three symbols: the expression, the store token, and the target.
				// The target is a dim call, a variable, or a bare userfunction token.
				if( PeekToken().TokenName == "store" )
				{
					ExamineToken();
					AcceptToken();
					// A dim target goes through ParseFunction, which also validates its argument
					// count.
					if( PeekToken().TokenName == "dim" )
					{
						if( ParseFunction() == false )
							throw new ParseErrorException( ProgramEditorResourceManager.GlobalResources.LoadString("SyntaxError"), PeekToken().Position, PeekToken().Length );
					}
					else if( ParseVariable() == false )
					{
						// A userfunction target is accepted as a raw token without any parentheses
						// or argument check.
						if( PeekToken().TokenName != "userfunction" ) // no arguments - must be variable
							throw new ParseErrorException( ProgramEditorResourceManager.GlobalResources.LoadString("ExpectedVariableName"), PeekToken().Position, PeekToken().Length );
						ExamineToken();
						AcceptToken();
					}
					ReduceBegin(3);
					ReduceFinalize( new TokenInfo( "STATEMENT", null ) );
					return true;
				}
				else if( PeekToken().TokenName == "conversion" )
				{
					ExamineToken();
					AcceptToken();
					ReduceBegin(2);
					// This Value is the Value of the EXPR token, which is the LVL11 token, not the
					// EXPR token itself.
					ReduceFinalize( new TokenInfo( "STATEMENT", _aryReduceList[0].Value ) );
					return true;
				}
				else
				{
					ReduceBegin(1);
					ReduceFinalize( new TokenInfo( "STATEMENT", _aryReduceList[0] ) );
					return true;
				}
			}
			return false;
		}
		#endregion

		protected bool ParseElement()
		{
			// The structural forms are tried first. ParseStatement comes last because it also
			// succeeds on an empty statement without consuming anything.
			if( ParseIfStatement() )
			{
				ReduceBegin(1);
				ReduceFinalize( new TokenInfo( "ELEMENT", _aryReduceList[0] ) );
				return true;
			}
			if( ParseLoop() )
			{
				ReduceBegin(1);
				ReduceFinalize( new TokenInfo( "ELEMENT", _aryReduceList[0] ) );
				return true;
			}
			if( ParseExecLib() )
			{
				ReduceBegin(1);
				ReduceFinalize( new TokenInfo( "ELEMENT", _aryReduceList[0] ) );
				return true;
			}
			if( ParseStatement() )
			{
				ReduceBegin(1);
				ReduceFinalize( new TokenInfo( "ELEMENT", _aryReduceList[0] ) );
				return true;
			}
			return false;
		}

		protected bool ParseIfStatement()
		{
			// Three shapes are accepted: "if EXPR sep" with no then (2 symbols); "if EXPR sep then
			// sep EBLOCK sep end" (8 symbols); and the same with "else sep EBLOCK sep" inserted
			// before "end" (12 symbols).
			if( PeekToken().TokenName != "if" )
				return false;
			ExamineToken();
			AcceptToken();
			if( ParseExpression() == false )
				throw new ParseErrorException(
					ProgramEditorResourceManager.GlobalResources.LoadString("ExpectedExpression"),
					PeekToken().Position, PeekToken().Length );
			if( PeekToken().TokenName != "CR" && PeekToken().TokenName != ":" )
				throw new ParseErrorException(
					ProgramEditorResourceManager.GlobalResources.LoadString("ExpectedCR"),
					PeekToken().Position, PeekToken().Length );
			// The separator is only examined, because whether it belongs to the if depends on
			// whether "then" follows it.
			ExamineToken();
			// Accepts the pending separator first and then the "then" token, keeping the symbols
			// in source order for the 8- or 12-symbol reductions.
			if( PeekToken().TokenName == "then" )
			{
				AcceptToken();
				ExamineToken();
				AcceptToken();
				if( PeekToken().TokenName != "CR" && PeekToken().TokenName != ":" )
					throw new ParseErrorException(
						ProgramEditorResourceManager.GlobalResources.LoadString("ExpectedCR"),
						PeekToken().Position, PeekToken().Length );
				ExamineToken();
				AcceptToken();
				if( ParseEBlock() == false )
					throw new ParseErrorException(
						ProgramEditorResourceManager.GlobalResources.LoadString("ExpectedStatementBlock"),
						PeekToken().Position, PeekToken().Length );
				if( PeekToken().TokenName != "CR" && PeekToken().TokenName != ":" )
					throw new ParseErrorException(
						ProgramEditorResourceManager.GlobalResources.LoadString("ExpectedCR"),
						PeekToken().Position, PeekToken().Length );
				ExamineToken();
				AcceptToken();
				if( PeekToken().TokenName == "else" )
				{
					ExamineToken();
					AcceptToken();
					if( PeekToken().TokenName != "CR" && PeekToken().TokenName != ":" )
						throw new ParseErrorException(
							ProgramEditorResourceManager.GlobalResources.LoadString("ExpectedCR"),
							PeekToken().Position, PeekToken().Length );
					ExamineToken();
					AcceptToken();
					if( ParseEBlock() == false )
						throw new ParseErrorException(
							ProgramEditorResourceManager.GlobalResources.LoadString("ExpectedStatementBlock"),
							PeekToken().Position, PeekToken().Length );
					if( PeekToken().TokenName != "CR" && PeekToken().TokenName != ":" )
						throw new ParseErrorException(
							ProgramEditorResourceManager.GlobalResources.LoadString("ExpectedCR"),
							PeekToken().Position, PeekToken().Length );
					ExamineToken();
					if( PeekToken().TokenName != "end" )
						throw new ParseErrorException(
							ProgramEditorResourceManager.GlobalResources.LoadString("ExpectedEnd"),
							PeekToken().Position, PeekToken().Length );
					AcceptToken();
					ExamineToken();
					AcceptToken();
					// Twelve symbols: if, EXPR, sep, then, sep, EBLOCK, sep, else, sep, EBLOCK,
					// sep, end.
					ReduceBegin(12);
					ReduceFinalize( new TokenInfo( "IFSTATEMENT", null ) ); // blank token
				}
				else
				{
					if( PeekToken().TokenName != "end" )
						throw new ParseErrorException(
							ProgramEditorResourceManager.GlobalResources.LoadString("ExpectedEnd"),
							PeekToken().Position, PeekToken().Length );
					ExamineToken();
					AcceptToken();
					// Eight symbols: if, EXPR, sep, then, sep, EBLOCK, sep, end.
					ReduceBegin(8);
					ReduceFinalize( new TokenInfo( "IFSTATEMENT", null ) ); // blank token
				}
			}
			else
			{
				// With no "then", the separator goes back to the input so the enclosing block
				// consumes it. The following element is then parsed as the next sibling element.
				ThrowTokensBack(1);
				ReduceBegin(2);
				ReduceFinalize( new TokenInfo( "IFSTATEMENT", null ) ); // blank token
			}
			return true;
		}

		#region Loop parsers
		protected bool ParseLoop()
		{
			// Each loop parser checks its own keyword first, so at most one of them consumes
			// input.
			if( ParseForLoop() )
				return true;
			if( ParseWhileLoop() )
				return true;
			if( ParseRepeatLoop() )
				return true;
			return false;
		}

		protected bool ParseForLoop()
		{
			if( PeekToken().TokenName != "for" )
				return false;
			int n = PeekToken().Position;
			int nLen = PeekToken().Length;
			ExamineToken();
			AcceptToken();
			// No "(" token is consumed after "for"; the argument list follows the keyword
			// directly.
			if( ParseEList() == false )
				throw new ParseErrorException(
					ProgramEditorResourceManager.GlobalResources.LoadString("ExpectedForParameters"),
					PeekToken().Position, PeekToken().Length );
			// Unlike function calls, the closing parenthesis of a for header cannot be omitted at
			// the end of the line.
			if( PeekToken().TokenName != ")" )
				throw new ParseErrorException(
					ProgramEditorResourceManager.GlobalResources.LoadString("Expected)"),
					PeekToken().Position, PeekToken().Length );
			ExamineToken();
			AcceptToken();
			// No separator is consumed before the body. The block's first element is the empty
			// statement at the following separator, which the block loop then consumes.
			if( ParseEBlock() == false )
				throw new ParseErrorException(
					ProgramEditorResourceManager.GlobalResources.LoadString("ExpectedStatementBlock"),
					PeekToken().Position, PeekToken().Length );
			if( PeekToken().TokenName != "CR" && PeekToken().TokenName != ":" )
				throw new ParseErrorException(
					ProgramEditorResourceManager.GlobalResources.LoadString("ExpectedCR"),
					PeekToken().Position, PeekToken().Length );
			ExamineToken();
			if( PeekToken().TokenName != "end" )
				throw new ParseErrorException(
					ProgramEditorResourceManager.GlobalResources.LoadString("ExpectedEnd"),
					PeekToken().Position, PeekToken().Length );
			AcceptToken();
			ExamineToken();
			AcceptToken();
			// Six symbols: for, ELIST, ")", EBLOCK, sep, end. Element 1 is the header list.
			ReduceBegin(6);
			int c = ((ArrayList)_aryReduceList[1].Value).Count;
			// The header must contain three or four expressions. A list of two or five raises
			// BadForParameterCount over the for token.
			if( c != 3 && c != 4 )
				throw new ParseErrorException(
					ProgramEditorResourceManager.GlobalResources.LoadString("BadForParameterCount"),
					n, nLen );
			ReduceFinalize( new TokenInfo( "FORLOOP", null ) ); // blank token
			return true;
		}

		protected bool ParseWhileLoop()
		{
			if( PeekToken().TokenName != "while" )
				return false;
			ExamineToken();
			AcceptToken();
			// As with for, the body block starts straight after the condition, and its first
			// element is the empty statement before the separator. The reduction is five symbols:
			// keyword, EXPR, EBLOCK, sep, end.
			if( ParseExpression() == false )
				throw new ParseErrorException(
					ProgramEditorResourceManager.GlobalResources.LoadString("ExpectedCondition"),
					PeekToken().Position, PeekToken().Length );
			if( ParseEBlock() == false )
				throw new ParseErrorException(
					ProgramEditorResourceManager.GlobalResources.LoadString("ExpectedStatementBlock"),
					PeekToken().Position, PeekToken().Length );
			if( PeekToken().TokenName != "CR" && PeekToken().TokenName != ":" )
				throw new ParseErrorException(
					ProgramEditorResourceManager.GlobalResources.LoadString("ExpectedCR"),
					PeekToken().Position, PeekToken().Length );
			ExamineToken();
			if( PeekToken().TokenName != "end" )
				throw new ParseErrorException(
					ProgramEditorResourceManager.GlobalResources.LoadString("ExpectedEnd"),
					PeekToken().Position, PeekToken().Length );
			AcceptToken();
			ExamineToken();
			AcceptToken();
			ReduceBegin(5);
			ReduceFinalize( new TokenInfo( "WHILELOOP", null ) ); // blank token
			return true;
		}

		protected bool ParseRepeatLoop()
		{
			if( PeekToken().TokenName != "repeat" )
				return false;
			ExamineToken();
			AcceptToken();
			// Same structure and five-symbol reduction as the while loop, differing only in the
			// keyword and the result name.
			if( ParseExpression() == false )
				throw new ParseErrorException(
					ProgramEditorResourceManager.GlobalResources.LoadString("ExpectedCondition"),
					PeekToken().Position, PeekToken().Length );
			if( ParseEBlock() == false )
				throw new ParseErrorException(
					ProgramEditorResourceManager.GlobalResources.LoadString("ExpectedStatementBlock"),
					PeekToken().Position, PeekToken().Length );
			if( PeekToken().TokenName != "CR" && PeekToken().TokenName != ":" )
				throw new ParseErrorException(
					ProgramEditorResourceManager.GlobalResources.LoadString("ExpectedCR"),
					PeekToken().Position, PeekToken().Length );
			ExamineToken();
			if( PeekToken().TokenName != "end" )
				throw new ParseErrorException(
					ProgramEditorResourceManager.GlobalResources.LoadString("ExpectedEnd"),
					PeekToken().Position, PeekToken().Length );
			AcceptToken();
			ExamineToken();
			AcceptToken();
			ReduceBegin(5);
			ReduceFinalize( new TokenInfo( "REPEATLOOP", null ) ); // blank token
			return true;
		}
		#endregion

		protected bool ParseExecLib()
		{
			// Everything between the execlib line and the next "end" is skipped token by token and
			// not parsed, so an inner "end" cannot be nested there.
			if( PeekToken().TokenName != "execlib" )
				return false;
			ExamineToken();
			AcceptToken();
			// The position of the token after execlib is kept so that a missing "end" can be
			// reported there rather than at EOF.
			int n = PeekToken().Position;
			int nLen = PeekToken().Length;
			if( PeekToken().TokenName != "CR" && PeekToken().TokenName != ":" )
				throw new ParseErrorException(
					ProgramEditorResourceManager.GlobalResources.LoadString("ExpectedCR"),
					PeekToken().Position, PeekToken().Length );
			ExamineToken();
			AcceptToken();
			ReduceBegin(2);
			// The two symbols are execlib and its separator.
			ReduceFinalize( new TokenInfo( "EXECLIBSTART", null ) ); // blank token
			// Tokens still come from the lexer, so a lexing error inside the skipped body still
			// raises ParseErrorException.
			while( PeekToken().TokenName != "end" )
			{
				if( PeekToken().TokenName == "EOF" )
					throw new ParseErrorException( ProgramEditorResourceManager.GlobalResources.LoadString("ExpectedEnd"), n, nLen );
				ExamineToken();
				AcceptToken();
				// Each skipped token is removed from the accept stack immediately, so only
				// EXECLIBSTART remains below the eventual "end".
				_stkAcceptStack.Pop(); // ignore - this will always be an element, and thus can be garbage.
			}
			// The final reduction combines EXECLIBSTART and "end" into EXECLIB.
			ExamineToken();
			AcceptToken();
			// reduce for the whole assembly
			ReduceBegin(2);
			ReduceFinalize( new TokenInfo( "EXECLIB", null ) ); // blank token
			return true;
		}
		#endregion

		#region Implement I_TIParser
		public string LastParseErrorString
		{
			// Always returns null. Error details are available through LastError and
			// LastParseError.
			get { return null; }
		}

		public bool ParseProgram( string strInput, out ParsedObject parsedObject )
		{
			// Setting the out parameter before any work ensures it is assigned on every path,
			// including exceptions that are not ParseErrorException.
			parsedObject = null;
			// Must come first: it clears the stacks and restarts the lexer on the new input.
			InitializeParseSesssion( strInput );
			bool bResult = false;
			try
			{
				bResult = ParseEBlock();
				if( bResult == true )
				{
					// A block that parses successfully must also end at EOF. Any remaining token
					// is reported as UnexpectedToken at its position.
					if( PeekToken().TokenName == "EOF" )
					{
						ReduceBegin(1);
						ReduceFinalize( new TokenInfo( "START", _aryReduceList[0] ) );
						parsedObject = new ParsedObject( strInput );
						return true;
					}
					else
					{
						// PeekToken can itself throw here; that exception is caught below and
						// recorded in the same way.
						_lastError = new ParseErrorException(
							ProgramEditorResourceManager.GlobalResources.LoadString("UnexpectedToken"),
							PeekToken().Position, PeekToken().Length );
						parsedObject = new ParsedObject( strInput );
						return false;
					}
				}
				else
				{
					_lastError = new ParseErrorException(
						ProgramEditorResourceManager.GlobalResources.LoadString("UnexpectedToken"),
						PeekToken().Position, PeekToken().Length );
					parsedObject = new ParsedObject( strInput );
					return false;
				}
			}
			catch( ParseErrorException e )
			{
				// All parse errors thrown by the sub-parsers end here. The method reports them
				// through its return value and LastError instead of rethrowing.
				_lastError = e;
				parsedObject = new ParsedObject( strInput );
				return false;
			}
		}

		public bool ParseProgram( string strInput )
		{
			ParsedObject po;
			// Convenience overload that discards the ParsedObject and returns only the success
			// flag.
			return ParseProgram( strInput, out po );
		}

		bool I_TIParser.ParseExpression( string strInput, out ParsedObject parsedObject )
		{
			parsedObject = null;
			InitializeParseSesssion( strInput );
			bool bResult = false;
			try
			{
				bResult = ParseExpression();
				if( bResult == true )
				{
					if( PeekToken().TokenName == "EOF" )
					{
						ReduceBegin(1);
						ReduceFinalize( new TokenInfo( "START", _aryReduceList[0] ) );
						parsedObject = new ParsedObject( strInput );
						return true;
					}
					else
					{
						_lastError = new ParseErrorException(
							ProgramEditorResourceManager.GlobalResources.LoadString("UnexpectedToken"),
							PeekToken().Position, PeekToken().Length );
						// On failure the ParsedObject carries null rather than the input. Tokenize
						// then returns false for it, because its null data is not a string.
						parsedObject = new ParsedObject( null );
						return false;
					}
				}
				else
				{
					_lastError = new ParseErrorException(
						ProgramEditorResourceManager.GlobalResources.LoadString("UnexpectedToken"),
						PeekToken().Position, PeekToken().Length );
					parsedObject = new ParsedObject( null );
					return false;
				}
			}
			catch( ParseErrorException e )
			{
				_lastError = e;
				parsedObject = new ParsedObject( null );
				return false;
			}
		}

		bool I_TIParser.ParseExpression( string strInput )
		{
			ParsedObject po;
			// Casts to the interface because the parsing method is implemented explicitly, and a
			// plain call would reach the protected ParseExpression.
			return ((I_TIParser)this).ParseExpression( strInput, out po );
		}

		public bool SupportsPrograms
		{
			get { return true; }
		}

		public bool SupportsExpressions
		{
			get { return true; }
		}

		public bool SupportsFunctions // note: refers to function DEFINITIONS like math functions, not function CALLS!
		{
			get { return false; }
		}

		public ParseErrorException LastParseError
		{
			get { return _lastError; }
		}

		public bool Tokenize( ParsedObject parsedObject, out byte[] tokenizedBytes )
		{
			tokenizedBytes = null;
			// Rejects a null object before checking its data. The data must be the original source
			// string, as ParseProgram and a successful expression parse provide.
			if( parsedObject == null )
				return false;
			// The is-string test also fails for null data, which is what a failed expression parse
			// produces.
			if( parsedObject.Data is string == false )
				return false;

			bool bResult = _lexer.Tokenize((string)parsedObject.Data, out tokenizedBytes);
			// Stored whether or not tokenizing succeeded, so LastTokenizedInput reflects the
			// latest attempt.
			_bLastTokenizedInput = tokenizedBytes;
			return bResult;
		}

		public bool DetokenizeProgram( byte[] tokenizedBytes, int start, int length, out string strProgram )
		{
			// For example, start 0 and length 12 give the lexer offset 2 and 10 bytes.
			return _lexer.DeTokenize( out strProgram, tokenizedBytes, start + 2, length - 2);
			// note: increase start and decrease length to skip the compiled program header!
		}

		public bool DetokenizeExpression( byte[] tokenizedBytes, int start, int length, out string strExpression )
		{
			// Expressions are detokenized with the same two-byte offset and length adjustment as
			// programs.
			return _lexer.DeTokenize( out strExpression, tokenizedBytes, start + 2, length - 2);
			// note: increase start and decrease length to skip the compiled program header!
		}

		public bool DetokenizeFunction( byte[] tokenizedBytes, int start, int length, out string strFunction )
		{
			// Function definitions are not supported. The out string is set to empty so it is
			// assigned, and false is returned.
			strFunction = "";
			return false;
		}

		public FunctionDictionary Functions
		{
			get	{ return _lexer.Functions; }
		}

		public string FontName
		{
			get { return "Ti83Pluspc"; }
		}

		public string DeviceName
		{
			get { return "TI-83 Plus"; }
		}

		public TokenizationErrorInfo LastTokenizingError
		{
			get { return _lexer.LastTokenizingError; }
		}

		bool I_TIParser.ParseFunction(string strInput, out ParsedObject parsedObject)
		{
			parsedObject = null;
			// Function definition parsing is unsupported, matching SupportsFunctions.
			return false;
		}

		bool I_TIParser.ParseFunction(string strInput)
		{
			return false;
		}

		#endregion
	}
}
