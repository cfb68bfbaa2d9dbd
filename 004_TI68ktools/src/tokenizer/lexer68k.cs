using System;
using TIFunctionDictionary;
using TIParserLib;
using ProgramEditorResourceManager;
using System.Reflection;
using System.Text;
namespace Tokenizer68k
{
	#region FunctionDictionaryFlags class
	public abstract class TI92FamilyFunctionFlags
	{
		public const int Requires89Flag = 0x0001;
		public const int Requires92Flag = 0x0002;
		public const int RequiresV200Flag = 0x0004;
		public const int RequiresKomodoFlag = 0x0008;
		public const int CommandAllowedInFn = 0x0010;
		public const int FunctionIllegalInFn = 0x0020;

		protected TI92FamilyFunctionFlags()
		{}
	}
	#endregion

	/// <summary>
	/// Class that represents the Lexer for any of the TI-89, TI-92, or V200 PLus since the
	/// lexer design for these three is exactly the same.
	/// </summary>
	public class Lexer92Family : ILexer
	{
		/// <summary>
		/// Constructs a new lexer for the specified type of TI-92 family member (TI-89, TI-92+, or V200PLT).
		/// </summary>
		/// <param name="type">Whether to construct a TI-89, TI-92+, or V200PLT parser.</param>
		public Lexer92Family(TI92FamilySubclass type)
		{
			_parserType = type;
			
			_tokenFinder = new TokenFinder();
			_reverseTokenFinder = new ReverseTokenFinder();

			_formatter = new System.Globalization.NumberFormatInfo();

			InitializeFunctionDictionary();
			InitializeIsLetterArray();
		}

		/// <summary>
		/// Gets the internally represented input
		/// </summary>
		public byte[] ByteInput
		{
			get{return _byteInput;}
		}

		/// <summary>
		/// Resets the position of the Lexer.
		/// </summary>
		/// <param name="position">The position to set the lexer to</param>
		public void ResetInput(int position)
		{
			_nPosition = position;
		}

		/// <summary>
		/// Returns the position in the program that the last token was read from
		/// </summary>
		/// <returns></returns>
		public int GetInputPosition()
		{
			return _nPosition;
		}

		/// <summary>
		/// Initializes all the member variables of the lexer for the input,
		/// and sets the current position to 0.
		/// </summary>
		/// <param name="strInput">The input to start parsing</param>
		public void StartTokenizing(string strInput)
		{
			_nPosition = 0;
			_strInput = strInput;

			// convert all characters to internal character set
			//(convert to the system default encoding)

			byte [] utf16 = new byte[_strInput.Length * 2];
			int i = 0;

			// The following code is a work around for a code conversion bug between Unicode and 
			// Windows-1252.
			foreach (char character in _strInput)
			{ 
				// Shift the unicode value back to ASCII if needed since ASCII <  0x0100
				utf16[i] = (byte) ((character < 0x0100) ? (character) : (character & 0xFF));
				i++;
				utf16[i] = (byte) (character >> 8);
				i++;
			}	
			Encoding ascii = Encoding.GetEncoding(1252);
			_byteInput = System.Text.Encoding.Convert(System.Text.Encoding.Unicode, ascii, utf16);
		}

		/// <summary>
		/// Returns the next token from the input.  Checks to see if there is a known HW2 built-in function
		/// at the start of the input.  If there is no known built-in function, then it checks to see if there
		/// is an identifier.  If there is no identifier, it checks to see if there is a number (both floating
		/// and non-negative integers are checked).  If not, it throws an internal error.
		///
		/// If there are no more tokens, it returns an EOF token.
		/// </summary>
		/// <returns>The next token in the input.</returns>
		
