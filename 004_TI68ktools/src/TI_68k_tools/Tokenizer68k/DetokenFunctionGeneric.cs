/*
 * Turns a dictionary-described function or command back into text. The constructor decides from
 * the entry's overloads whether the argument count is fixed. That choice drives IsDone, which says
 * when to stop collecting children, and IsEatingLastTag, which says whether the closing right
 * paren belongs to this node. ReadInitialInfo checks the one- or two-byte tag, and OutputToken
 * formats the collected children according to the entry's Token kind.
 */
using System;
using System.Collections;
using System.Text;

using TITokensAndFonts;
using Utility68k;
using TIFunctionDictionary;

namespace Tokenizer68k
{
	/// <summary>
	/// Detokenizes main functions that say "function" and have their token values in a simple
	/// table, instead of being hard coded.
	/// </summary>
	public class DetokenFunctionGeneric : DetokenBase
	{
		protected TIFunctionDictionary.FunctionEntry	_entry;
		private bool _bExpectingFixedParameterCount;
		private int _nParametersExpected;
		protected ArrayList								_children;

		public DetokenFunctionGeneric(TIFunctionDictionary.FunctionEntry entry)
		{
			_entry = entry;
			_children = new ArrayList(3);

			// The first overload sets the starting count. Any later overload with a different
			// count or no limit, and with a TagOverride of 0x00, makes the count unfixed. For
			// example, overloads taking 2 and 3 parameters with no override give 0 expected and a
			// paren-terminated list.
			_nParametersExpected = ((TIFunctionDictionary.ParameterList)_entry.Overloads[0]).Count;

			_bExpectingFixedParameterCount = true;
			if (((TIFunctionDictionary.ParameterList)_entry.Overloads[0]).NoParameterLimit)
				_bExpectingFixedParameterCount = false;

			for (int i = 1; i < _entry.Overloads.Count; i++)
			{
				if (((TIFunctionDictionary.ParameterList)_entry.Overloads[i]).Count != _nParametersExpected ||
					((TIFunctionDictionary.ParameterList)_entry.Overloads[i]).NoParameterLimit)
					if (((TIFunctionDictionary.ParameterList)_entry.Overloads[i]).TagOverride == 0x00)
					{
						_nParametersExpected = 0;
						_bExpectingFixedParameterCount = false;
					}
			}
		}

		public override bool IsDone(byte nextTag)
		{
			// In fixed mode the node ends after exactly the expected number of children, and the
			// next tag is ignored. With 2 expected, it ends after the second child. With 0
			// expected, it ends at once.
			if (_bExpectingFixedParameterCount)
				if (_children.Count == _nParametersExpected)
					return true;
				else
					return false;

			// if the next tag is a RIGHT_PAREN, we're done
			if (nextTag == (byte)CommandTags.RIGHT_PAREN_TAG)
				return true;

			return false;
		}

		public override bool IsEatingLastTag
		{
			get
			{
				// Only a paren-terminated list owns the right paren that closed it.
				if (!_bExpectingFixedParameterCount)
					return true;
				else
					return false;
			}
		}

		public override void AddChild(DetokenBase child)
		{
			_children.Add(child);
		}

		public override int ReadInitialInfo(byte[] bArray, int nPosition)
		{
			// A Tag above 0xFF is checked high byte first at nPosition, then low byte one index
			// lower, giving 2; a one-byte Tag gives 1.
			int nPositionMod = 0;

			// check that the 2nd tag is all F's if we expect it
			if (_entry.Tag > 0xFF)
				if ((byte)((_entry.Tag >> 8) & 0xFF) != bArray[nPosition])
					throw new Exception("Couldn't verify function tag");
				else
				{
					nPosition--;
					nPositionMod++;
				}
			if ((byte)(_entry.Tag & 0xFF) != bArray[nPosition])
				throw new Exception("Couldn't verify function tag");

			nPosition--;
			nPositionMod++;

			return nPositionMod;
		}

		public override void OutputToken(StringBuilder sb)
		{
			// "function" gives Name(args), "command" gives Name, a space, then args, "conversion"
			// gives args followed by Name, and any other Token writes only the comma-separated
			// args.
			if (_entry.Token == "function" || _entry.Token == "command")
				sb.Append(_entry.Name);
			if (_entry.Token == "function")
				sb.Append(Globals._cLeftParen);
			else if (_entry.Token == "command")
				// make commands look nice and separated
				sb.Append(" ");

			if (_children.Count > 0)
			{
				((DetokenBase)_children[0]).OutputToken(sb);
				for (int i = 1; i < _children.Count; i++)
				{
					sb.Append(',');
					((DetokenBase)_children[i]).OutputToken(sb);
				}
			}

			if (_entry.Token == "function")
					sb.Append(Globals._cRightParen);
			if (_entry.Token == "conversion")
				sb.Append(_entry.Name);
		}
	}
}
