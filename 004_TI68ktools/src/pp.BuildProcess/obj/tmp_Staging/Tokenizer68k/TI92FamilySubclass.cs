/*
 * Four model subclasses of one family, numbered zero to three by order.
 */
namespace Tokenizer68k
{
	public enum TI92FamilySubclass
	{
		TI89,
		TI92,
		Voyage200,
		Komodo
	}
}
