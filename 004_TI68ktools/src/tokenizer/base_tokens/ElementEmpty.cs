/*
 * An element that takes zero bytes and writes nothing to the buffer.
 */
using System;

namespace Tokenizer68k
{
	public class ElementEmpty : ElementBase
		{
		public ElementEmpty()
			{
			}

		public override UInt32 Length
		{
			get { return 0; }
		}

		public override void WriteElement(byte[] buffer, UInt32 nStartPosition)
		{
		}
	}
}
