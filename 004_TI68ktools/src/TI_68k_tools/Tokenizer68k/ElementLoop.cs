namespace Tokenizer68k
{
	/// <summary>
	/// Base class for the main program loops. Keeps track of where its' start point
	/// is in the cycle creation and writing. This is useful for figuring out where looping
	/// should occur for functions like Cycle or Exit.
	/// </summary>
	public abstract class ElementLoop : ElementBase
	{
		protected uint _nStartPosition;

		public uint StartPosition
		{
			get
			{
				return _nStartPosition;
			}
		}

		protected ElementLoop()
		{
		}
	}
}
