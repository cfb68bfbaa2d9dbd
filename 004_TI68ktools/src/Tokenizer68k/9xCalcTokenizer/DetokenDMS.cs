/*
 * Rebuilds degree-minute-second text from tokenized bytes. ReadInitialInfo checks for tag 205 and
 * consumes only that byte. The parsed parts then arrive through AddChild, filling degrees, minutes
 * and seconds in that order, until IsDone sees tag 229, the closing tag ElementDMS writes below
 * the parts. OutputToken prints each assigned part followed by its mark.
 */
using System;
using System.Text;

namespace Tokenizer68k
{
	/// <summary>
	/// Summary description for DetokenDMS.
	/// </summary>
	public class DetokenDMS: DetokenBase
	{
		/// <summary>
		/// Any slot may stay null; OutputToken skips null parts, so a value with only degrees
		/// prints just that part.
		/// </summary>
		protected DetokenBase _degrees;
		protected DetokenBase _minutes;
		protected DetokenBase _seconds;

		/// <summary>
		/// Static and shared by every instance; if it is never set, StringBuilder appends nothing
		/// after the degrees.
		/// </summary>
		protected static string strDegrees;
		public static string   DegreesString{
			get { return strDegrees; } 
			set { strDegrees = value; }
		}

		public DetokenDMS()
		{
		}

		public override bool IsDone(byte nextTag)
		{
			if(nextTag != 229)
				return false;
			return true;
		}

		public override int ReadInitialInfo(byte[] bArray, int nPosition)
		{
			if(bArray[nPosition] != 205)
				throw new Exception("Couldn't verify degrees tag");

			return 1;
		}
		public override void AddChild(DetokenBase child)
		{
			if(_degrees == null)
			{
				_degrees = child;
				return;
			}
			if(_minutes == null)
			{
				_minutes = child;
				return;
			}
			if(_seconds == null)
			{
				_seconds = child;
				return;
			}
			
			throw new Exception("Degrees, minutes, and seconds already assigned");
		}

		public override bool IsEatingLastTag
		{
			get
			{
				return true;
			}
		}

		public override int PrecedenceLevel
		{
			get
			{
				return 4;
			}
		}

		public override void OutputToken(StringBuilder sb)
		{
			if(_degrees != null)
			{
				// Parts at level 4 or higher are wrapped: an integer at level 0 prints bare, while
				// a negative integer at level 60 prints in parentheses.
				if(_degrees.PrecedenceLevel >= 4)
					sb.Append("(");
				_degrees.OutputToken(sb);
				if(_degrees.PrecedenceLevel >= 4)
					sb.Append(")");
				sb.Append(DegreesString);
			}
			if(_minutes != null)
			{
				if(_minutes.PrecedenceLevel >= 4)
					sb.Append("(");
				_minutes.OutputToken(sb);
				if(_minutes.PrecedenceLevel >= 4)
					sb.Append(")");
				sb.Append("'");
			}
			if(_seconds != null)
			{
				if(_seconds.PrecedenceLevel >= 4)
					sb.Append("(");
				_seconds.OutputToken(sb);
				if(_seconds.PrecedenceLevel >= 4)
					sb.Append(")");
				sb.Append("\"");
			}
		}
	}
}
