namespace Tokenizer68k
{
	/// <summary>
	/// Mock "jump" command in the TI-68k command line. Just writes the given
	/// command tag and then writes how much to shift the instruction pointer
	/// by, but controlled by ElementTransferHelper given to it.
	/// </summary>
	public class ElementTransfer : ElementBase
	{
		private CommandTags					_command;
		private ElementTransferHelper		_helper = null;

		public ElementTransfer(CommandTags command, ElementTransferHelper helper)
		{
			_command = command;
			_helper = helper;
		}

		public override uint Length
		{
			get
			{
				return 4;
			}
		}

		public override void WriteElement(byte[] buffer, uint nStartPosition)
		{
			buffer[nStartPosition] = (byte)CommandTags.IF_STATEMENT_TAG;	// keep in mind it will ALREADY have
			--nStartPosition;										// this tag by the time we're done writing
			buffer[nStartPosition] = (byte)_command;				// the Transfer-type
			--nStartPosition;

			// get the two byte checkpoint info out of the helper
			ushort nCheckpoint = (ushort)_helper.GetCycleOffset(nStartPosition);
			// checkpoint's output depends on type of command
			if (_command == CommandTags.EXIT_TAG)
				nCheckpoint += 4;

			buffer[nStartPosition] = (byte)(nCheckpoint >> 8);
			--nStartPosition;
			buffer[nStartPosition] = (byte)(nCheckpoint & 0xFF);
			--nStartPosition;
		}
	}
}
