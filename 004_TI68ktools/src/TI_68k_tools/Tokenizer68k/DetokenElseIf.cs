/*
 * Turns an ElseIf line from a token buffer, read toward lower indexes, back into text.
 * ReadInitialInfo checks the two-byte tag pair and reports that it used 2 bytes. The caller then
 * hands over one child, which becomes the condition. OutputToken writes the ElseIf keyword, the
 * condition and the Then keyword, separated by spaces, using the keyword strings kept on
 * DetokenIf.
 */
using System;
using System.Text;

using TITokensAndFonts;
namespace Tokenizer68k
{
	/// <summary>
	/// "Old style" ElseIf detokenizer. Includes the condition for the block under it.
	/// </summary>
	public class DetokenElseIf : DetokenBase
	{
		protected	DetokenBase	_condition;

		public DetokenElseIf()
		{
			_condition = null;
		}

		public override void AddChild(DetokenBase child)
		{
			if (_condition != null)
				throw new Exception("ElseIf statement already has condition");
			_condition = child;
		}

		/// <summary>
		/// The node is finished as soon as a condition is present, whatever the next tag is, so a
		/// second AddChild call throws.
		/// </summary>
		public override bool IsDone(byte nextTag)
		{
			if (_condition == null)
				return false;
			else
				return true;
		}

		public override int ReadInitialInfo(byte[] bArray, int nPosition)
		{
			// verify that it's an ElseIf
			if ((byte)CommandTags.IF_STATEMENT_TAG != bArray[nPosition])
				throw new Exception("ElseIf statement read bad tag");
			--nPosition;
			if ((byte)CommandTags.IF_STATEMENT_ELSE_IF_TAG != bArray[nPosition])
				throw new Exception("ElseIf statement read bad tag");

			return 2;
		}

		public override void OutputToken(StringBuilder sb)
		{
			sb.Append(DetokenIf.ElseIfString);
			sb.Append(Globals._cSpace);
			_condition.OutputToken(sb);
			sb.Append(Globals._cSpace);
			sb.Append(DetokenIf.ThenString);
		}
	}
}