		public TokenInfo GetNextToken()
		{
			//first, remove spaces
			while (_nPosition < _strInput.Length && _strInput[_nPosition] == ' ')
				_nPosition++;

			int length;
			TokenFinderToken match;
			int startingPosition = _nPosition;	//in case we don't return a built-in token
															//if the built-in token is a prefix of an identifier

			if (_nPosition < _strInput.Length && _strInput[_nPosition] == '\n')
			{
				_nPosition++;
				return new TokenInfo( "CR", null, startingPosition, 1);
			}

			if (_nPosition >= _strInput.Length)
				return new TokenInfo( "EOF", null, startingPosition, 1);

			startingPosition = _nPosition;

			string identifier;

			if ((match = _tokenFinder.FindTokenNoCase(_strInput, _nPosition, false)) != null)
			{
				//check if the token matched is actually a prefix of an identifier
				
				string identifierLengthCheck;
				int identifierLength;

				if (FindIdentifier(_nPosition, out identifierLength) && identifierLength > match.Input.Length)
				{
					identifierLengthCheck = _strInput.Substring(_nPosition, identifierLength);
					_nPosition += identifierLength;

					return new TokenInfo( "identifier", identifierLengthCheck, startingPosition, identifierLength);
				}
				
				_nPosition+= match.Input.Length;
				return new TokenInfo( match.ParserToken, match.Data, startingPosition, match.Input.Length);
			}

			//if it did not match a function, find the length of the identifier and copy it
			
			if (FindIdentifier(_nPosition, out length))
			{
				identifier = _strInput.Substring(_nPosition, length);
				_nPosition += length;
					
				return new TokenInfo( "identifier", identifier, startingPosition, length);
			}

			ElementBase element;

			if (FindNumber(_strInput, _nPosition, out element, out length))
			{
				_nPosition += length;
				return new TokenInfo("number", element, startingPosition, length);
			}

			_nPosition++;
			throw new LexerException(GlobalResources.LoadString("UnknownToken"));
		}

		/// <summary>
		/// Gets the bytes from the lexer.
		/// </summary>
		/// <param name="startPosition">The position in the byte array input to start reading from</param>
		/// <param name="length">The number of bytes to copy</param>
		/// <returns>A byte array of the specified length</returns>
		protected byte[] GetBytes(int startPosition, int length)
		{
			byte [] o = new byte[length];
			System.Array.Copy(_byteInput, startPosition, o, 0, length);
			return o;
		}

		/// <summary>
		/// Returns the function dictionary for tokenizing and detokenizing.
		/// </summary>
		public TIFunctionDictionary.FunctionDictionary Functions
		{
			get {return _dictionary;}
		}

