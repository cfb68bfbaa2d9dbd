/*
 * Exception type for detokenization errors that carries only a message string.
 */
using System;

namespace Tokenizer68k
{
	public class DetokenizationException : System.Exception
	{
		public DetokenizationException(string message)
			: base(message)
		{
		}
	}
}
