using System.Text;

using TIFunctionDictionary;

namespace Tokenizer68k
{
	/// <summary>
	/// Detokenizes functions that show up but are not in the FunctionDictionary. Deals
	///  with both 1-byte tagged and 2-byte tagged functions.
	/// </summary>
	public class DetokenUnknownFunction : DetokenBase
	{

		private TIFunctionDictionary.FunctionEntry _entry;

		public DetokenUnknownFunction(TIFunctionDictionary.FunctionEntry entry)
		{
			_entry = entry;
		}

		public override int ReadInitialInfo(byte[] bArray, int nPosition)
		{
			if (_entry.Tag > 0xFF)
				return 2;
			else
				return 1;
		}

		public override void OutputToken(StringBuilder sb)
		{
			sb.Append(_entry.Name);
		}
	}
}