		/// <summary>
		/// Loads the function dictionary (89Dictionary.xml, next to the assembly) and registers
		/// the functions that this calculator model supports with the token finders.
		/// </summary>
		protected void InitializeFunctionDictionary()
		{
			_dictionary = new FunctionDictionary();
			string assemblyLoc = Assembly.GetExecutingAssembly().Location;
			assemblyLoc = assemblyLoc.Substring(0, assemblyLoc.LastIndexOf(System.IO.Path.DirectorySeparatorChar) + 1);
			_dictionary.Load(assemblyLoc + @"89Dictionary.xml");

			string strFunctionName;
			string strInput;

			foreach (FunctionEntry o in _dictionary.Functions)
			{
				strFunctionName = o.Name;
				strInput = o.Token;

				if (_parserType == TI92FamilySubclass.TI92)
				{
					//only parse built-in functions
					//according to the UI group the 92 Plus lexer should not keep track of the Voyage 200 only functions or the Komodo only functions
					if ((o.Flags & TI92FamilyFunctionFlags.Requires89Flag) > 0 || (o.Flags & TI92FamilyFunctionFlags.RequiresV200Flag) > 0 || (o.Flags & TI92FamilyFunctionFlags.RequiresKomodoFlag) > 0)
						continue;
					_tokenFinder.AddToken(new TokenFinderToken(strFunctionName, strInput, o));
					if (o.Tag != 0)
						_reverseTokenFinder.AddToken(o.Tag, o);
					foreach (ParameterList p in (System.Collections.ArrayList)o.Overloads)
					{
						if (p.TagOverride > 0)
						{
							FunctionEntry newFunction  = new FunctionEntry();
							newFunction.Name = o.Name;
							newFunction.Tag = p.TagOverride;
							((System.Collections.ArrayList)newFunction.Overloads)[0] = p;
							newFunction.Token = o.Token;
							newFunction.IsToken = o.IsToken;

							_reverseTokenFinder.AddToken(newFunction.Tag, newFunction);
							break;
						}
					}
				}
				else if (_parserType == TI92FamilySubclass.Voyage200)
				{
					//according to the UI group the V200 lexer should not keep track of the 92 Plus only functions or the Komodo only functions
					if ((o.Flags & TI92FamilyFunctionFlags.Requires92Flag) > 0 || (o.Flags & TI92FamilyFunctionFlags.RequiresKomodoFlag) > 0)
						continue;
					_tokenFinder.AddToken(new TokenFinderToken(strFunctionName, strInput, o));
					if (o.Tag != 0)
						_reverseTokenFinder.AddToken(o.Tag, o);
					foreach (ParameterList p in (System.Collections.ArrayList)o.Overloads)
					{
						if (p.TagOverride > 0)
						{
							FunctionEntry newFunction  = new FunctionEntry();
							newFunction.Name = o.Name;
							newFunction.Tag = p.TagOverride;
							((System.Collections.ArrayList)newFunction.Overloads)[0] = p;
							newFunction.Token = o.Token;
							newFunction.IsToken = o.IsToken;
							_reverseTokenFinder.AddToken(newFunction.Tag, newFunction);
							break;
						}
					}
				}
				else if (_parserType == TI92FamilySubclass.Komodo)
				{
					//according to the UI group the ev2 lexer should not keep track of the 92 Plus only functions
					if ((o.Flags & TI92FamilyFunctionFlags.Requires92Flag) > 0)
						continue;
					_tokenFinder.AddToken(new TokenFinderToken(strFunctionName, strInput, o));
					if (o.Tag != 0)
						_reverseTokenFinder.AddToken(o.Tag, o);
					foreach (ParameterList p in (System.Collections.ArrayList)o.Overloads)
					{
						if (p.TagOverride > 0)
						{
							FunctionEntry newFunction  = new FunctionEntry();
							newFunction.Name = o.Name;
							newFunction.Tag = p.TagOverride;
							((System.Collections.ArrayList)newFunction.Overloads)[0] = p;
							newFunction.Token = o.Token;
							newFunction.IsToken = o.IsToken;
							_reverseTokenFinder.AddToken(newFunction.Tag, newFunction);
							break;
						}
					}
				}
				else if (_parserType == TI92FamilySubclass.TI89)
				{
					//according to the UI group the 89 lexer should not keep track of the 92 Plus only functions or the V200 only functions
					if ((o.Flags & TI92FamilyFunctionFlags.Requires92Flag) > 0 || (o.Flags & TI92FamilyFunctionFlags.RequiresV200Flag) > 0 || (o.Flags & TI92FamilyFunctionFlags.RequiresKomodoFlag) > 0)
						continue;
					_tokenFinder.AddToken(new TokenFinderToken(strFunctionName, strInput, o));
					if (o.Tag != 0)
						_reverseTokenFinder.AddToken(o.Tag, o);
					foreach (ParameterList p in (System.Collections.ArrayList)o.Overloads)
					{
						if (p.TagOverride > 0)
						{
							FunctionEntry newFunction  = new FunctionEntry();
							newFunction.Name = o.Name;
							newFunction.Tag = p.TagOverride;
							((System.Collections.ArrayList)newFunction.Overloads)[0] = p;
							newFunction.Token = o.Token;
							newFunction.IsToken = o.IsToken;
							_reverseTokenFinder.AddToken(newFunction.Tag, newFunction);
							break;
						}
					}
				}
			}
		}

