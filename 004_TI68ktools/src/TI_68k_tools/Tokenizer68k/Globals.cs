namespace Tokenizer68k
{
	/// <summary>
	/// Characters the detokenizers put between the parts of a line.
	/// </summary>
	public class Globals
	{
		public const char _cSpace = ' ';
		public const char _cComma = ',';
		public const char _cLeftParen = '(';
		public const char _cRightParen = ')';
		public const char _cSemicolon = ';';
	}
}
