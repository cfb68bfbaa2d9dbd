/*
 * Splits program text into tokens one at a time for a parser, keeping a cursor over two parallel
 * views of the same input: the original string and a single-byte copy made by StartTokenizing. The
 * constructor fills two forward token finders and a reverse finder from a dictionary file.
 * GetNextToken then tries, in a fixed order, unit names, quoted strings, dictionary tokens,
 * identifiers and numbers, and moves the shared position past whatever it accepts. FindNumber,
 * FindIdentifier and FindString only measure a candidate at a position; GetNextToken is what moves
 * the cursor. StartTokenizing must run before GetNextToken, since it sets the string, the byte
 * copy and the cursor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using TIParserLib;
using System.Globalization;
using System.Reflection;
using TIFunctionDictionary;

namespace TokenizerZ80
{
    public class Lexer86 : ILexer
    {
        #region Member variables

        /// <summary>
        /// Matches dictionary entries whose token is not "unit"; GetNextToken consults it only
        /// after the unit and string checks.
        /// </summary>
        protected TokenFinder _tokenFinder;
        /// <summary>
        /// Holds only the entries whose token is "unit", so they can be tried ahead of every other
        /// token and accepted only next to a marker byte.
        /// </summary>
        protected TokenFinder _unitTokenFinder;
        /// <summary>
        /// Index of the 0xE5 byte that followed the last accepted unit; a unit starting one
        /// character after it is accepted without its own marker check.
        /// </summary>
        private int _lastConvertPosition = -1;
        /// <summary>
        /// Maps nonzero dictionary tags back to their entries; it is filled alongside _tokenFinder
        /// and exposed as Detokenizer.
        /// </summary>
        protected ReverseTokenFinder _reverseTokenFinder;

        /// <summary>
        /// The parameterless constructor gives culture-independent settings, so double.Parse in
        /// FindNumber reads '.' as the decimal point whatever the machine's culture.
        /// </summary>
        protected NumberFormatInfo _formatter;
        /// <summary>
        /// Index of the next unread character; it indexes _strInput and _byteInput alike.
        /// </summary>
        protected int _nPosition;
        protected string _strInput;
        /// <summary>
        /// Single-byte copy of _strInput made by StartTokenizing; the number, unit and identifier
        /// checks read bytes here at the same indexes used on the string.
        /// </summary>
        protected byte[] _byteInput;
        /// <summary>
        /// Loaded once by the constructor and exposed through Functions.
        /// </summary>
        protected FunctionDictionary _dictionary;
        

        /// <summary>
        /// Indexed by a byte value from _byteInput; true marks bytes that can start or continue an
        /// identifier.
        /// </summary>
        protected bool [] _bIsLetterArray;

        /// <summary>
        /// The three finders must exist before InitializeFunctionDictionary runs, because it adds
        /// entries to all of them.
        /// </summary>
        public Lexer86()
        {
            _tokenFinder = new TokenFinder();
            _unitTokenFinder = new TokenFinder();
            _reverseTokenFinder = new ReverseTokenFinder();
            _formatter = new NumberFormatInfo();
            InitializeFunctionDictionary();
            InitializeIsLetterArray();
        }

       

        /// <summary>
        /// Null until StartTokenizing has run.
        /// </summary>
        public byte[] ByteInput { get { return _byteInput; } }

        #endregion

        #region Lexer Functions

        /// <summary>
        /// Together with GetInputPosition this lets a caller save the cursor and rewind to it;
        /// _lastConvertPosition keeps its last value.
        /// </summary>
        public void ResetInput(int position)
        {
            _nPosition = position;
        }

        public int GetInputPosition()
        {
            return _nPosition;
        }

        public void StartTokenizing(string strInput)
        {
            _nPosition = 0;
            // The value is -2 rather than -1 because GetNextToken accepts a unit when
            // _lastConvertPosition equals _nPosition - 1. At _nPosition 0 that value is -1, so -1
            // would let a unit at the very start pass unchecked.
            _lastConvertPosition = -2;
            _strInput = strInput;

            // A little hack because the lexer needs 8-bit characters instead of the 16-bit
            // unicode that C# prefers.  The best bet for now is to do a byte by byte conversion
            // and store the results in the byte array.
            byte[] bInput = new byte[_strInput.Length * 2];

            int i = 0;
            foreach (char ch in _strInput)
            {
                // Each char is written as its low byte and then its high byte, the little-endian
                // UTF-16 layout that Encoding.Unicode reads; for example 'A' (0x0041) becomes
                // 0x41, 0x00.
                bInput[i] = (byte)(ch & 0xff);
                ++i;
                bInput[i] = (byte)(ch >> 8);
                ++i;
            }

            // Code page 1252 is a single-byte code page, and the lexer relies on that
            // one-byte-per-char layout to read the same index from both the string and the byte
            // array.
            Encoding old = Encoding.GetEncoding(1252);
            _byteInput = Encoding.Convert(Encoding.Unicode, old, bInput);
        }

        /// <summary>
        /// Returns the next lexical token. This function has the side effect that it
        /// changes the input stream by updating _nPosition to the character position of the next
        /// unread character. This means you can't call GetNextToken() muliple times without 
        /// messing everything up. Read the lexer pseudo-code to get a better picture of how this
        /// function should be called.
        /// </summary>
        /// <returns></returns>
        public TokenInfo GetNextToken()
        {
            // Skip any leading whitespace ... the 86 does this, think about it.
            while (_strInput.Length > _nPosition && _strInput[_nPosition] == ' ')
                _nPosition++;

            // tokenStart records where the current token begins, so each TokenInfo can report its
            // start and length.
            int tokenStart;
            // Is it a CR?
            tokenStart = _nPosition;
            // A newline becomes its own CR token of length 1; only the space character is skipped
            // above, so tabs and other blanks go on to the later checks.
            if (_nPosition < _strInput.Length && _strInput[_nPosition] == '\n')
            {
                _nPosition++;
                return new TokenInfo("CR", null, tokenStart, 1);
            }

            // Is it a EOF?
            if (_nPosition >= _strInput.Length)
            {
                // The cursor is not moved here, so every further call keeps returning EOF at the
                // same position.
                return new TokenInfo("EOF", null, tokenStart,1);
            }

            tokenStart = _nPosition;
            
            // Find functions with the unit token
            TokenFinderToken fstUnits = _unitTokenFinder.FindTokenNoCase(_strInput, _nPosition, false, true);
            // Units are tried first and accepted in only two cases; otherwise the same text falls
            // through and may still match as an ordinary token or identifier.
            if (fstUnits != null)
            {
                // This is the adjacency case. For example, a unit at positions 0 and 1 followed by
                // the 0xE5 byte at 2 sets _lastConvertPosition to 2. Once the next token has been
                // read and the cursor reaches 3, a unit there passes because 3 - 1 == 2. A space
                // in between breaks this, because it is skipped first and shifts the start.
                if(_lastConvertPosition== _nPosition-1 )
                {
                    _nPosition += fstUnits.Input.Length;
                    return new TokenInfo("unit", ((FunctionEntry)fstUnits.Data).Name, tokenStart, fstUnits.Input.Length);
                }
                else if( _nPosition + fstUnits.Input.Length < _byteInput.Length )
                {
                    // This is the marker case: the unit is taken only if the byte right after its
                    // matched text is 0xE5. The bound check above keeps this read inside
                    // _byteInput.
                    if( _byteInput[ _nPosition + fstUnits.Input.Length] == 0xE5 )
                    {
                        _nPosition +=  fstUnits.Input.Length;
                        // The value stored is the index of the 0xE5 byte itself, not the position
                        // past it, so the adjacency test above matches a unit that begins one
                        // character later.
                        _lastConvertPosition = _nPosition ;
                        return new TokenInfo("unit", ((FunctionEntry)fstUnits.Data).Name, tokenStart, fstUnits.Input.Length);
                    }
                }

            }
        
            // Is it a string?
            int length;
            // Strings are checked before dictionary tokens so that quoted text is never split into
            // tokens; FindString accepts any text that starts with a quote, closed or not.
            if (FindString(_strInput, _nPosition, out length))
            {
                string str = "";
                if (length > 0)
                    str = _strInput.Substring(_nPosition + 1, length - 2);

                _nPosition += length;
                return new TokenInfo("string", str, tokenStart, length);
            }

            // Is it a transcendental function or state?
            TokenFinderToken definite2 = _tokenFinder.FindTokenNoCase(_strInput, _nPosition, false, true);

            if (definite2 != null)
            {
                // This is to handle a special case where startX B is interpreted as: startX B rather than startXB
                if (FindIdentifier(_nPosition, out length))
                {
                    // When the identifier run starting here is longer than the dictionary match,
                    // the identifier wins. For example, a 6-character built-in followed directly
                    // by a letter gives an identifier length of 7, which is more than 6, so all 7
                    // characters become one identifier. FindIdentifier can also throw here if the
                    // run exceeds 8 characters, even though a dictionary token matched.
                    if (length > definite2.Input.Length)
                    {
                        string strID2 = _strInput.Substring(_nPosition, length);
                        _nPosition += length;
                        return new TokenInfo("identifier", strID2, tokenStart, length);
                    }

                }

                // The token kind and its data both come from the dictionary entry stored in the
                // finder.
                _nPosition += definite2.Input.Length;
                return new TokenInfo(definite2.ParserToken, definite2.Data, tokenStart, definite2.Input.Length);
            }

            // Is it a user defined function? Must be checked after the built-in functions 
            // to prevent user defined functions from interfering with transcendentals
            if (FindIdentifier(_nPosition, out length))
            {
                string strID = _strInput.Substring(_nPosition, length);
                _nPosition += length;
                return new TokenInfo("identifier", strID, tokenStart, length);
            }


            // Is it a number?
            double number;
            // Numbers are tried after identifiers, so a run that starts with a letter byte never
            // reaches FindNumber. Only the text is kept; the number that FindNumber returns is
            // discarded.
            if (FindNumber(_strInput, _nPosition, out number, out length))
            {
                _nPosition += length;
                string str = _strInput.Substring(tokenStart, length);

                return new TokenInfo("number", str, tokenStart, length);
            }

            // Is it an invalid string e.g. "abc<cr> ?
            if (FindString(_strInput, _nPosition, out length))
            {
                string str = "";
                if (length > 0)
                    str = _strInput.Substring(_nPosition, length);

                _nPosition += length;
                return new TokenInfo("string", str, tokenStart, length);
            }

            // Hit an unknown token.  Try to go around it and continue on
            ++_nPosition;
            // The position was already advanced past the bad character, so a caller that catches
            // this exception can call GetNextToken again and resume at the next character.
            throw new LexerException(ProgramEditorResourceManager.GlobalResources.LoadString("UnknownToken"));

            
        }

        /// <summary>
        /// Copies length bytes starting at startPosition out of the converted input; Array.Copy
        /// throws if the range runs past the end of _byteInput.
        /// </summary>
        protected byte[] GetBytes(int startPosition, int length)
        {
            byte[] b = new byte[length];
            Array.Copy(_byteInput, startPosition, b, 0, length);
            return b;
        }

        #endregion

        #region Dictionary Functions

        public FunctionDictionary Functions { get { return _dictionary; } }

        #endregion

        #region Public Training Functions

        /// <summary>
        /// Reads 86Dictionary.xml from the folder that holds the executing assembly; the path is
        /// cut just after the last directory separator so the file name can be appended directly.
        /// </summary>
        protected void InitializeFunctionDictionary()
        {
            _dictionary = new FunctionDictionary();

            string fn = System.Reflection.Assembly.GetExecutingAssembly().Location;
            fn = fn.Substring(0, fn.LastIndexOf(System.IO.Path.DirectorySeparatorChar) + 1);
            _dictionary.Load(fn + @"86Dictionary.xml");

            foreach (FunctionEntry fe in _dictionary.Functions)
            {
                string name = fe.Name;
                string token = fe.Token;

                // Hack because our main token parser expects this to be a separate token and I've not made
                // the code flexible enough to handle it yet
                if (fe.Token == "unit")
                {
                    // Unit entries go only to the unit finder, so neither _tokenFinder nor the
                    // reverse finder ever sees them.
                    _unitTokenFinder.AddToken(new TokenFinderToken(name, token, fe));
                }
                else
                {
                    _tokenFinder.AddToken(new TokenFinderToken(name, token, fe));

                    // A Tag of 0 means the entry has no reverse mapping, so it can be tokenized
                    // but is not added to the reverse finder.
                    if (fe.Tag != 0)
                        _reverseTokenFinder.AddToken(fe.Tag, fe);
                }
            }
        }

        /// <summary>
        /// States of the byte scan in FindNumber; each state decides which bytes may come next.
        /// </summary>
        private enum NumberInputState
        {
            ReadingNothing,
            ReadingInteger,
            ReadingHex,
            ReadingFloat,
            ReadingEE,
            ReadingNegativeEE
        };

        /// <summary>
        /// Measures the number at nPosition with a byte-by-byte state machine over _byteInput, then
        /// checks the run by its final state and any suffix byte. It returns false only when the
        /// first byte can't start a number; malformed runs throw LexerException instead. length
        /// covers the digits plus any suffix byte taken. number holds a parsed value only for plain
        /// decimal text; the other forms set a fixed value instead of parsing.
        /// </summary>
        protected bool FindNumber(string strInput, int nPosition, out double number, out int length)
        {
            int ip = nPosition;
            NumberInputState state = NumberInputState.ReadingNothing;
            // Index of the 0xFB byte that starts an exponent; it is used later to measure the
            // exponent and to allow 0xFA only directly after it.
            int indexofE = -1;
            // Cleared on the first byte that the current state rejects, which ends the loop.
            bool lookingGoodExor = true;

            number = 0;
            length = 0;

            // Read through input until we reject it
            byte ch;
            // The loop always reads at least one byte, so nPosition must lie inside the input. It
            // stops at the end of strInput or at the first rejected byte.
            do
            {
				ch = _byteInput [ip];
                ++ip;

                switch (state)
                {
                    // The first byte chooses the path: an ASCII digit, a byte from 0xEA to 0xEF,
                    // the 0xFB exponent byte, or '.'. Any other byte means no number starts here.
                    case NumberInputState.ReadingNothing:
                        if (ch >= 0x30 && ch <= 0x39)
                        {
                            state = NumberInputState.ReadingInteger;
                        }
                        else if (ch >= 0xea && ch <= 0xef)
                        {
                            state = NumberInputState.ReadingHex;
                        }
                        else if (ch == 0xfb)
                        {
                            state = NumberInputState.ReadingEE;
                            indexofE = ip - 1;
                        }
                        else if (ch == 0x2E)
                        {
                            state = NumberInputState.ReadingFloat;
                        }
                        else
                            return false;
                        break;

                    case NumberInputState.ReadingInteger:
                        if (ch >= 0x30 && ch <= 0x39)
                        {
                            // stay in the same state!
                        }
                        else if (ch >= 0xea && ch <= 0xef)
                        {
                            state = NumberInputState.ReadingHex;
                        }
                        else if (ch == 0xfb)
                        {
                            state = NumberInputState.ReadingEE;
                            indexofE = ip - 1;
                        }
                        else if (ch == 0x2E)
                        {
                            state = NumberInputState.ReadingFloat;
                        }
                        else
                        {
                            // Stepping ip back leaves it on the rejected byte, so length later
                            // counts only accepted bytes and the suffix checks below read that
                            // byte.
                            --ip;
                            lookingGoodExor = false;
                        }
                        break;

                    // After '.', only digits or the exponent byte continue the run; a second '.'
                    // ends it.
                    case NumberInputState.ReadingFloat:
                        if (ch >= 0x30 && ch <= 0x39)
                        {
                            // OK, stay in the same state because all sorts of digits are cool
                        }
                        else if (ch == 0xfb)
                        {
                            state = NumberInputState.ReadingEE;
                            indexofE = ip - 1;
                        }
                        else
                        {
                            --ip;
                            lookingGoodExor = false;
                        }

                        break;


                    // Digits and bytes from 0xEA to 0xEF may mix freely in this state; after the
                    // loop the run must end in the 0xE4 byte.
                    case NumberInputState.ReadingHex:
                        if (ch >= 0x30 && ch <= 0x39)
                        {
                            // OK, stay in the same state because all sorts of digits are cool
                        }
                        else if (ch >= 0xea && ch <= 0xef)
                        {
                            // OK, stay in the same state because all sorts of digits are cool
                        }
                        else
                        {
                            --ip;
                            lookingGoodExor = false;
                        }

                        break;

                    // Digits follow the 0xFB byte; 0xFA is taken only as the byte directly after
                    // it, which is when ip equals indexofE + 2 once incremented.
                    case NumberInputState.ReadingEE:
                        if (ch >= 0x30 && ch <= 0x39)
                        {
                            // OK state stays the same
                        }
                        else if (ch == 0xFA && ip == indexofE+2)
                        {
                            state = NumberInputState.ReadingNegativeEE;
                        }
                        else
                        {
                            --ip;
                            lookingGoodExor = false;
                        }
                        break;

                    // Only digits may follow the 0xFA byte.
                    case NumberInputState.ReadingNegativeEE:
                        if (ch >= 0x30 && ch <= 0x39)
                        {

                        }
                        else
                        {
                            --ip;
                            lookingGoodExor = false;
                        }

                        break;
                }
            }
            while (ip < strInput.Length && lookingGoodExor == true);

            // OK, the string has hit something it doesn't have in it and we're not surem which one
            // it is so we need to figure it out.
            int charStart;
            int positiveOffset;
            int exponentSize;

            // ip now points at the first rejected byte, or at the end of the input if every byte
            // was accepted.
            switch (state)
            {
                case NumberInputState.ReadingInteger:

                    // Check to see if we have a Hex, Octal or Binary digit begining with 0
                    if (ip < _strInput.Length)
                    {
                        // The loop rejects the bytes 0xE1 to 0xE4 in the integer state, so the
                        // byte at ip is the possible suffix; a matching suffix is counted in
                        // length.
                        byte b = _byteInput[ip];

                        if (b == 0xE1)
                        {
                            // Binary
                            for (int i = nPosition; i < ip; i++)
                            {
                                if (_strInput[i] != '0' && _strInput[i] != '1')
                                    throw new LexerException(ProgramEditorResourceManager.GlobalResources.LoadString("BadNumberBinary"));
                            }

                            ip++;
                            length = ip - nPosition;

                            // length includes the suffix byte, so this limit allows up to 15
                            // digits; for example, 101 with its suffix gives length 4.
                            if (length >= 17)
                                throw new LexerException(ProgramEditorResourceManager.GlobalResources.LoadString("BadCountBinary"));

                            number = 999;
                            return true;
                        }
                        else if (b == 0xE2)
                        {
                            // Octal
                            for (int i = nPosition; i < ip; i++)
                            {
                                // Any digit except 8 and 9 is allowed on this path.
                                if (_strInput[i] == '8' || _strInput[i] == '9')
                                    throw new LexerException(ProgramEditorResourceManager.GlobalResources.LoadString("BadNumberOctal"));
                            }

                            ip++;
                            length = ip - nPosition;

                            // With the suffix counted, at most 14 digits pass this limit.
                            if (length >= 16)
                                throw new LexerException(ProgramEditorResourceManager.GlobalResources.LoadString("BadCountOctal"));

                            number = 999;
                            return true;
                        }
                        else if (b == 0xE3)
                        {
                            // Dec
                            ip++;
                            length = ip - nPosition;
                            // length - 1 leaves the suffix byte out of the parsed text; for
                            // example, 25 with its suffix has length 3 and parses "25".
                            number = double.Parse(_strInput.Substring(nPosition, length - 1), _formatter);
                            return true;
                        }
                        else if (b == 0xE4)
                        {
                            // Hex
                            ip++;
                            length = ip - nPosition;
                            // At most 10 digits plus the suffix fit under this limit.
                            if (length >= 12)
                                throw new LexerException(ProgramEditorResourceManager.GlobalResources.LoadString("BadCountHex"));

                            number = 999;
                            return true;
                        }
                        else
                        {
                            // No recognized suffix follows, so the digits alone form the number
                            // and the following byte is left for the next token.
                            length = ip - nPosition;
                            number = double.Parse(_strInput.Substring(nPosition, length), _formatter);
                            return true;
                        }
                    }
                    else
                    {
                        // The digits ran to the end of the input, so there is no suffix byte to
                        // read.
                        length = ip - nPosition;
                        number = double.Parse(_strInput.Substring(nPosition, length), _formatter);
                        return true;
                    }

                case NumberInputState.ReadingFloat:
                    length = ip - nPosition;
                    // A length of 1 means the run was '.' alone, with no digits.
                    if (length == 1)
                        throw new LexerException(ProgramEditorResourceManager.GlobalResources.LoadString("Invalid syntax"));

                    number = double.Parse(_strInput.Substring(nPosition, length), _formatter);
                    return true;

                case NumberInputState.ReadingHex:
                    // This path began with a byte from 0xEA to 0xEF, so it needs the 0xE4 suffix,
                    // which is then counted in length.
                    if (!((ip < _strInput.Length) && _byteInput[ip] == 0xE4))
                        throw new LexerException(ProgramEditorResourceManager.GlobalResources.LoadString("NoNumberBase"));
                    
                    ip++;
                    length = ip - nPosition;
                    number = 999;
                    return true;

                case NumberInputState.ReadingEE:
                    // exponentSize counts the 0xFB byte plus its digits. For example, 1.5 followed
                    // by 0xFB and 12 gives nPosition 0, indexofE 3 and ip 6, so exponentSize is 3,
                    // charStart is 3 and length is 6.
                    exponentSize = ip - indexofE;

                    charStart =  indexofE - nPosition;
                    length = ip - nPosition;

                    // A charStart of 1 with a leading '.' means the part before the exponent was
                    // '.' alone.
                    if (charStart == 1 && _strInput[nPosition] == '.')
                    {
                        throw new LexerException(ProgramEditorResourceManager.GlobalResources.LoadString("InvalidSyntax"));
                    }
                    else if (exponentSize > 4)
                    {
                        // A limit of 4 lets at most 3 exponent digits through.
                        throw new LexerException(ProgramEditorResourceManager.GlobalResources.LoadString("NumberTooLarge"));
                    }
                    else if (exponentSize == 1)
                    {
                        // An exponentSize of 1 means the 0xFB byte had no digits after it.
                        throw new LexerException(ProgramEditorResourceManager.GlobalResources.LoadString("InvalidSyntax"));
                    }

                    // OK, everything checks out
                    number = 999;
                    return true;

                case NumberInputState.ReadingNegativeEE:
                    // Here exponentSize also counts the 0xFA byte, so each limit is one higher
                    // than in the plain exponent case: more than 5 still allows at most 3 digits,
                    // and 2 means no digits follow the 0xFA byte.
                    exponentSize = (ip - indexofE);
                    charStart = indexofE - nPosition;

                    length = ip - nPosition;

                    if (charStart == 1 && _strInput[nPosition] == '.')
                    {
                        throw new LexerException(ProgramEditorResourceManager.GlobalResources.LoadString("InvalidSyntax"));
                    }
                    else if (exponentSize > 5)
                    {
                        throw new LexerException(ProgramEditorResourceManager.GlobalResources.LoadString("NumberTooLarge"));
                    }
                    else if (exponentSize == 2)
                    {
                        throw new LexerException(ProgramEditorResourceManager.GlobalResources.LoadString("InvalidSyntax"));
                    }

                    // OK, everything checks out
                    number = 999;
                    return true;

                default:
                    throw new LexerException("Unexpected error");
            }
        }
        #endregion

        #region Helper Functions

        protected void InitializeIsLetterArray()
        {
            // Marks ASCII A to Z (0x41 to 0x5A) and a to z (0x61 to 0x7A), plus the bytes 0x8A
            // through 0xB5 and 0xBB through 0xCA; every other value stays false.
            _bIsLetterArray = new bool[256];
			Array.Clear (_bIsLetterArray, 0, 256);
            

            int i=0x41;
            for (; i < 0x5B; i++)
                _bIsLetterArray[i] = true;

            i = 0x61;
            for (; i < 0x7B; i++)
                _bIsLetterArray[i] = true;

            i=0xbb;
            for (; i <= 0xca; i++)
                _bIsLetterArray[i] = true;
            // 0xC4 is cleared after its range is set, which makes it the one byte in 0xBB to 0xCA
            // that can't appear in an identifier.
            _bIsLetterArray[0xc4] = false;

            i = 0x8a;
            for (; i < 0xb2; i++)
                _bIsLetterArray[i] = true;

            _bIsLetterArray[0xb2] = true;
            _bIsLetterArray[0xb3] = true;
            _bIsLetterArray[0xb4] = true;
            _bIsLetterArray[0xb5] = true;

        }

        /// <summary>
        /// Measures a run that starts with a letter byte and continues with letter bytes or ASCII
        /// digits, stopping at the end of input. Digits are read from the string and letters from
        /// the byte table, and GetNextToken passes _nPosition as nPosition. A run longer than 8
        /// characters throws ParseErrorException with the start and length.
        /// </summary>
        protected bool FindIdentifier(int nPosition, out int length)
        {
            length = 0;
            char ch = _strInput[length + _nPosition];

            // A digit can't start an identifier, which leaves digit runs for FindNumber.
            if (!(_bIsLetterArray[_byteInput[length + _nPosition]]))
            {
                return false;
            }

            ++length;
            while (length + nPosition < _strInput.Length)
            {
                ch = _strInput[length + _nPosition];
                if (!(_bIsLetterArray[_byteInput[length + _nPosition]]) && (ch < '0' || ch > '9'))
                    break;

                ++length;
            }

            if (length > 8)
            {
                throw new ParseErrorException(ProgramEditorResourceManager.GlobalResources.LoadString("IdentifierTooLong"), nPosition, length);
            }

            return true;
        }

        /// <summary>
        /// Returns false unless the character at nPosition is a quote, and true otherwise. The run
        /// ends at the closing quote, a newline or the end of input. For example, "ab" gives length
        /// 4 including both quotes, while "ab followed by a newline gives length 3 and leaves the
        /// newline for the CR token.
        /// </summary>
        protected bool FindString(string strInput, int nPosition, out int length)
        {
            int ip = nPosition;
            length = 0;

            // First character must be a quote
            if (strInput[nPosition] != '"')
                return false;

            ++ip;

            // Search until we run out or we find an ending quote or cr
            while (ip < strInput.Length && strInput[ip] != '"' && strInput[ip] != '\n')
                ++ip;

            // has it ended normally?
            if (ip < strInput.Length && strInput[ip] == '"')
            {
                length = ip - nPosition + 1;
            }
            else
            {
                // No, Token::EOF;
                length = ip - nPosition;
            }

            return true;
        }

        /// <summary>
        /// The reverse finder built from dictionary entries with nonzero tags.
        /// </summary>
        public ReverseTokenFinder Detokenizer 
        { 
            get 
            { 
                return _reverseTokenFinder; 
            } 
        }

        public TokenFinder UnitTokenFinder
        {
            get
            {
                return _unitTokenFinder;
            }
        }

        /// <summary>
        /// Always returns false and leaves strDetokenized empty.
        /// </summary>
        public bool Detokenize(out string strDetokenized, byte[] bArray)
        {
            strDetokenized = "";

            // Not necessary at the moment
            return false;
        }

        #endregion
    }
}