		/// <summary>
		/// Finds a HW2 number in the fiven input.
		/// </summary>
		/// <param name="input">The input to search for the number in</param>
		/// <param name="nPosition">The position in the input to start looking at</param>
		/// <param name="number">Out. The element that was parsed by the lexer.</param>
		/// <param name="length">Out. The number of characters that make up the number.</param>
		/// <returns>True if a valid number is found</returns>
		protected bool FindNumber(string input, int nPosition, out ElementBase number, out int length)
		{
			bool floatingPt = false;	//has been found
			length = 0;
			number = null;

			//if it doesn't contain any numbers, then get out
			char current = input[nPosition];
			if (current != '.' && (current < '0' || current > '9') && _byteInput[nPosition] != 0x96)
				return false;
			
			#region If it's in hexadecimal format, find it
			if (input[nPosition] == '0' && nPosition + 1 < input.Length && (input[nPosition+1] == 'h' || input[nPosition+1] == 'H'))
			{
				length += 2;	//exclude "0h" or "0H"

				while (length + nPosition < input.Length)
				{
					current = input[nPosition + length];
					if ( (current < '0' || current > '9') && (current < 'A' || current > 'F') && (current < 'a' || current > 'f'))
						break;
					length++;
				}

				//check that we had at least 3 chars (0h<at least one digit>) and not more than 8 digit + 2 == 10
				if (length <= 2 || length > 10)
					throw new ParseErrorException(GlobalResources.LoadString("SyntaxError"), nPosition + 2, 1);
				number = new ElementNonNegativeInt(System.UInt32.Parse(input.Substring(nPosition+2, length-2),
					System.Globalization.NumberStyles.HexNumber).ToString());
				return true;
			}
			#endregion
			
			#region If it's in binary format, find it

			if (input[nPosition] == '0' && nPosition + 1 < input.Length && (input[nPosition+1] == 'b' || input[nPosition+1] == 'B'))
			{
				length += 2;	//exclude "0b" or "0B"

				while (length + nPosition < input.Length)
				{
					current = input[nPosition + length];
					if (current < '0' || current > '9')	//we want to stop at 2, so we can give ParseErrorException
						break;
					if (current != '0' && current != '1')
						throw new ParseErrorException(GlobalResources.LoadString("BadNumberBinary"), length + nPosition, 1);
					length++;
				}

				//check that we had at least 3 chars (0b1) and not more than 32 + 2 == 34
				if (length <= 2 || length > 34)
					throw new ParseErrorException(GlobalResources.LoadString("SyntaxError"), nPosition + 2, 1);

				uint value = 0;
				for (int i = 2; i < length; i++)
				{
					value <<= 1;
					if (input[nPosition + i] == '1')
						value++;
				}

				number = new ElementNonNegativeInt(value.ToString());
				return true;
			}
			#endregion
			
			#region If it's in float format, find it
			if (_byteInput[nPosition] == 0x96)	//float
			{
				int numberStart = 1;
				length++;
				bool negative = false;

				if (length + nPosition < input.Length && input[nPosition+1] == 0xaa)
				{
					length++;
					negative = true;
					numberStart++;
				}

				//search for a digit
				while (length + nPosition < input.Length)
				{
					current = input[nPosition + length];
					if (current < '0' || current > '9')
						break;
					length++;
				}

				if (length > 4 && !negative || length > 5 && negative != false || length < 2 && !negative
					|| length < 3 && negative != false)
					throw new ParseErrorException(GlobalResources.LoadString("SyntaxError"), nPosition + (negative ? 4 : 3), 1);

				if (negative)
					number = new ElementFloat(Math.Pow(10, -1 * double.Parse(input.Substring(numberStart + nPosition, length - numberStart))));
				else
					number = new ElementFloat(Math.Pow(10, double.Parse(input.Substring(numberStart + nPosition, length - numberStart))));

				return true;
			}
			#endregion

			//it's just a number -- integer or floating
			//read the numbers
			while (length + nPosition < input.Length)
			{
				current = input[nPosition+length];
				//a float can only have one decimal pt
				if (floatingPt && current == '.')
					break;

				if (!((current >= '0' && current <= '9') || current == '.'))
					break;

				if (current == '.')
					floatingPt = true;
				
				length++;
			}

			bool fElementFloat = false;
			ElementBase power = null;
			int length2 = 0;

			if (length + nPosition < input.Length && _byteInput[nPosition + length] == 0x96 &&	FindNumber(input, nPosition + length, out power, out length2))
				fElementFloat = true;

			if (!floatingPt && !fElementFloat)
				number = new ElementNonNegativeInt(input.Substring(nPosition, length));
			else
			{
				string numberString = input.Substring(nPosition, length);

				double result;
				try
				{
					result = System.Double.Parse(numberString, _formatter);
				}
				catch(System.FormatException )
				{
					return false;
				}
				
				if (fElementFloat)
				{
					result = result * ((ElementFloat)power).Value;
					length += length2;
				}
				number = new ElementFloat(result);
			}
			return true;
		}

