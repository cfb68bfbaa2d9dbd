/*
 * Separator kinds: colon or end of line, with zero meaning undefined.
 */
namespace Tokenizer68k
{
	public enum SeparatorType
	{
		SEPARATOR_UNDEFINED = 0,
		SEPARATOR_COLON = 1,
		SEPARATOR_EOL = 2		
	}
}
