using System;
namespace Tokenizer68k
{
	/// <summary>
	/// Element class for executing User Functions. Takes the function name (which is almost
	/// a String type except for the tag) and a list of ElementBase Parameters.
	/// </summary>
	public class ElementFunctionCustom : ElementFunction
	{
		protected uint _nLength;
		protected ElementVariable _eleName;

		public ElementFunctionCustom(ElementVariable functionName)
		{
			_eleName = functionName;
			_nLength = 2 + _eleName.Length;
		}

		public override void AddParameter(ElementBase parameter)
		{
			_nLength += parameter.Length;
			base.AddParameter(parameter);
		}

		public override uint Length
		{
			get
			{
				return _nLength;
			}
		}
		public override void WriteElement(byte[] buffer, uint nStartPosition)
		{
			// first tag is User Function tag which signifies the function name is directly after it
			buffer[nStartPosition] = (byte)CommandTags.CUSTOM_FUNCTION_TAG;
			--nStartPosition;

			// directly writes the function name, no extra tag business
			_eleName.WriteElement(buffer, nStartPosition);
			nStartPosition -= _eleName.Length;

			// then write out all the parameters
			for (int i = 0; i < _aryParameters.Count; i++)
			{
				ElementBase current = (ElementBase)_aryParameters[i];
				current.WriteElement(buffer, nStartPosition);
				nStartPosition -= current.Length;
			}

			// end up with Right Paren
			buffer[nStartPosition] = (byte)CommandTags.RIGHT_PAREN_TAG;
		}
	}
}