		/// <summary>
		/// Sets up a table of the ASCII characters to specify what ASCII characters constitute a valid letter
		/// or not in the program
		/// </summary>
		protected void InitializeIsLetterArray()
		{
			_bIsLetterArray = new bool[256];
			System.Array.Clear(_bIsLetterArray, 0, 256);

			//english upper case letters
			for (int i = 0x41; i <0x5b; i++)
				_bIsLetterArray[i] = true;

			//english lower case letters
			for (int i = 0x61; i <0x7b; i++)
				_bIsLetterArray[i] = true;

			//standard lower case greek start from 0x80
			for (int i = 0x80; i <0x95; i++)
				_bIsLetterArray[i] = true;
			
			_bIsLetterArray[0xb1] = true; //pi
			
			_bIsLetterArray[0x8b] = false; //integral
			_bIsLetterArray[0x8c] = false; //summation

			//greek upper case letters
			for (int i = 0xc0; i < 0xc6; ++i)
				_bIsLetterArray[i] = true;
			_bIsLetterArray[0xc7] = true;//theta
			_bIsLetterArray[0xe7] = true;//heavier theta

			for (int i = 0xc8; i < 0xcc; ++i)
				_bIsLetterArray[i] = true;
			for (int i = 0xcc; i < 0xd0; ++i)
				_bIsLetterArray[i] = true;
			_bIsLetterArray[0xd1] = true;//lambda
			_bIsLetterArray[0xf1] = true;//omega

			for (int i = 0xd2; i < 0xd7; ++i)
				_bIsLetterArray[i] = true;


			//math lower case letters
			for (int i = 0xd9; i < 0xdd; ++i)
				_bIsLetterArray[i] = true;
			
			for (int i = 0xdd; i < 0xde; ++i)
				_bIsLetterArray[i] = true;


			//degree, prime, dprime, etc.
			for (int i = 0xe0; i < 0xe6; ++i)
				_bIsLetterArray[i] = true;
			_bIsLetterArray[0xe6] = true;

			for (int i = 0xe8; i < 0xec; ++i)
				_bIsLetterArray[i] = true;
			for (int i = 0xec; i < 0xf0; ++i)
				_bIsLetterArray[i] = true;
			for (int i = 0xe8; i < 0xec; ++i)
				_bIsLetterArray[i] = true;
			_bIsLetterArray[0xf0] = true;

			for (int i = 0xf2; i < 0xf7; ++i)
				_bIsLetterArray[i] = true;

			//non-breaking spaces are valid
			for (int i = 0xf9; i < 0xfd; ++i)
				_bIsLetterArray[i] = true;

			for (int i = 0xfd; i < 0x0100; ++i)
				_bIsLetterArray[i] = true;

			_bIsLetterArray['_'] = true;
		}


		/// <summary>
		/// Searches for a valid identifier.
		/// </summary>
		/// <param name="nPosition">The position in the program to start looking at</param>
		/// <param name="length">Out. The length of the identifier found.</param>
		/// <returns>True if an identifier was found</returns>
		protected bool FindIdentifier(int nPosition, out int length)
		{
			bool bFoundNonNumber = false;
			length = 0;
			int extensionPosition = -1;			//the position of the "\"
			
			//identifiers don't start with numbers
			char curChar = _strInput[length + _nPosition];
			if (!_bIsLetterArray[_byteInput[length+_nPosition]])
				return false;

			//underscores only count as prefixes
			if (curChar == '_')
				bFoundNonNumber = true;

			length++;

			//read in the input
			while (length + nPosition < _strInput.Length)
			{
				curChar = _strInput[length + _nPosition];
		
				if (curChar == '\\' && extensionPosition == -1)
				{
					extensionPosition = length;
					length++;
				}
					//capital greek letters can only be used in the variable names
					//so they don't constitute letters or numbers
				else if (!_bIsLetterArray[_byteInput[length + _nPosition]] && (curChar < '0' || curChar > '9'))
				{
					//a dot followed by a letter also separates the name
					if (curChar != '.' || length + nPosition + 1 >= _strInput.Length || !_bIsLetterArray[_byteInput[length+1 + _nPosition]])
						break;
					extensionPosition = length;
					length++;
				}
				else
				{
					if (bFoundNonNumber && curChar == '_')		//underscores only count as prefixes
						break;
					length++;
				}
			}
			
			if (extensionPosition > 8 || (extensionPosition == -1 && length > 8) || (extensionPosition != -1 && (length - extensionPosition) - 1 > 8))
				throw new ParseErrorException(GlobalResources.LoadString("IdentifierTooLong"), nPosition, length);

			return true;
		}

