using System;
using System.Collections;
using System.Text;

using TITokensAndFonts;
namespace Tokenizer68k
{
	/// <summary>
	/// DetokenBase class for the loop construct in the TI-68k command line. Initial part of the loop
	/// is declared with this class (and is parsed with pre-knowledge of it's type in ConstructTree).
	/// </summary>
	public class DetokenForLoop : DetokenBase
	{
		protected ArrayList _parameters;

		protected static string strFor;
		public static string ForString
		{
			get
			{
				return strFor;
			}
			set
			{
				strFor = value;
			}
		}
		protected static string strEndFor;
		public static string EndForString
		{
			get
			{
				return strEndFor;
			}
			set
			{
				strEndFor = value;
			}
		}

		public DetokenForLoop()
		{
			_parameters = new ArrayList();
		}

		public override bool IsDone(byte nextTag)
		{
			// if the next tag is a RIGHT_PAREN, we're done
			if (nextTag == (byte)CommandTags.RIGHT_PAREN_TAG)
				return true;

			return false;
		}

		public override bool IsEatingLastTag
		{
			get
			{
				return true;
			}
		}

		public override void AddChild(DetokenBase child)
		{
			_parameters.Add(child);
		}

		public override int ReadInitialInfo(byte[] bArray, int nPosition)
		{
			if ((byte)CommandTags.IF_STATEMENT_TAG != bArray[nPosition])
				throw new Exception("Couldn't verify For tag");
			--nPosition;
			if ((byte)CommandTags.FOR_LOOP_TAG !=  bArray[nPosition])
				throw new Exception("Couldn't verify For tag");

			return 2; // read 2 tags
		}

		public override void OutputToken(StringBuilder sb)
		{
			sb.Append(ForString);
			sb.Append(Globals._cSpace);

			if (_parameters.Count > 0)
			{
				((DetokenBase)_parameters[0]).OutputToken(sb);
				// make commands look nice and separated
				for (int i = 1; i < _parameters.Count; ++i)
				{
					sb.Append(Globals._cComma);
					((DetokenBase)_parameters[i]).OutputToken(sb);
				}
			}
		}
	}
}
