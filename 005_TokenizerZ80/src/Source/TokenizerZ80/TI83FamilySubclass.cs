/*
 * Names three subclasses of the TI-83 family, with the fixed integer values 0, 1 and 2.
 */
namespace TokenizerZ80
{
	public enum TI83FamilySubclass : int
	{
		TI83 = 0,
		TI83Plus = 1,
		Chameleon = 2,
	}
}