		/// <summary>
		/// Reads the current position of the program as a string.
		/// </summary>
		/// <returns>The string read</returns>
		public string ReadString()
		{
			int endOfString = _nPosition;

			if (_strInput[_nPosition] != '"')
				throw new Exception("Couldn't read string: first character wasn't \"");
			
			endOfString ++;
			while (endOfString < _strInput.Length && _strInput[endOfString] != '"' && _strInput[endOfString] != '\n')
				endOfString++;

			if (endOfString == _strInput.Length  || _strInput[endOfString] != '"')
				throw new ParseErrorException(GlobalResources.LoadString("Expected\""), endOfString, 1);
			
			string str = _strInput.Substring(_nPosition + 1, endOfString - _nPosition - 1);
			_nPosition = endOfString + 1;
			return str;
		}

		/// <summary>
		/// Counts the spaces that directly precede the token at the given position.
		/// </summary>
		/// <param name="nTokenPosition">The position within the input of the start of the token_</param>
		/// <returns>The number of spaces preceding the token</returns>
		public int GetPreSpaceCount(int nTokenPosition)
		{
			int nSpaceCount = 0;
			int preCheck = nTokenPosition-1; 
			while (preCheck >= 0 && _strInput[preCheck] == ' ')
			{
				preCheck--;
				nSpaceCount++;
			}
			return nSpaceCount;
		}
		
		/// <summary>
		/// Reads to the rest of the line for command or comment string.  That means it puts
		/// the remainder of the program into a string until a newline (\n) is encountered or
		/// the end of the program is reached.  If a newline with a space-in-string marker
		/// <code>"\n" + chr(168) + "~"</code> is discovered, the two-character space-in-string
		/// marker is thrown away.
		/// </summary>
		/// <returns>Returns the rest of the line of the program as a string</returns>
		public string ReadRestOfLine()
		{
			int commandStart = _nPosition;
			System.Collections.ArrayList NewLinePositions = new System.Collections.ArrayList();
			
			while (true)
			{
				if (_nPosition < _strInput.Length && _strInput[_nPosition] == '\n')
				{
					if (_nPosition < _strInput.Length - 2 && _byteInput[_nPosition+1] == 168 && _strInput[_nPosition + 2] == '~')
					{
						NewLinePositions.Add(_nPosition);
						_nPosition += 3;
						continue;
					}
					NewLinePositions.Add(_nPosition);
					break;
				}
				if (_nPosition >= _strInput.Length)
				{
					NewLinePositions.Add( _nPosition);
					break;
				}
				_nPosition++;
			}

			System.Text.StringBuilder sb = new System.Text.StringBuilder();
			int lastPosition = commandStart;
			foreach (int newLinePos in NewLinePositions)
			{
				int length = newLinePos - lastPosition;
				if (newLinePos != _nPosition)
					length++;
				sb.Append(_strInput.Substring(lastPosition, newLinePos - lastPosition));
				//this is to remove the space-in-string marker
				lastPosition = newLinePos + 3;	//skip the space-in-string marker
				if (newLinePos != _nPosition)
					sb.Append('\n');
			}

			return sb.ToString();
		}

		public TIParserLib.ReverseTokenFinder Detokenizer
		{
			get{return _reverseTokenFinder;}
		}

		protected TokenFinder _tokenFinder;
		protected ReverseTokenFinder _reverseTokenFinder;
		protected System.Globalization.NumberFormatInfo _formatter;
		private TI92FamilySubclass _parserType;
		protected int _nPosition;
		protected string _strInput;
		protected byte[] _byteInput;
		protected FunctionDictionary _dictionary;
		protected bool[] _bIsLetterArray;//for fast access to identifier characters
	}
}
