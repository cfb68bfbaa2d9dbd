/*
 * Byte-valued tag codes whose numbers are set explicitly, not by order.
 */
namespace Tokenizer68k
{
	public enum SecondaryTags : byte
	{
		INDIRECTION_TAG = 0x01,
		CONVERT_TAG = 0x05,
		ANGLE_TAG = 0x23,
		POLAR_COMPLEX_TAG = 0x026,
		ROWAUG_TAG = 0x35
	}
}
