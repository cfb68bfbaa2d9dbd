/*
 * Turns an If line that has no Then block back into text: the If keyword, a space and a single
 * condition child. ReadInitialInfo checks the two-byte tag pair and returns 2. IsDone then stays
 * false until AddChild supplies the condition.
 */
using System;
using System.Text;

using TITokensAndFonts;
namespace Tokenizer68k
{
	/// <summary>
	/// Most basic section of If-block. DetokenIf just nails down the condition for the
	/// whole statement.
	/// </summary>
	public class DetokenIf : DetokenBase
	{
		protected DetokenBase	_condition;

		/// <summary>
		/// The If, Then and ElseIf keyword strings are static and set from outside. DetokenIfThen
		/// and DetokenElseIf also read them, so they must be assigned before any of these nodes
		/// write output.
		/// </summary>
		protected static string strIf;
		public static string IfString
		{
			get
			{
				return strIf;
			}
			set
			{
				strIf = value;
			}
		}
		protected static string strThen;
		public static string ThenString
		{
			get
			{
				return strThen;
			}
			set
			{
				strThen = value;
			}
		}
		protected static string strElseIf;
		public static string ElseIfString
		{
			get
			{
				return strElseIf;
			}
			set
			{
				strElseIf = value;
			}
		}

		public DetokenIf()
		{
			_condition = null;
		}

		public override void AddChild(DetokenBase child)
		{
			if (_condition != null)
				throw new Exception("If statement already has condition");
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
			// verify that it's an If
			if ((byte)CommandTags.IF_STATEMENT_TAG != bArray[nPosition])
				throw new Exception("If statement read bad tag");
			--nPosition;
			if ((byte)CommandTags.IF_NO_THEN_BLOCK_TAG != bArray[nPosition])
				throw new Exception("If statement read bad tag");

			return 2;
		}

		public override void OutputToken(StringBuilder sb)
		{
			sb.Append(IfString);
			sb.Append(Globals._cSpace);
			// _condition stays null if AddChild never ran, so output depends on the condition
			// having been added.
			_condition.OutputToken(sb);
		}
	}
}
