using System;
using System.Text;

using TITokensAndFonts;
namespace Tokenizer68k
{
	/// <summary>
	/// Most basic of If line detokenizers. Essentially used in the "Old style" block
	/// to designate to the executor that the statements should be run based on the
	/// condition.
	/// </summary>
	public class DetokenIfThen : DetokenBase
	{
		protected DetokenBase	_condition;

		public DetokenIfThen()
		{
			_condition = null;
		}

		public override void AddChild(DetokenBase child)
		{
			if (_condition != null)
				throw new Exception("IfThen statement already has condition");
			_condition = child;
		}

		public override bool IsDone(byte nextTag)
		{
			if (_condition == null)
				return false;
			else
				return true;
		}

		public override int ReadInitialInfo(byte[] bArray, int nPosition)
		{
			// verify that it's an If with a Then block
			if ((byte)CommandTags.IF_STATEMENT_TAG != bArray[nPosition])
				throw new Exception("IfThen statement read bad tag");
			--nPosition;
			if ((byte)CommandTags.IF_WITH_THEN_BLOCK_TAG != bArray[nPosition])
				throw new Exception("IfThen statement read bad tag");

			return 2;
		}

		public override void OutputToken(StringBuilder sb)
		{
			sb.Append(DetokenIf.IfString);
			sb.Append(Globals._cSpace);
			_condition.OutputToken(sb);
			sb.Append(Globals._cSpace);
			sb.Append(DetokenIf.ThenString);
		}
	}
}
