using System;
using System.Collections;
using System.Collections.Generic;
using TIParserLib;
using TIFunctionDictionary;
using System.Resources;

namespace TokenizerZ80
{
    /// <summary>
    /// Holds one lexer and one tokenizing tool for its whole lifetime; each parse call restarts
    /// both, so a parser instance handles one parse at a time.
    /// </summary>
    public class Parser86 : I_TIParser
    {
        /// <summary>
        /// Source of raw tokens; PeekToken is the only place in the parser that reads new tokens
        /// from it.
        /// </summary>
        protected Lexer86 _lexer;
        /// <summary>
        /// Receives every token the lexer produces, in lexing order, through PeekToken; its
        /// TokenizedBytes become the stored tokenized result after a successful parse.
        /// </summary>
        protected TokenizingTool86 _tokenizer;
        /// <summary>
        /// Set only when a parse reaches EOF successfully, so a failed parse leaves the previous
        /// result in place.
        /// </summary>
        protected byte[] _bLastTokenizedInput;
        /// <summary>
        /// Pushback buffer of tokens already lexed but not yet examined; its top is the next token,
        /// and ThrowTokensBack pushes tokens here so they are read again in their original order.
        /// </summary>
        protected Stack _stkIncomingTokens;
        /// <summary>
        /// Tokens a rule has examined but not yet committed; each ends up either accepted onto the
        /// accept stack or thrown back to the incoming stack.
        /// </summary>
        protected Stack _stkLookingAtTokens;
        /// <summary>
        /// Committed tokens and the results of finished reductions; ReduceBegin pops a rule's
        /// children from here, newest on top.
        /// </summary>
        protected Stack _stkAcceptStack;
        public byte[] LastTokenizedInput { get { return _bLastTokenizedInput; } }
        /// <summary>
        /// Optional callback invoked once per reduction; without it the parser only reports success
        /// or failure and the tree is not kept.
        /// </summary>
        protected ReduceEventDelegate _reduceDelegate = null;
        /// <summary>
        /// Children of the most recent ReduceBegin, oldest first. Any nested Parse call overwrites
        /// it, so a rule reads it only between its own ReduceBegin and ReduceFinalize.
        /// </summary>
        protected TokenInfo[] _aryReduceList = null;
        /// <summary>
        /// Holds the error from the most recent failed parse; a successful parse does not clear it.
        /// </summary>
        protected ParseErrorException _lastError = null;

        /// <summary>
        /// The tokenizing tool is built over the same lexer instance the parser reads from.
        /// </summary>
        public Parser86()
        {
            _lexer = new Lexer86();
            _tokenizer = new TokenizingTool86(_lexer);
        }

        /// <summary>
        /// Write-only; set it before parsing to receive every reduction as it happens, inner rules
        /// before the rules that contain them.
        /// </summary>
        public ReduceEventDelegate ReduceDelegate { set { _reduceDelegate = value; } }

        public bool Detokenize(out string strDetokenized, byte[] bArray) { return _lexer.Detokenize(out strDetokenized, bArray); }
        public ParseErrorException LastError {get{return _lastError;}}
        
        /// <summary>
        /// Must run before any parsing; it gives each session fresh stacks, so tokens left from an
        /// earlier failed parse cannot leak into a new one, and restarts the lexer on the new input
        /// and the tokenizer's accumulation.
        /// </summary>
        protected void InitializeParseSesssion(string strInput)
        {
            _stkIncomingTokens = new Stack();
            _stkLookingAtTokens = new Stack();
            _stkAcceptStack = new Stack();
            _lexer.StartTokenizing(strInput);
            _tokenizer.StartTokenizing();
        }

        /// <summary>
        /// Returns the next token without consuming it. A token is lexed only when the incoming
        /// stack is empty, so repeated peeks and thrown-back tokens never reach the lexer or the
        /// tokenizer twice.
        /// </summary>
        protected TokenInfo PeekToken()
        {
            if (_stkIncomingTokens.Count > 0) return (TokenInfo)_stkIncomingTokens.Peek();
            try
            {
                // The tokenizer gets the token at the moment it is lexed, not when a rule accepts
                // it, so its byte output follows the input order whatever the parser backtracks.
                TokenInfo ti = _lexer.GetNextToken();
                _stkIncomingTokens.Push(ti);
                _tokenizer.AddToken(ti);
            }
            catch (LexerException le)
            {
                // Lexer failures become parse errors of length 1, placed one character before the
                // lexer's current position; with the lexer at position 10, the error is reported
                // at 9.
                throw new ParseErrorException(le.Message, _lexer.GetInputPosition()-1, 1);
            }
            return (TokenInfo)_stkIncomingTokens.Peek();
        }

        /// <summary>
        /// Moves the newest count examined tokens back to the incoming stack. Popping from one
        /// stack onto the other keeps their order: with examined A then B, B goes back first and A
        /// ends on top, so A is peeked next.
        /// </summary>
        protected void ThrowTokensBack(int count)
        {
            for(int i = 0; i < count; i++) _stkIncomingTokens.Push(_stkLookingAtTokens.Pop());
        }

        /// <summary>
        /// Commits the most recently examined token; the looking-at stack must not be empty.
        /// </summary>
        protected void AcceptToken()
        {
            _stkAcceptStack.Push(_stkLookingAtTokens.Pop());
        }

        /// <summary>
        /// Moves the next token into examination; PeekToken must have been called first so the
        /// incoming stack holds it.
        /// </summary>
        protected void ExamineToken()
        {
            _stkLookingAtTokens.Push(_stkIncomingTokens.Pop());
        }

        /// <summary>
        /// Pops nTokenCount entries from the accept stack into a new array, filling it from the end
        /// so index 0 is the oldest. With A, B, C accepted (C on top), ReduceBegin(2) yields [B, C]
        /// and leaves A. A count of 0 yields an empty array and pops nothing.
        /// </summary>
        protected void ReduceBegin(int nTokenCount)
        {
            _aryReduceList = new TokenInfo[nTokenCount];
            // Filling from the last slot down reverses the pop order back into input order.
            for(int i = 0; i < nTokenCount; i++)
                _aryReduceList[nTokenCount-1-i] = (TokenInfo)_stkAcceptStack.Pop();
        }

        /// <summary>
        /// Completes a reduction by pushing the combined token where its children were, so the
        /// calling rule sees it as one accepted token.
        /// </summary>
        protected void ReduceFinalize(TokenInfo newToken)
        {
            _stkAcceptStack.Push(newToken);
            // Each reduction hands the delegate its own new array from ReduceBegin, so kept arrays
            // are not overwritten by later reductions.
            if (_reduceDelegate != null) _reduceDelegate(new ReduceEventInfo(newToken, _aryReduceList));
        }

        //PARSE-----------------
        protected bool ParseNumber()
        {
            // Matches a single number token and turns it into a NUMBER token that carries the
            // lexed value, not the whole child token.
            if (PeekToken().TokenName == "number")
            {
                ExamineToken();
                AcceptToken();
                ReduceBegin(1);
                ReduceFinalize(new TokenInfo("NUMBER", _aryReduceList[0].Value));
                return true;
            }
            return false;
        }

