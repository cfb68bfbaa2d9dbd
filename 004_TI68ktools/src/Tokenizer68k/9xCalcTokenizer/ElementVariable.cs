namespace Tokenizer68k
{
	/// <summary>
	/// Summary description for ElementVariable.
	/// </summary>
	public abstract class ElementVariable: ElementBase
	{
		public abstract override string ToString();

		// construct based on user input
		protected ElementVariable()
		{
		}
	}
}
