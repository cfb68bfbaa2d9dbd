using System;
namespace Tokenizer68k
{
	/// <summary>
	/// Helper class to tell jump points where to jump. Can only communicate with one
	/// instance given (for other types, implement more counters).
	/// </summary>
	public class ElementTransferHelper
	{
		private ElementLoop		_loop = null;			// loop it refers to

		public ElementTransferHelper()
		{
		}

		public ElementLoop Loop
		{
			set
			{
				_loop = value;
			}
		}

		public uint GetCycleOffset(uint nCycleStartPosition)
		{
			if (_loop == null)
				throw new Exception("GetCycleOffset called too soon");
			// offset into the cycle loop
			uint nElementAfterLoopStart = _loop.Length;

			// where we are in relation to end of the cycle
			uint nLowerPortion = _loop.StartPosition;
			uint nUpperPortion = nCycleStartPosition;
			uint nPositionWithinCycle = nElementAfterLoopStart - (nLowerPortion - nUpperPortion);
			nPositionWithinCycle -= 4;

			// we need to begin the cycle 3 tags in from where it starts
			// getting the cycle structure exact was rather tedious
			return nPositionWithinCycle;
		}
	}
}
