/*
 * 16-bit unary operator tag codes; INDIRECTION_TAG is the only one needing both bytes.
 */
namespace Tokenizer68k
{
	public enum UnaryOperatorTag : ushort
	{
		TRANSPOSE_TAG = 0x0075,
		FACTORIAL_TAG = 0x0076,
		PERCENT_TAG = 0x0077,
		RADIANS_TAG = 0x0078,
		NOT_TAG = 0x0079,
		NEGATION_TAG = 0x007a,
		DEGREES_TAG = 0xCD,
		PRIME_TAG = 0xEF,
		INDIRECTION_TAG = 0xE301
	}
}