        /// <summary>
        /// Accepts a bare identifier without reducing it, so the caller decides what it becomes:
        /// ParseVariable wraps it as a VARIABLE, and the goto and label statements take it as the
        /// label name.
        /// </summary>
        protected bool ParseIdentifier()
        {
            if (PeekToken().TokenName == "identifier")
            {
                ExamineToken();
                AcceptToken();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Parses a variable: a lexed variable token, or an identifier optionally followed by a
        /// parenthesized subscript list. Both plain forms produce a VARIABLE whose value is the
        /// name, but the subscripted form produces a VARIABLE whose value is the inner VARIABLE
        /// token; ParseStatement depends on this difference when it checks store targets.
        /// </summary>
        protected bool ParseVariable()
        {
            if (PeekToken().TokenName == "variable")
            {
                ExamineToken();
                AcceptToken();
                ReduceBegin(1);
                ReduceFinalize(new TokenInfo("VARIABLE", _aryReduceList[0].Value));
                return true;
            }
            // The identifier's position and length are kept so that a subscript count error is
            // reported on the name, not on the token after the list.
            int pos = PeekToken().Position;
            int length = PeekToken().Length;
            // The identifier is first reduced alone to VARIABLE so that, when a subscript follows,
            // it is the first of the children reduced together.
            if (ParseIdentifier())
            {
                ReduceBegin(1);
                ReduceFinalize(new TokenInfo("VARIABLE", _aryReduceList[0].Value));
                // A "(" directly after the name starts a subscript list; without it the plain
                // VARIABLE already on the accept stack is the result.
                if (PeekToken().TokenName == "(")
                {
                    ExamineToken();
                    AcceptToken();
                    if (!ParseEList()) throw new ParseErrorException(ProgramEditorResourceManager.GlobalResources.LoadString("SyntaxError"), PeekToken().Position, PeekToken().Length);
                    // The closing parenthesis may be left out when the line ends right after the
                    // list, so both ")" and CR are accepted here.
                    if (PeekToken().TokenName != ")" && PeekToken().TokenName != "CR")
                        throw new ParseErrorException(ProgramEditorResourceManager.GlobalResources.LoadString("Expected)"), PeekToken().Position, PeekToken().Length);
                    // The child count depends on whether ")" was present: [VARIABLE, "(", ELIST,
                    // ")"] gives 4 and [VARIABLE, "(", ELIST] gives 3, and in both ELIST is at
                    // index 2.
                    if (PeekToken().TokenName == ")")
                    {
                        ExamineToken();
                        AcceptToken();
                        ReduceBegin(4);
                    }
                    else ReduceBegin(3);
                    // The ELIST value is the list of expression tokens, so its count is the number
                    // of subscripts.
                    ArrayList eList = (ArrayList)_aryReduceList[2].Value;
                    // One or two subscripts pass; "A(1,2,3)" has three and fails on the name's
                    // position.
                    if (eList.Count > 2)
                        throw new ParseErrorException(ProgramEditorResourceManager.GlobalResources.LoadString("TooManySubScripts"), pos, length);
                    // The new VARIABLE wraps the first child, the plain VARIABLE, so the subscript
                    // expressions reach the caller only through the delegate.
                    ReduceFinalize(new TokenInfo("VARIABLE", _aryReduceList[0]));
                    return true;
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Turns a string token into a STRING token holding the lexed value.
        /// </summary>
        protected bool ParseString()
        {
            if (PeekToken().TokenName == "string")
            {
                ExamineToken();
                AcceptToken();
                ReduceBegin(1);
                ReduceFinalize(new TokenInfo("STRING", _aryReduceList[0].Value));
                return true;
            }
            return false;
        }

        /// <summary>
        /// Matches a matrix written as "[" followed by one or more rows, each in its own brackets,
        /// and a closing "]". The first "[" is only examined until a second "[" confirms the matrix
        /// form; that second one is left for ParseRow.
        /// </summary>
        protected bool ParseMatrix()
        {
            if (PeekToken().TokenName != "[") return false;
            ExamineToken();
            //Lookahead - is [[ instead of simply [
            if (PeekToken().TokenName != "[") return false;
            // Commits the outer "[" once the lookahead has confirmed a row follows.
            AcceptToken();
            if (!ParseRows()) return false;
            if (PeekToken().TokenName != "]") return false;
            ExamineToken();
            AcceptToken();
            ReduceBegin(3);
            // Children are ["[", ROWS, "]"]; the MATRIX keeps the ROWS token itself, whose value
            // is the list of row lists.
            ReduceFinalize(new TokenInfo("MATRIX", _aryReduceList[1]));
            return true;
        }

        /// <summary>
        /// Builds one ROWS token whose value is a list holding each row's element list, and checks
        /// that every row has as many elements as the first.
        /// </summary>
        protected bool ParseRows()
        {
            if (!ParseRow()) return false;
            // The first row starts the list, and later rows are appended to that same list
            // instance, which is carried forward in each new ROWS token.
            ReduceBegin(1);
            ArrayList resultRows = new ArrayList(4);
            resultRows.Add(_aryReduceList[0].Value);
            ReduceFinalize(new TokenInfo("ROWS", resultRows));
            // Rows must follow each other directly; any token other than "[" ends the matrix.
            while (ParseRow())
            {
                // Children are [ROWS so far, new ROW]; index 1 is the row just parsed.
                ReduceBegin(2);
                resultRows = (ArrayList)_aryReduceList[0].Value;
                // Rows are compared with the first row only: with rows of 2, 2 and 3 elements, the
                // third fails, and the error is placed at the token after that row.
                if (((ArrayList)_aryReduceList[1].Value).Count != ((ArrayList)resultRows[0]).Count)
                    throw new ParseErrorException(ProgramEditorResourceManager.GlobalResources.LoadString("MatrixDimensionMismatch"), PeekToken().Position, PeekToken().Length);
                resultRows.Add(_aryReduceList[1].Value);
                ReduceFinalize(new TokenInfo("ROWS", resultRows));
            }
            return true;
        }

        /// <summary>
        /// Parses one bracketed row of expressions; after its "[" is accepted, a missing list or
        /// closing bracket is an error instead of a plain false.
        /// </summary>
        protected bool ParseRow()
        {
            if (PeekToken().TokenName != "[") return false;
            ExamineToken();
            AcceptToken();
            if(!ParseEList()) throw new ParseErrorException(ProgramEditorResourceManager.GlobalResources.LoadString("ExpectedElementList"), PeekToken().Position, PeekToken().Length);
            if (PeekToken().TokenName != "]") throw new ParseErrorException(ProgramEditorResourceManager.GlobalResources.LoadString("Expected]"), PeekToken().Position, PeekToken().Length);
            ExamineToken();
            AcceptToken();
            // Children are ["[", ELIST, "]"]; the ROW carries the ELIST's list of expression
            // tokens directly, which is what ParseRows counts and collects.
            ReduceBegin(3);
            ReduceFinalize(new TokenInfo("ROW", _aryReduceList[1].Value));
            return true;
        }

        /// <summary>
        /// Unlike NUMBER and STRING, the CONSTANT token wraps the whole child token, not its value.
        /// </summary>
        protected bool ParseConstant()
        {
            if (PeekToken().TokenName == "constant")
            {
                ExamineToken();
                AcceptToken();
                ReduceBegin(1);
                // The value is the constant token itself, so position and length stay available to
                // a delegate.
                ReduceFinalize(new TokenInfo("CONSTANT", _aryReduceList[0]));
                return true;
            }
            return false;
        }

        /// <summary>
        /// Tries the object forms in a fixed order: number, variable, string, list, matrix,
        /// constant. The first that matches is wrapped in an OBJECT token; if none match, nothing
        /// has been consumed except what ParseMatrix may have examined.
        /// </summary>
        protected bool ParseObject()
        {
            if (ParseNumber())
            {
                ReduceBegin(1);
                ReduceFinalize(new TokenInfo("OBJECT", _aryReduceList[0]));
                return true;
            }
            if (ParseVariable())
            {
                ReduceBegin(1);
                ReduceFinalize(new TokenInfo("OBJECT", _aryReduceList[0]));
                return true;
            }
            if (ParseString())
            {
                ReduceBegin(1);
                ReduceFinalize(new TokenInfo("OBJECT", _aryReduceList[0]));
                return true;
            }
            if (ParseList())
            {
                ReduceBegin(1);
                ReduceFinalize(new TokenInfo("OBJECT", _aryReduceList[0]));
                return true;
            }
            if (ParseMatrix())
            {
                ReduceBegin(1);
                ReduceFinalize(new TokenInfo("OBJECT", _aryReduceList[0]));
                return true;
            }
            if (ParseConstant())
            {
                ReduceBegin(1);
                ReduceFinalize(new TokenInfo("OBJECT", _aryReduceList[0]));
                return true;
            }
            return false;
        }

        /// <summary>
        /// Parses a call to a user function: the function token, optionally followed by a
        /// parenthesized argument list. No argument count check is made here, unlike ParseFunction.
        /// </summary>
        protected bool ParseUserFunction()
        {
            if (PeekToken().TokenName != "userfunction")
                return false;
            int pos = PeekToken().Position;
            ExamineToken();
            // The function token stays examined rather than accepted until the "(" test, so both
            // branches accept it at the point where they build their reductions.
            if (PeekToken().TokenName == "(")
            {
                // Accepts the function token, then examines and accepts the "(" so the accept
                // stack holds [function, "("] ahead of the list.
                AcceptToken();
                ExamineToken();
                AcceptToken();
                if (!ParseEList()) throw new ParseErrorException(ProgramEditorResourceManager.GlobalResources.LoadString("ExpectedParameterList"), PeekToken().Position, PeekToken().Length);
                if (PeekToken().TokenName != ")" && PeekToken().TokenName != "CR" && PeekToken().TokenName != ":")
                    throw new ParseErrorException(ProgramEditorResourceManager.GlobalResources.LoadString("Expected)"), PeekToken().Position, PeekToken().Length);
                // As with subscripts, ")" may be omitted before CR or ":"; 4 children with it, 3
                // without.
                if (PeekToken().TokenName == ")")
                {
                    ExamineToken();
                    AcceptToken();
                    ReduceBegin(4);
                }
                else ReduceBegin(3);
                ReduceFinalize(new TokenInfo("FUNCTION", _aryReduceList[0]));
                return true;
            }
            // Without "(", the user function is taken on its own as a one-child FUNCTION.
            AcceptToken();
            ReduceBegin(1);
            //Forcing look-ahead to be successful without a (.
            ReduceFinalize(new TokenInfo("FUNCTION", _aryReduceList[0]));
            return true;
        }

        /// <summary>
        /// Parses a built-in function, or a dim token used as one, whose value is a FunctionEntry
        /// listing its overloads. The overloads choose the form: no arguments, one operand without
        /// parentheses, or a parenthesized argument list whose count must match some overload.
        /// </summary>
        protected bool ParseFunction()
        {
            bool tooMany = false;
            if (PeekToken().TokenName != "function" && PeekToken().TokenName != "dim")
                return false;
            // The position and length of the function token are kept so that a bad argument count
            // is reported on the name rather than at the closing parenthesis.
            FunctionEntry fe = (FunctionEntry)PeekToken().Value;
            int functionPos = PeekToken().Position;
            int functionLength = PeekToken().Length;
            ExamineToken();
            AcceptToken();
            // A single overload taking no parameters means the function stands alone and nothing
            // after it is consumed.
            if (fe.Overloads.Count == 1 && ((ParameterList)fe.Overloads[0]).Count == 0)
            {
                ReduceBegin(1);
                ReduceFinalize(new TokenInfo("FUNCTION", _aryReduceList[0]));
                return true;
            }
            //Make sure every overload has exactly one parameter. If so, parse it as taking
            //a generic expression as parameter.
            bool foundDifferent = true;
            // The flag stays true only if every overload takes exactly one parameter and none is
            // unlimited; with no overloads at all the loop never runs and the flag stays true.
            foreach (ParameterList ol in fe.Overloads)
            {
                if (ol.Count != 1 || ol.NoParameterLimit) foundDifferent = false;
            }
            // In the one-parameter form the operand is a single ParseLvl5 expression, with no
            // parentheses and no comma list, and the reduction is [function, LVL5].
            if (foundDifferent)
            {
                // Once the function token has been accepted, a missing operand is an error, since
                // nothing can be thrown back at this point.
                if (!ParseLvl5()) throw new ParseErrorException(ProgramEditorResourceManager.GlobalResources.LoadString("ExpectedParameter"), PeekToken().Position, PeekToken().Length);
                ReduceBegin(2);
                ReduceFinalize(new TokenInfo("FUNCTION", _aryReduceList[0]));
                return true;
            }
            // Every other overload set requires an opening parenthesis right after the name.
            if (PeekToken().TokenName != "(")
                throw new ParseErrorException(ProgramEditorResourceManager.GlobalResources.LoadString("Expected("), PeekToken().Position, PeekToken().Length);
            ExamineToken();
            AcceptToken();
            if (!ParseEList()) throw new ParseErrorException(ProgramEditorResourceManager.GlobalResources.LoadString("ExpectedParameterList"), PeekToken().Position, PeekToken().Length);
            // The closing parenthesis may be left out before CR or ":", which also lets an
            // argument list end a line or a colon-separated statement.
            if(PeekToken().TokenName != ")" && PeekToken().TokenName != "CR" && PeekToken().TokenName != ":")
                throw new ParseErrorException(ProgramEditorResourceManager.GlobalResources.LoadString("Expected)"), PeekToken().Position, PeekToken().Length);
            if (PeekToken().TokenName == ")")
            {
                ExamineToken();
                AcceptToken();
                ReduceBegin(4);
            }
            else ReduceBegin(3);
            // ELIST sits at index 2 in both the [function, "(", ELIST, ")"] and [function, "(",
            // ELIST] shapes.
            ArrayList eList = (ArrayList)_aryReduceList[2].Value;
            //Make sure that one of the overloads has this many parameters
            foreach (ParameterList ol in fe.Overloads)
            {
                // One overload with exactly as many parameters, or one without a limit, is enough.
                // With overloads of 1 and 3 parameters, two arguments fail and three pass.
                if (ol.Count == eList.Count || ol.NoParameterLimit) tooMany = true;
            }
            // The error spans the function name kept before parsing, not the current token.
            if (!tooMany) throw new ParseErrorException(ProgramEditorResourceManager.GlobalResources.LoadString("BadParameterCount"), functionPos, functionLength);
            ReduceFinalize(new TokenInfo("FUNCTION", _aryReduceList[0]));
            return true;
        }

        /// <summary>
        /// Parses a brace list; after "{" is accepted a list of at least one expression and a
        /// closing "}" are required, so "{}" is a syntax error here.
        /// </summary>
        protected bool ParseList()
        {
            if (PeekToken().TokenName != "{") return false;
            ExamineToken();
            AcceptToken();
            if (!ParseEList()) throw new ParseErrorException(ProgramEditorResourceManager.GlobalResources.LoadString("ExpectedExpressionList"), PeekToken().Position, PeekToken().Length);
            if (PeekToken().TokenName != "}") throw new ParseErrorException(ProgramEditorResourceManager.GlobalResources.LoadString("Expected}"), PeekToken().Position, PeekToken().Length);
            ExamineToken();
            AcceptToken();
            ReduceBegin(3);
            // Children are ["{", ELIST, "}"]; the LIST keeps the ELIST token, whose value is the
            // list of expression tokens.
            ReduceFinalize(new TokenInfo("LIST", _aryReduceList[1]));
            return true;
        }

        /// <summary>
        /// Parses one or more comma-separated expressions into a single ELIST whose value is an
        /// ArrayList of their EXPR tokens, in order. "1,2,3" ends as one ELIST holding three EXPR
        /// tokens.
        /// </summary>
        protected bool ParseEList()
        {
            if (!ParseExpression()) return false;
            ReduceBegin(1);
            ArrayList resultElements = new ArrayList(4);
            // The list holds the EXPR token itself rather than its value, so callers count
            // elements and can still reach each expression's token.
            resultElements.Add(_aryReduceList[0]);
            ReduceFinalize(new TokenInfo("ELIST", resultElements));
            // Each pass adds one element to the list already held by the ELIST on the accept
            // stack; the list instance is modified in place and passed on to the new ELIST.
            while(ParseEndEList())
            {
                ReduceBegin(2);
                ((ArrayList)_aryReduceList[0].Value).Add(_aryReduceList[1]);
                // Children were [ELIST, ELISTEND]; the ELISTEND's value is the next EXPR token,
                // and it is appended to the list before this reduction.
                ReduceFinalize(new TokenInfo("ELIST", _aryReduceList[0].Value));
            }
            return true;
        }

        /// <summary>
        /// Matches a comma and the expression after it. Once the comma is accepted, a missing
        /// expression is an error, so a trailing comma as in "1,2," fails.
        /// </summary>
        protected bool ParseEndEList()
        {
            if(PeekToken().TokenName == ",")
            {
                ExamineToken();
                AcceptToken();
                if (!ParseExpression()) throw new ParseErrorException(ProgramEditorResourceManager.GlobalResources.LoadString("ExpectedExpression"), PeekToken().Position, PeekToken().Length);
                ReduceBegin(2);
                // Children are [",", EXPR]; the ELISTEND carries the EXPR token so ParseEList can
                // append it.
                ReduceFinalize(new TokenInfo("ELISTEND", _aryReduceList[1]));
                return true;
            }
            return false;
        }

        /// <summary>
        /// Parses one or more elements separated by CR or ":" into a single EBLOCK. Since
        /// ParseStatement also matches an empty line, blank lines and repeated separators become
        /// empty elements; the block ends when a separator is followed by something that starts no
        /// element, such as "end" or "else".
        /// </summary>
        protected bool ParseEBlock()
        {
            if (!ParseElement()) return false;
            ReduceBegin(1);
            ReduceFinalize(new TokenInfo("EBLOCK", _aryReduceList[0]));
            // The loop only runs while a separator follows, so a block can end at EOF or at a
            // token that is no separator.
            while (PeekToken().TokenName == "CR" || PeekToken().TokenName == ":")
            {
                ExamineToken();
                AcceptToken();
                // When nothing follows the separator, it is taken back off the accept stack and
                // returned to the incoming stack, so the enclosing if or loop can still demand a
                // separator before its "end".
                if (!ParseElement())
                {
                    //Throw back the CR, rather than the element, in case
                    //the CR is needed by the parent context
                    _stkLookingAtTokens.Push(_stkAcceptStack.Pop());
                    // The separator must first be moved back from the accept stack to the
                    // looking-at stack, because ThrowTokensBack only reads the looking-at stack.
                    ThrowTokensBack(1);
                    return true;
                }
                // Children are [EBLOCK, separator, ELEMENT], so the block grows by one element per
                // pass while staying one token on the accept stack.
                ReduceBegin(3);
                ReduceFinalize(new TokenInfo("EBLOCK", _aryReduceList[0]));
            }
            return true;
        }

        /// <summary>
        /// Lowest expression level: a parenthesized expression, or an object. Inside parentheses it
        /// also allows a second expression after a comma, and a missing ")" is allowed when the
        /// line or statement ends there.
        /// </summary>
        protected bool ParseLvl1()
        {
            if (PeekToken().TokenName == "(")
            {
                ExamineToken();
                AcceptToken();
                if (!ParseExpression()) throw new ParseErrorException(ProgramEditorResourceManager.GlobalResources.LoadString("SyntaxError"), PeekToken().Position, PeekToken().Length);
                // The child count records which shape was seen: "(" EXPR ")" gives 3, "(" EXPR ","
                // EXPR ")" gives 5, the two-expression form ending at CR or ":" gives 4, and "("
                // EXPR ending at CR or ":" gives 2.
                if (PeekToken().TokenName == ")")
                {
                    ExamineToken();
                    AcceptToken();
                    ReduceBegin(3);
                }
                else if (PeekToken().TokenName == ",")
                {
                    ExamineToken();
                    AcceptToken();
                    if (!ParseExpression()) throw new ParseErrorException(ProgramEditorResourceManager.GlobalResources.LoadString("SyntaxError"), PeekToken().Position, PeekToken().Length);
                    if (PeekToken().TokenName == ")")
                    {
                        ExamineToken();
                        AcceptToken();
                        // The CR or ":" that ends an unclosed parenthesis is only peeked, never
                        // consumed, so the statement or block level still sees it.
                        ReduceBegin(5);
                    }
                    else if (PeekToken().TokenName == "CR" || PeekToken().TokenName == ":") ReduceBegin(4);
                    else throw new ParseErrorException(ProgramEditorResourceManager.GlobalResources.LoadString("Expected)"), PeekToken().Position, PeekToken().Length);
                }
                else if (PeekToken().TokenName == "CR" || PeekToken().TokenName == ":") ReduceBegin(2);
                else throw new ParseErrorException(ProgramEditorResourceManager.GlobalResources.LoadString("Expected)"), PeekToken().Position, PeekToken().Length);
                // Every parenthesized shape wraps its first child, the "(" token, as the LVL1
                // value; the expressions reach the caller only through the delegate.
                ReduceFinalize(new TokenInfo("LVL1", _aryReduceList[0]));
                return true;
            }
            // Only an object can start a non-parenthesized LVL1, so operators and keywords make
            // this level return false.
            if (ParseObject())
            {
                ReduceBegin(1);
                ReduceFinalize(new TokenInfo("LVL1", _aryReduceList[0]));
                return true;
            }
            return false;
        }

        /// <summary>
        /// Function calls are tried before ParseLvl1, so a function or user-function token is never
        /// taken as an object.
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
            if (ParseLvl1())
            {
                ReduceBegin(1);
                ReduceFinalize(new TokenInfo("LVL2", _aryReduceList[0]));
                return true;
            }
            return false;
        }

        /// <summary>
        /// Applies postfix operators to a LVL2 value and repeats while more follow, so a value can
        /// take several postfix operators in a row. It also handles a chain of "minutes" markers
        /// and a unit conversion "unit convert unit", after which the loop can continue.
        /// </summary>
        protected bool ParseLvl3()
        {
            if (!ParseLvl2()) return false;
            while (true)
            {
                // Each of these single-token postfix operators folds into the value as [LVL3,
                // operator], and the loop starts again to allow another.
                if (PeekToken().TokenName == "!" || PeekToken().TokenName == "radians" ||
                    PeekToken().TokenName == "transpose" || PeekToken().TokenName == "squared" ||
                    PeekToken().TokenName == "cubed" || PeekToken().TokenName == "inverse" ||
                    PeekToken().TokenName == "degrees" || PeekToken().TokenName == "%")
                {
                    ExamineToken();
                    AcceptToken();
                    ReduceBegin(2);
                    ReduceFinalize(new TokenInfo("LVL3", _aryReduceList[0]));
                    continue;
                }
                // After a value and a "minutes" token, up to two more "number minutes" pairs are
                // taken greedily. Only when all three parts are present does the loop restart;
                // otherwise control falls through to the unit check, which ends the loop unless a
                // unit follows.
                if (PeekToken().TokenName == "minutes")
                {
                    ExamineToken();
                    AcceptToken();
                    ReduceBegin(2);
                    ReduceFinalize(new TokenInfo("LVL3", _aryReduceList[0]));
                    //Seconds
                    if (PeekToken().TokenName == "number")
                    {
                        // The number is only examined until the next token shows whether it
                        // belongs to the chain; if it does not, it is thrown back so that later
                        // rules read it as an ordinary number.
                        ExamineToken();
                        // Throwing back pushes the examined number on top of the token just
                        // peeked, so the input order is kept.
                        if (PeekToken().TokenName != "minutes") ThrowTokensBack(1);
                        else
                        {
                            AcceptToken();
                            ExamineToken();
                            AcceptToken();
                            // Children are [LVL3, number, "minutes"]; the reduced value is null,
                            // so the numbers are only visible through the delegate.
                            ReduceBegin(3);
                            ReduceFinalize(new TokenInfo("LVL3", null));
                            //MiliSeconds
                            if (PeekToken().TokenName == "number")
                            {
                                ExamineToken();
                                // The third part uses the same lookahead; if no "minutes" follows,
                                // the number is returned and the chain stops after two parts.
                                if (PeekToken().TokenName != "minutes") ThrowTokensBack(1);
                                else
                                {
                                    AcceptToken();
                                    ExamineToken();
                                    AcceptToken();
                                    ReduceBegin(3);
                                    ReduceFinalize(new TokenInfo("LVL3", null));
                                    continue;
                                }
                            }
                        }
                    }
                }
                // Reaching here without a unit token ends the postfix loop.
                if (PeekToken().TokenName != "unit") break;
                ExamineToken();
                AcceptToken();
                if (PeekToken().TokenName != "convert")
                    throw new ParseErrorException(ProgramEditorResourceManager.GlobalResources.LoadString("ExpectedConvert"), PeekToken().Position, PeekToken().Length);
                ExamineToken();
                AcceptToken();
                if (PeekToken().TokenName != "unit")
                    throw new ParseErrorException(ProgramEditorResourceManager.GlobalResources.LoadString("ExpectedUnit"), PeekToken().Position, PeekToken().Length);
                ExamineToken();
                AcceptToken();
                // Children are [LVL3, source unit, "convert", target unit]; indices 1 and 3 hold
                // the unit names checked below.
                ReduceBegin(4);
                string origName = (string)_aryReduceList[1].Value;
                string destName = (string)_aryReduceList[3].Value;
                // Both unit names are looked up from position 0 of their text in the lexer's unit
                // finder; a name it does not find is reported on that unit's own token.
                TokenFinderToken origTFT = _lexer.UnitTokenFinder.FindTokenAt(origName, 0);
                TokenFinderToken destTFT = _lexer.UnitTokenFinder.FindTokenAt(destName, 0);
                if (origTFT == null)
                    throw new ParseErrorException(ProgramEditorResourceManager.GlobalResources.LoadString("BadUnit"), _aryReduceList[1].Position, _aryReduceList[1].Length);
                if (destTFT == null)
                    throw new ParseErrorException(ProgramEditorResourceManager.GlobalResources.LoadString("BadUnit"), _aryReduceList[3].Position, _aryReduceList[3].Length);
                // The unit entries' Tag values carry a kind in bits 0xF0; only that part is
                // compared, so tags 0x23 and 0x25 match and 0x23 against 0x31 does not.
                int origFineType = ((FunctionEntry)origTFT.Data).Tag;
                int destFineType = ((FunctionEntry)destTFT.Data).Tag;
                // A mismatch is reported on the "convert" token at index 2, between the two units.
                if ((origFineType & 0xF0) != (destFineType & 0xF0))
                    throw new ParseErrorException(ProgramEditorResourceManager.GlobalResources.LoadString("UnitMismatch"), _aryReduceList[2].Position, _aryReduceList[2].Length);
                // The result keeps the source unit's name as its value and folds the whole
                // conversion into one LVL3, so a further postfix or conversion can follow.
                ReduceFinalize(new TokenInfo("LVL3", _aryReduceList[1].Value));
            }
            // Wraps the final value in one more LVL3, so the result is a single LVL3 even when no
            // postfix operator was seen.
            ReduceBegin(1);
            ReduceFinalize(new TokenInfo("LVL3", _aryReduceList[0]));
            return true;
        }

        /// <summary>
        /// Handles "^" and "xroot" after a LVL3 operand. Each ParseEnd4 folds into the running LVL4
        /// as [LVL4, END4], so "2^3^4" groups as (2^3)^4 in the reduction tree.
        /// </summary>
        protected bool ParseLvl4()
        {
            if (!ParseLvl3()) return false;
            while (ParseEnd4())
            {
                ReduceBegin(2);
                ReduceFinalize(new TokenInfo("LVL4", _aryReduceList[0]));
            }
            ReduceBegin(1);
            ReduceFinalize(new TokenInfo("LVL4", _aryReduceList[0]));
            return true;
        }

        /// <summary>
        /// Matches "^" or "xroot" and its right operand. The operand is tried as LVL3 first and, if
        /// that fails, as LVL5, which adds a leading negation, as in "2^negation 3"; a plain LVL3
        /// operand does not call back into ParseLvl4, which keeps the recursion shallow.
        /// </summary>
        protected bool ParseEnd4()
        {
            if (PeekToken().TokenName == "^")
            {
                ExamineToken();
                AcceptToken();
                //Remove recursion because it goes too deep
                if (!ParseLvl3() && !ParseLvl5()) throw new ParseErrorException(ProgramEditorResourceManager.GlobalResources.LoadString("SyntaxError"), PeekToken().Position, PeekToken().Length);
                // Children are [operator, operand]; the END4 value is the operator token.
                ReduceBegin(2);
                ReduceFinalize(new TokenInfo("END4", _aryReduceList[0]));
                return true;
            }
            if (PeekToken().TokenName == "xroot")
            {
                ExamineToken();
                AcceptToken();
                //Remove recursion because it goes too deep
                if (!ParseLvl3() && !ParseLvl5()) throw new ParseErrorException(ProgramEditorResourceManager.GlobalResources.LoadString("SyntaxError"), PeekToken().Position, PeekToken().Length);
                ReduceBegin(2);
                ReduceFinalize(new TokenInfo("END4", _aryReduceList[0]));
                return true;
            }
            return false;
        }

        /// <summary>
        /// Handles any number of prefix negation tokens by recursion: "negation negation 3" reduces
        /// as [negation, LVL5] twice around the LVL5 of 3.
        /// </summary>
        protected bool ParseLvl5()
        {
            if (PeekToken().TokenName == "negation")
            {
                ExamineToken();
                AcceptToken();
                // A negation with nothing after it is an error at the next token.
                if (!ParseLvl5()) throw new ParseErrorException(ProgramEditorResourceManager.GlobalResources.LoadString("SyntaxError"), PeekToken().Position, PeekToken().Length);
                ReduceBegin(2);
                ReduceFinalize(new TokenInfo("LVL5", _aryReduceList[0]));
                return true;
            }
            if(!ParseLvl4())return false;
            ReduceBegin(1);
            ReduceFinalize(new TokenInfo("LVL5", _aryReduceList[0]));
            return true;
        }

        /// <summary>
        /// Handles the binary "combinations" and "permutations" operators between LVL5 operands,
        /// folding left to right as [LVL5.5, operator, LVL5].
        /// </summary>
        protected bool ParseLvl55()
        {
            if (!ParseLvl5()) return false;
            // Operands on both sides are LVL5, so these bind tighter than multiplication and
            // looser than negation and powers.
            while (PeekToken().TokenName == "combinations" || PeekToken().TokenName == "permutations")
            {
                ExamineToken();
                AcceptToken();
                if(!ParseLvl5())throw new ParseErrorException(ProgramEditorResourceManager.GlobalResources.LoadString("SyntaxError"), PeekToken().Position, PeekToken().Length);
                ReduceBegin(3);
                ReduceFinalize(new TokenInfo("LVL5.5", _aryReduceList[0]));
            }
            ReduceBegin(1);
            ReduceFinalize(new TokenInfo("LVL5.5", _aryReduceList[0]));
            return true;
        }

        /// <summary>
        /// Multiplication level: one LVL5.5 followed by any number of ParseEnd6 matches, each
        /// folded as [LVL6, END6].
        /// </summary>
        protected bool ParseLvl6()
        {
            if (!ParseLvl55()) return false;
            while (ParseEnd6())
            {
                ReduceBegin(2);
                ReduceFinalize(new TokenInfo("LVL6", _aryReduceList[0]));
            }
            ReduceBegin(1);
            ReduceFinalize(new TokenInfo("LVL6", _aryReduceList[0]));
            return true;
        }

        /// <summary>
        /// Matches "*" or "/" with a LVL5.5 operand, or else any LVL5 directly after the previous
        /// factor, which gives implicit multiplication: in "2X" the X becomes a one-child END6.
        /// </summary>
        protected bool ParseEnd6()
        {
            if (PeekToken().TokenName == "*")
            {
                ExamineToken();
                AcceptToken();
                if(!ParseLvl55()) throw new ParseErrorException(ProgramEditorResourceManager.GlobalResources.LoadString("SyntaxError"), PeekToken().Position, PeekToken().Length);
                ReduceBegin(2);
                ReduceFinalize(new TokenInfo("END6", _aryReduceList[0]));
                return true;
            }
            if (PeekToken().TokenName == "/")
            {
                ExamineToken();
                AcceptToken();
                if(!ParseLvl55()) throw new ParseErrorException(ProgramEditorResourceManager.GlobalResources.LoadString("SyntaxError"), PeekToken().Position, PeekToken().Length);
                ReduceBegin(2);
                ReduceFinalize(new TokenInfo("END6", _aryReduceList[0]));
                return true;
            }
            // The implicit factor is parsed at LVL5, so a following combinations or permutations
            // operator is not part of it. No LVL5 can start with "+" or "-", so binary addition
            // and subtraction still reach ParseEnd7.
            if (ParseLvl5())
            {
                ReduceBegin(1);
                ReduceFinalize(new TokenInfo("END6", _aryReduceList[0]));
                return true;
            }
            return false;
        }

        /// <summary>
        /// Addition level: one LVL6 followed by any number of "+" or "-" terms, folded left to
        /// right as [LVL7, END7].
        /// </summary>
        protected bool ParseLvl7()
        {
            if (!ParseLvl6()) return false;
            while (ParseEnd7())
            {
                ReduceBegin(2);
                ReduceFinalize(new TokenInfo("LVL7", _aryReduceList[0]));
            }
            ReduceBegin(1);
            ReduceFinalize(new TokenInfo("LVL7", _aryReduceList[0]));
            return true;
        }

        /// <summary>
        /// Matches "+" or "-" and the LVL6 term after it; once the operator is accepted, a missing
        /// term is an error.
        /// </summary>
        protected bool ParseEnd7()
        {
            if (PeekToken().TokenName == "+")
            {
                ExamineToken();
                AcceptToken();
                if (!ParseLvl6()) throw new ParseErrorException(ProgramEditorResourceManager.GlobalResources.LoadString("SyntaxError"), PeekToken().Position, PeekToken().Length);
                ReduceBegin(2);
                ReduceFinalize(new TokenInfo("END7", _aryReduceList[0]));
                return true;
            }
            if (PeekToken().TokenName == "-")
            {
                ExamineToken();
                AcceptToken();
                if (!ParseLvl6()) throw new ParseErrorException(ProgramEditorResourceManager.GlobalResources.LoadString("SyntaxError"), PeekToken().Position, PeekToken().Length);
                ReduceBegin(2);
                ReduceFinalize(new TokenInfo("END7", _aryReduceList[0]));
                return true;
            }
            return false;
        }

        /// <summary>
        /// Comparison level: at most one comparison per expression. "A&lt;B&lt;C" parses A&lt;B,
        /// returns, and leaves the second "&lt;" for the caller, where it does not fit.
        /// </summary>
        protected bool ParseLvl8()
        {
            if(!ParseLvl7()) return false;
            string curToken = PeekToken().TokenName;
            // Both "=" and "==" are accepted as equality, alongside the ordering comparisons and
            // "!=".
            if (curToken == ">" || curToken == "<" || curToken == ">=" || curToken == "<=" || curToken == "==" || curToken == "!=" || curToken == "=")
            {
                ExamineToken();
                AcceptToken();
                if(!ParseLvl7())throw new ParseErrorException(ProgramEditorResourceManager.GlobalResources.LoadString("SyntaxError"), PeekToken().Position, PeekToken().Length);
                ReduceBegin(3);
                // A comparison reduces [LVL7, operator, LVL7] to a LVL8 with a null value, so its
                // parts are only visible through the delegate.
                ReduceFinalize(new TokenInfo("LVL8", null));
                return true;
            }
            ReduceBegin(1);
            ReduceFinalize(new TokenInfo("LVL8", _aryReduceList[0]));
            return true;
        }

        /// <summary>
        /// Optional logical "not" before a comparison. Its operand is a LVL8, so a second "not"
        /// right after the first cannot start it.
        /// </summary>
        protected bool ParseLvl9()
        {
            if (PeekToken().TokenName == "not")
            {
                ExamineToken();
                AcceptToken();
                if (!ParseLvl8()) throw new ParseErrorException(ProgramEditorResourceManager.GlobalResources.LoadString("SyntaxError"), PeekToken().Position, PeekToken().Length);
                ReduceBegin(2);
                // The LVL9 value is index 1, the operand's LVL8 token, not the "not" token.
                ReduceFinalize(new TokenInfo("LVL9", _aryReduceList[1]));
                return true;
            }
            if (!ParseLvl8()) return false;
            ReduceBegin(1);
            ReduceFinalize(new TokenInfo("LVL9", _aryReduceList[0]));
            return true;
        }

        /// <summary>
        /// "and" level: one LVL9 followed by any number of "and LVL9" matches; combining reduces
        /// give a null value.
        /// </summary>
        protected bool ParseLvl10()
        {
            if(!ParseLvl9()) return false;
            while(ParseEnd10())
            {
                ReduceBegin(2);
                // Children are [LVL10, END10]; the null value means the operands are only visible
                // through the delegate.
                ReduceFinalize(new TokenInfo("LVL10", null));
            }
            ReduceBegin(1);
            ReduceFinalize(new TokenInfo("LVL10", _aryReduceList[0]));
            return true;
        }

        /// <summary>
        /// Matches "and" and its LVL9 operand; the END10 value is the operand token at index 1.
        /// </summary>
        protected bool ParseEnd10()
        {
            if (PeekToken().TokenName == "and")
            {
                ExamineToken();
                AcceptToken();
                if (!ParseLvl9()) throw new ParseErrorException(ProgramEditorResourceManager.GlobalResources.LoadString("SyntaxError"), PeekToken().Position, PeekToken().Length);
                ReduceBegin(2);
                ReduceFinalize(new TokenInfo("END10", _aryReduceList[1]));
                return true;
            }
            return false;
        }

        /// <summary>
        /// Lowest-binding level, for "or" and "xor", folded left to right over LVL10 operands.
        /// </summary>
        protected bool ParseLvl11()
        {
            if (!ParseLvl10()) return false;
            while (ParseEnd11())
            {
                ReduceBegin(2);
                ReduceFinalize(new TokenInfo("LVL11", null));
            }
            ReduceBegin(1);
            ReduceFinalize(new TokenInfo("LVL11", _aryReduceList[0]));
            return true;
        }

        /// <summary>
        /// Both operators share the same shape; the END11 value is the LVL10 operand at index 1.
        /// </summary>
        protected bool ParseEnd11()
        {
            if (PeekToken().TokenName == "or")
            {
                ExamineToken();
                AcceptToken();
                if (!ParseLvl10())
                    throw new ParseErrorException(ProgramEditorResourceManager.GlobalResources.LoadString("SyntaxError"), PeekToken().Position, PeekToken().Length);
                ReduceBegin(2);
                ReduceFinalize(new TokenInfo("END11", _aryReduceList[1]));
                return true;
            }
            if (PeekToken().TokenName == "xor")
            {
                ExamineToken();
                AcceptToken();
                if (!ParseLvl10())
                    throw new ParseErrorException(ProgramEditorResourceManager.GlobalResources.LoadString("SyntaxError"), PeekToken().Position, PeekToken().Length);
                ReduceBegin(2);
                ReduceFinalize(new TokenInfo("END11", _aryReduceList[1]));
                return true;
            }
            return false;
        }

        /// <summary>
        /// Entry point for one expression; wraps the LVL11 result as EXPR, the token ELIST
        /// collects.
        /// </summary>
        protected bool ParseExpression()
        {
            if (ParseLvl11())
            {
                ReduceBegin(1);
                ReduceFinalize(new TokenInfo("EXPR", _aryReduceList[0]));
                return true;
            }
            return false;
        }

        /// <summary>
        /// Parses one statement: a command with an optional argument list, goto or label with a
        /// name, an empty statement at CR, EOF or ":", or an expression that may be followed by a
        /// store into a variable or dim target, or by a conversion token.
        /// </summary>
        protected bool ParseStatement()
        {
            if (PeekToken().TokenName == "command")
            {
                FunctionEntry fe = (FunctionEntry)PeekToken().Value;
                int functionPos = PeekToken().Position;
                int functionLength = PeekToken().Length;
                bool tooMany = false;
                ExamineToken();
                AcceptToken();
                // A command without arguments is only valid if some overload takes none or has no
                // limit; the error spans the command name.
                if (!ParseEList())
                {
                    ReduceBegin(1);
                    foreach (ParameterList ol in fe.Overloads)
                    {
                        // The loop only sets the flag; any one matching overload is enough.
                        if (ol.Count == 0 || ol.NoParameterLimit) tooMany = true;
                    }
                    if (!tooMany) throw new ParseErrorException(ProgramEditorResourceManager.GlobalResources.LoadString("BadParameterCount"), functionPos, functionLength);
                    ReduceFinalize(new TokenInfo("STATEMENT", _aryReduceList[0]));
                    return true;
                }
                // Children are [command, ELIST], and the ELIST's list count is checked against the
                // overloads as in ParseFunction.
                ReduceBegin(2);
                ArrayList eList = (ArrayList)_aryReduceList[1].Value;
                //Make sure that one of the overloads has this many parameters
                foreach (ParameterList ol in fe.Overloads)
                {
                    // With overloads of 1 and 3 parameters, a two-argument call fails on the
                    // command name.
                    if (ol.Count == eList.Count || ol.NoParameterLimit) tooMany = true;
                }
                if (!tooMany) throw new ParseErrorException(ProgramEditorResourceManager.GlobalResources.LoadString("BadParameterCount"), functionPos, functionLength);
                // A command with arguments reduces to a STATEMENT with a null value, unlike the
                // argument-less form, which keeps the command token.
                ReduceFinalize(new TokenInfo("STATEMENT", null));
                return true;
            }
            // goto and label both require an identifier next, accepted as is without becoming a
            // VARIABLE.
            if (PeekToken().TokenName == "goto")
            {
                ExamineToken();
                AcceptToken();
                if (!ParseIdentifier()) throw new ParseErrorException(ProgramEditorResourceManager.GlobalResources.LoadString("ExpectedLabelName"), PeekToken().Position, PeekToken().Length);
                ReduceBegin(2);
                ReduceFinalize(new TokenInfo("STATEMENT", _aryReduceList[0]));
                return true;
            }
            if (PeekToken().TokenName == "label")
            {
                ExamineToken();
                AcceptToken();
                if (!ParseIdentifier()) throw new ParseErrorException(ProgramEditorResourceManager.GlobalResources.LoadString("ExpectedLabelName"), PeekToken().Position, PeekToken().Length);
                ReduceBegin(2);
                ReduceFinalize(new TokenInfo("STATEMENT", _aryReduceList[0]));
                return true;
            }
            // An empty statement consumes nothing: ReduceBegin(0) pops nothing and the separator
            // or EOF stays for the block or program level. This is how blank lines and repeated
            // separators pass through ParseEBlock.
            if (PeekToken().TokenName == "CR" || PeekToken().TokenName == "EOF" || PeekToken().TokenName == ":")
            {
                //For empty line
                ReduceBegin(0);
                ReduceFinalize(new TokenInfo("STATEMENT", null));
                return true;
            }
            // Any other statement must begin with an expression; if none starts here, the caller
            // sees false.
            if (!ParseExpression()) return false;
            // After "store" the target must be a dim function or a variable; any other token is an
            // error.
            if (PeekToken().TokenName == "store")
            {
                ExamineToken();
                AcceptToken();
                // The target's position and length are kept before parsing it, so a disallowed
                // target name is reported on the target itself.
                int pos = PeekToken().Position;
                int length = PeekToken().Length;
                // A dim target goes through ParseFunction, whose overload rules decide the form of
                // its operand.
                if (PeekToken().TokenName == "dim")
                {
                    if (!ParseFunction()) throw new ParseErrorException(ProgramEditorResourceManager.GlobalResources.LoadString("SyntaxError"), PeekToken().Position, PeekToken().Length);
                }
                else if (!ParseVariable()) throw new ParseErrorException(ProgramEditorResourceManager.GlobalResources.LoadString("ExpectedVariableName"), PeekToken().Position, PeekToken().Length);
                // Children are [EXPR, "store", target]; index 2 is the VARIABLE or FUNCTION built
                // for the target.
                ReduceBegin(3);
                // Only a plain variable's VARIABLE holds its name as a string; a subscripted
                // variable or function target gives null here and skips the name check.
                string storeDest = _aryReduceList[2].Value as string;
                // Names the tokenizing tool marks as special output names cannot be stored into.
                if (storeDest != null && _tokenizer.IsSpecialOutputName(storeDest))
                    throw new ParseErrorException(ProgramEditorResourceManager.GlobalResources.LoadString("SyntaxError"), pos, length);
                ReduceFinalize(new TokenInfo("STATEMENT", null));
                return true;
            }
            else if (PeekToken().TokenName == "conversion")
            {
                // The conversion token ends the statement; the STATEMENT keeps the expression's
                // value, taken from the EXPR at index 0.
                ExamineToken();
                AcceptToken();
                ReduceBegin(2);
                ReduceFinalize(new TokenInfo("STATEMENT", _aryReduceList[0].Value));
                return true;
            }
            // A bare expression becomes a statement wrapping its EXPR token.
            ReduceBegin(1);
            ReduceFinalize(new TokenInfo("STATEMENT", _aryReduceList[0]));
            return true;
        }

        /// <summary>
        /// Tries if statements, then loops, then plain statements. Since ParseStatement also
        /// matches empty lines, this fails only where no statement can start, which ParseEBlock
        /// uses to find the end of a block.
        /// </summary>
        protected bool ParseElement()
        {
            if (ParseIfStatement())
            {
                ReduceBegin(1);
                ReduceFinalize(new TokenInfo("ELEMENT", _aryReduceList[0]));
                return true;
            }
            if (ParseLoop())
            {
                ReduceBegin(1);
                ReduceFinalize(new TokenInfo("ELEMENT", _aryReduceList[0]));
                return true;
            }
            if (ParseStatement())
            {
                ReduceBegin(1);
                ReduceFinalize(new TokenInfo("ELEMENT", _aryReduceList[0]));
                return true;
            }
            return false;
        }

        /// <summary>
        /// Parses either a multi-line if with "then", an optional "else" block and "end", or a
        /// single-line if whose condition governs the next element in the enclosing block. The
        /// separator after the condition decides between them.
        /// </summary>
        protected bool ParseIfStatement()
        {
            if (PeekToken().TokenName != "if") return false;
            ExamineToken();
            AcceptToken();
            if (!ParseExpression()) throw new ParseErrorException(ProgramEditorResourceManager.GlobalResources.LoadString("ExpectedExpression"), PeekToken().Position, PeekToken().Length);
            // A separator must follow the condition in both forms; it is only examined until the
            // next token shows which form this is.
            if (PeekToken().TokenName != "CR" && PeekToken().TokenName != ":") throw new ParseErrorException(ProgramEditorResourceManager.GlobalResources.LoadString("ExpectedCR"), PeekToken().Position, PeekToken().Length);
            // Kept examined, not accepted, so the single-line form can throw it back to the block
            // level.
            ExamineToken();
            // With "then", the pending separator is accepted first, then "then" and the separator
            // after it, giving [if, EXPR, sep, then, sep] before the block.
            if (PeekToken().TokenName == "then")
            {
                AcceptToken();
                ExamineToken();
                AcceptToken();
                if (PeekToken().TokenName != "CR" && PeekToken().TokenName != ":") throw new ParseErrorException(ProgramEditorResourceManager.GlobalResources.LoadString("ExpectedCR"), PeekToken().Position, PeekToken().Length);
                ExamineToken();
                AcceptToken();
                if (!ParseEBlock()) throw new ParseErrorException(ProgramEditorResourceManager.GlobalResources.LoadString("ExpectedStatementBlock"), PeekToken().Position, PeekToken().Length);
                if (PeekToken().TokenName != "CR" && PeekToken().TokenName != ":")
                    throw new ParseErrorException(ProgramEditorResourceManager.GlobalResources.LoadString("ExpectedCR"), PeekToken().Position, PeekToken().Length);
                ExamineToken();
                AcceptToken();
                if (PeekToken().TokenName == "else")
                {
                    ExamineToken();
                    AcceptToken();
                    if (PeekToken().TokenName != "CR" && PeekToken().TokenName != ":")
                        throw new ParseErrorException(ProgramEditorResourceManager.GlobalResources.LoadString("ExpectedCR"), PeekToken().Position, PeekToken().Length);
                    ExamineToken();
                    AcceptToken();
                    if (!ParseEBlock()) throw new ParseErrorException(ProgramEditorResourceManager.GlobalResources.LoadString("ExpectedStatementBlock"), PeekToken().Position, PeekToken().Length);
                    if (PeekToken().TokenName != "CR" && PeekToken().TokenName != ":")
                        throw new ParseErrorException(ProgramEditorResourceManager.GlobalResources.LoadString("ExpectedCR"), PeekToken().Position, PeekToken().Length);
                    ExamineToken();
                    if (PeekToken().TokenName != "end") throw new ParseErrorException(ProgramEditorResourceManager.GlobalResources.LoadString("ExpectedEnd"), PeekToken().Position, PeekToken().Length);
                    AcceptToken();
                    ExamineToken();
                    AcceptToken();
                    // Twelve children: if, EXPR, sep, then, sep, EBLOCK, sep, else, sep, EBLOCK,
                    // sep, end.
                    ReduceBegin(12);
                    ReduceFinalize(new TokenInfo("IFSTATEMENT", null));
                    return true;
                }
                else if (PeekToken().TokenName == "end")
                {
                    ExamineToken();
                    AcceptToken();
                    // Eight children: if, EXPR, sep, then, sep, EBLOCK, sep, end.
                    ReduceBegin(8);
                    ReduceFinalize(new TokenInfo("IFSTATEMENT", null));
                    return true;
                }
                else throw new ParseErrorException(ProgramEditorResourceManager.GlobalResources.LoadString("ExpectedEnd"), PeekToken().Position, PeekToken().Length);
            }
            else
            {
                // Without "then", the separator goes back to the incoming stack and only [if,
                // EXPR] is reduced; ParseEBlock then reads the separator and the next element as
                // the next element of the same block.
                ThrowTokensBack(1);
                ReduceBegin(2);
                ReduceFinalize(new TokenInfo("IFSTATEMENT", null));
                return true;
            }
        }

        /// <summary>
        /// Tries for, while and repeat loops in that order; each checks its own keyword before
        /// consuming anything.
        /// </summary>
        protected bool ParseLoop()
        {
            if (ParseForLoop()) return true;
            if (ParseWhileLoop()) return true;
            if (ParseRepeatLoop()) return true;
            return false;
        }

        /// <summary>
        /// Parses "for(" with a parameter list, the closing ")", a body block, a separator and
        /// "end". The keyword's position is kept so that a bad parameter count is reported on
        /// "for".
        /// </summary>
        protected bool ParseForLoop()
        {
            if (PeekToken().TokenName != "for") return false;
            int forPos = PeekToken().Position;
            int forLength = PeekToken().Length;
            ExamineToken();
            AcceptToken();
            // Unlike function calls, the for parameters need both parentheses; a missing ")" is an
            // error even at the end of the line.
            if (PeekToken().TokenName != "(") throw new ParseErrorException(ProgramEditorResourceManager.GlobalResources.LoadString("Expected("), PeekToken().Position, PeekToken().Length);
            ExamineToken();
            AcceptToken();
            if (!ParseEList()) throw new ParseErrorException(ProgramEditorResourceManager.GlobalResources.LoadString("ExpectedForParameters"), PeekToken().Position, PeekToken().Length);
            if (PeekToken().TokenName != ")")
                throw new ParseErrorException(ProgramEditorResourceManager.GlobalResources.LoadString("Expected)"), PeekToken().Position, PeekToken().Length);
            ExamineToken();
            AcceptToken();
            // The body starts right after ")": in "for(I,1,10)", newline, a body line, newline,
            // "end", the first CR gives an empty statement, the block takes the body line, and the
            // CR before "end" is thrown back for the check below.
            if (!ParseEBlock()) throw new ParseErrorException(ProgramEditorResourceManager.GlobalResources.LoadString("ExpectedStatementBlock"), PeekToken().Position, PeekToken().Length);
            if (PeekToken().TokenName != "CR" && PeekToken().TokenName != ":")
                throw new ParseErrorException(ProgramEditorResourceManager.GlobalResources.LoadString("ExpectedCR"), PeekToken().Position, PeekToken().Length);
            ExamineToken();
            if (PeekToken().TokenName != "end") throw new ParseErrorException(ProgramEditorResourceManager.GlobalResources.LoadString("ExpectedEnd"), PeekToken().Position, PeekToken().Length);
            AcceptToken();
            ExamineToken();
            AcceptToken();
            // Seven children: for, "(", ELIST, ")", EBLOCK, separator, end, with the parameter
            // list at index 2.
            ReduceBegin(7);
            // Three or four parameters are allowed; "for(I,1)" with two fails on the "for"
            // keyword.
            int numParameters = ((ArrayList)_aryReduceList[2].Value).Count;
            if (numParameters != 3 && numParameters != 4)
                throw new ParseErrorException(ProgramEditorResourceManager.GlobalResources.LoadString("BadForParameterCount"), forPos, forLength);
            ReduceFinalize(new TokenInfo("FORLOOP", null));
            return true;
        }

        /// <summary>
        /// Parses the keyword, a condition, a body block, a separator and "end". No separator is
        /// required between the condition and the body, since ParseEBlock's first element can be
        /// the empty statement at that separator.
        /// </summary>
        protected bool ParseWhileLoop()
        {
            if (PeekToken().TokenName != "while") return false;
            ExamineToken();
            AcceptToken();
            if (!ParseExpression()) throw new ParseErrorException(ProgramEditorResourceManager.GlobalResources.LoadString("ExpectedCondition"), PeekToken().Position, PeekToken().Length);
            if (!ParseEBlock()) throw new ParseErrorException(ProgramEditorResourceManager.GlobalResources.LoadString("ExpectedStatementBlock"), PeekToken().Position, PeekToken().Length);
            if (PeekToken().TokenName != "CR" && PeekToken().TokenName != ":")
                throw new ParseErrorException(ProgramEditorResourceManager.GlobalResources.LoadString("ExpectedCR"), PeekToken().Position, PeekToken().Length);
            ExamineToken();
            if (PeekToken().TokenName != "end") throw new ParseErrorException(ProgramEditorResourceManager.GlobalResources.LoadString("ExpectedEnd"), PeekToken().Position, PeekToken().Length);
            AcceptToken();
            ExamineToken();
            AcceptToken();
            // Five children: while, EXPR, EBLOCK, separator, end.
            ReduceBegin(5);
            ReduceFinalize(new TokenInfo("WHILELOOP", null));
            return true;
        }

        /// <summary>
        /// Same shape as ParseWhileLoop with the repeat keyword, reducing to REPEATLOOP.
        /// </summary>
        protected bool ParseRepeatLoop()
        {
            if (PeekToken().TokenName != "repeat") return false;
            ExamineToken();
            AcceptToken();
            if (!ParseExpression()) throw new ParseErrorException(ProgramEditorResourceManager.GlobalResources.LoadString("ExpectedCondition"), PeekToken().Position, PeekToken().Length);
            if (!ParseEBlock()) throw new ParseErrorException(ProgramEditorResourceManager.GlobalResources.LoadString("ExpectedStatementBlock"), PeekToken().Position, PeekToken().Length);
            if (PeekToken().TokenName != "CR" && PeekToken().TokenName != ":")
                throw new ParseErrorException(ProgramEditorResourceManager.GlobalResources.LoadString("ExpectedCR"), PeekToken().Position, PeekToken().Length);
            ExamineToken();
            if (PeekToken().TokenName != "end") throw new ParseErrorException(ProgramEditorResourceManager.GlobalResources.LoadString("ExpectedEnd"), PeekToken().Position, PeekToken().Length);
            AcceptToken();
            ExamineToken();
            AcceptToken();
            ReduceBegin(5);
            ReduceFinalize(new TokenInfo("REPEATLOOP", null));
            return true;
        }

        public string LastParseErrorString { get { return null; } }

        /// <summary>
        /// Parses a whole program and requires the block to be followed by EOF. Every outcome sets
        /// parsedObject, built from the source text; a false return leaves the reason in LastError.
        /// </summary>
        public bool ParseProgram(string strInput, out ParsedObject parsedObject)
        {
            parsedObject = null;
            // Resets the stacks, lexer and tokenizer before any token is peeked.
            InitializeParseSesssion(strInput);
            bool parsedFine = false;
            try
            {
                parsedFine = ParseEBlock();
                if (parsedFine)
                {
                    // Requiring EOF means a block that stops early, such as at a stray "end",
                    // fails as an unexpected token at that point.
                    if (PeekToken().TokenName == "EOF")
                    {
                        ReduceBegin(1);
                        ReduceFinalize(new TokenInfo("START", _aryReduceList[0]));
                        // The parsed object carries the original source text, while the
                        // tokenizer's bytes are stored separately in LastTokenizedInput.
                        parsedObject = new ParsedObject(strInput);
                        // Tokenized bytes are saved only on success, after the START reduction has
                        // been reported.
                        _bLastTokenizedInput = _tokenizer.TokenizedBytes;
                        return true;
                    }
                    // The block parsed but stopped before EOF; the error points at the first token
                    // that did not fit.
                    _lastError = new ParseErrorException(ProgramEditorResourceManager.GlobalResources.LoadString("UnexpectedToken"), PeekToken().Position, PeekToken().Length);
                    parsedObject = new ParsedObject(strInput);
                    return false;
                }
                _lastError = new ParseErrorException(ProgramEditorResourceManager.GlobalResources.LoadString("UnexpectedToken"), PeekToken().Position, PeekToken().Length);
                parsedObject = new ParsedObject(strInput);
                return false;
            }
            catch (ParseErrorException pee)
            {
                // Errors thrown anywhere during parsing, including lexer errors converted by
                // PeekToken, end here.
                _lastError = pee;
                parsedObject = new ParsedObject(strInput);
                return false;
            }
            
        }

        /// <summary>
        /// Convenience overload for callers that only need the success flag.
        /// </summary>
        public bool ParseProgram(string strInput)
        {
            ParsedObject po;
            return ParseProgram(strInput, out po);
        }

        /// <summary>
        /// Parses a single expression followed by EOF. Unlike ParseProgram, success gives a
        /// ParsedObject built from the tokenized bytes, and failure gives one built from null.
        /// </summary>
        bool I_TIParser.ParseExpression(string strInput, out TIParserLib.ParsedObject parsedObject)
        {
            parsedObject = null;
            InitializeParseSesssion(strInput);
            bool parsedFine = false;
            try
            {
                parsedFine = ParseExpression();
                if (parsedFine)
                {
                    if (PeekToken().TokenName == "EOF")
                    {
                        ReduceBegin(1);
                        ReduceFinalize(new TokenInfo("START", _aryReduceList[0]));
                        // The tokenizer's bytes are stored before the parsed object is built from
                        // them.
                        _bLastTokenizedInput = _tokenizer.TokenizedBytes;
                        parsedObject = new ParsedObject(_bLastTokenizedInput);
                        return true;
                    }
                    _lastError = new ParseErrorException(ProgramEditorResourceManager.GlobalResources.LoadString("UnexpectedToken"), PeekToken().Position, PeekToken().Length);
                    // A failure still sets parsedObject, so callers get an object whichever way
                    // the parse ends.
                    parsedObject = new ParsedObject(null);
                    return false;
                }
                _lastError = new ParseErrorException(ProgramEditorResourceManager.GlobalResources.LoadString("UnexpectedToken"), PeekToken().Position, PeekToken().Length);
                parsedObject = new ParsedObject(null);
                return false;
            }
            catch (ParseErrorException pee)
            {
                _lastError = pee;
                parsedObject = new ParsedObject(null);
                return false;
            }
        }
        /// <summary>
        /// Calls the out-parameter version through the interface, since both are explicit interface
        /// implementations.
        /// </summary>
        bool I_TIParser.ParseExpression(string strInput)
        {
            ParsedObject po;
            return ((I_TIParser)this).ParseExpression(strInput, out po);
        }

        public bool SupportsPrograms { get { return true; } }

        public bool SupportsExpressions { get { return false; } }

        public bool SupportsFunctions { get { return false; } }

        public ParseErrorException LastParseError { get { return _lastError; } }

        /// <summary>
        /// Builds a length-prefixed byte image from a parsed object. Text data is converted to the
        /// internal character set and stored after a 0x00 marker; byte data is copied after the
        /// prefix unchanged. Any other data type, including null, returns false.
        /// </summary>
        public bool Tokenize(ParsedObject parsedObject, out byte[] tokenizedBytes)
        {
            tokenizedBytes = null;
            // Source text from ParseProgram arrives here as a string, unlike the byte array built
            // by the expression parser.
            if (parsedObject.Data is string)
            {
                string str = (string)parsedObject.Data;
                // Converts the text from the PC font to the calculator's internal character set
                // before the header is added.
                byte[] bytes = TITokensAndFonts.TokensAndFonts.ConvertPCToInternal(str, TITokensAndFonts.TIPCFont.TienStandard, TITokensAndFonts.TIInternalCharacterSet.TI85);
                // Three header bytes: two for the length and one 0x00 marker, which
                // DetokenizeProgram checks to choose its text path.
                byte[] tokenized = new byte[bytes.Length + 3];
                tokenized[2] = 0x00;
                // The length counts everything after the two length bytes, marker included: 5 text
                // bytes give an array of 8 and a length of 6, stored low byte first as 6, 0.
                tokenized[0] = (byte)((tokenized.Length - 2) & 255);
                tokenized[1] = (byte)((tokenized.Length - 2) >> 8);
                Array.Copy(bytes, 0, tokenized, 3, bytes.Length);
                // Each newline byte in the converted text is replaced by 0xD6 in the output; the
                // other bytes are copied as they are.
                for (int i = 0; i < bytes.Length; i++)
                {
                    if (bytes[i] == '\n') tokenized[i + 3] = 0xD6;
                }
                tokenizedBytes = tokenized;
                return true;
            }
            else if (parsedObject.Data is byte[])
            {
                // Data longer than 65535 bytes cannot fit the two-byte length and makes the method
                // return false.
                byte[] tokenized = (byte[])parsedObject.Data;
                if (tokenized.Length > 65535) return false;
                tokenizedBytes = new byte[tokenized.Length + 2];
                // The length is stored little-endian: 300 bytes give 0x2C then 0x01.
                tokenizedBytes[0] = (byte)(tokenized.Length & 255);
                tokenizedBytes[1] = (byte)(tokenized.Length >> 8);
                Array.Copy(tokenized, 0, tokenizedBytes, 2, tokenized.Length);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Reads a program image whose first two bytes are its length. A 0x00 after the length
        /// marks stored text as written by Tokenize; otherwise the bytes are detokenized as tokens,
        /// with special handling when they begin with byte 142.
        /// </summary>
        public bool DetokenizeProgram(byte[] tokenizedBytes, int start, int length, out string strProgram)
        {
            start += 2; //Skip the length bytes
            length -= 2;
            // start has already moved past the length, so this tests the marker byte Tokenize
            // writes for text.
            if (tokenizedBytes[start] == 0x00)
            {
                return _tokenizer.DetokenizeStraightText(tokenizedBytes, start + 1, length - 1, out strProgram);
            }
            else if (tokenizedBytes[start] == 142)
            {
                // When the second byte is 41, both leading bytes are skipped before detokenizing.
                if (tokenizedBytes[start + 1] == 41) return _tokenizer.Detokenize(tokenizedBytes, start + 2, length - 2, out strProgram);
                // With 39 or 40 after the 142 byte, nothing is detokenized: the text is empty and
                // the result is false.
                if (tokenizedBytes[start + 1] == 39 || tokenizedBytes[start + 1] == 40)
                {
                    strProgram = "";
                    return false;
                }
                // Any other second byte leaves the 142 byte in place for the tokenizer.
                return _tokenizer.Detokenize(tokenizedBytes, start, length, out strProgram);
            }
            return _tokenizer.Detokenize(tokenizedBytes, start, length, out strProgram);
        }

        public bool DetokenizeFunction(byte[] tokenizedBytes, int start, int length, out string strFunction)
        {
            strFunction = "";
            return false;
        }

        /// <summary>
        /// Skips only the two length bytes and detokenizes the rest; there is no marker check,
        /// unlike programs.
        /// </summary>
        public bool DetokenizeExpression(byte[] tokenizedBytes, int start, int length, out string strExpression)
        {
            start += 2; //Skip the length bytes
            length -= 2;
            return _tokenizer.Detokenize(tokenizedBytes, start, length, out strExpression);
        }

        public FunctionDictionary Functions { get { return _lexer.Functions; } }
        public string FontName { get { return "Ti86pc"; } }
        public string DeviceName { get { return "TI-86"; } }

        /// <summary>
        /// Comes from the tokenizing tool, not the parser, so it is separate from LastError.
        /// </summary>
        public TokenizationErrorInfo LastTokenizingError { get { return _tokenizer.LastTokenizingError; } }

        /// <summary>
        /// The interface's function parsing is not handled by this parser: both overloads return
        /// false, and this one also sets parsedObject to null.
        /// </summary>
        bool I_TIParser.ParseFunction(string strInput, out ParsedObject parsedObject)
        {
            parsedObject = null;
            return false;
        }
        bool I_TIParser.ParseFunction(string strInput)
        {
            return false;
        }
    }
}
