/*
 * Prints an operator token together with its one or two operands, adding parentheses from
 * precedence levels. The OperatorInfo passed in fixes the tag, symbol, level, operand count and
 * print order. ReadInitialInfo checks the one- or two-byte tag, AddChild fills _child1 then
 * _child2, and IsDone ignores nextTag and reports when the operand count is reached. OutputToken
 * recurses into the children it needs, so they must be present before it runs.
 */
using System;
using System.Text;

namespace Tokenizer68k
{
	/// <summary>
	/// Summary description for DetokenOperator.
	/// </summary>
	public class DetokenOperator: DetokenBase
	{
		#region Members

		private   OperatorInfo  _info;
		private   DetokenBase   _child1;
		private   DetokenBase   _child2;

		#endregion

		public DetokenOperator(OperatorInfo info)
		{
			_info = info;
			_child1 = null;
			_child2 = null;
		}

		#region Public Interface
		public override bool IsDone(byte nextTag)
		{
			// ParameterCount is 1 or 2, since OperatorInfo rejects other counts.
			if(_info.ParameterCount == 1 && _child1 != null)
				return true;
			else if(_info.ParameterCount == 2 && _child2 != null)
				return true;
			else
				return false;	//waiting on child
		}
		public override int PrecedenceLevel
		{
			get
			{
				return _info.PrecedenceLevel;
			}
		}

		public override void AddChild(DetokenBase child)
		{
			if(_child1 == null)
			{
				_child1 = child;
				return;
			}
			if(_child2 == null)
			{
				_child2 = child;
				return;
			}
			throw new Exception("Too many children added to operator");
		}
		

		public override int ReadInitialInfo(byte[] bArray, int nPosition)
		{
			// Tags above 255 take two bytes: the high byte sits at nPosition and the low byte just
			// below it, the order the Element classes write them in.
			if(_info.Tag > 255)
			{
				//read two bytes
				if(bArray[nPosition] != (((byte)(_info.Tag >> 8)) & 0xFF))
					throw new Exception("Wrong tag read for operator");
				nPosition--;
				if(bArray[nPosition] != ((byte)(_info.Tag & 0xFF)))
					throw new Exception("Wrong tag read for operator");

				return 2;
			}
			else
			{
				//1 byte
				if(bArray[nPosition] != ((byte)(_info.Tag & 0xFF)))
					throw new Exception("Wrong tag read for operator");
			}
			return 1;
		}

		public override void OutputToken(StringBuilder sb)
		{
			if(_info.ParameterCount == 1)
			{
				if(!_info.IsPostOperator)
					sb.Append(_info.Symbol);
				// A higher number binds more loosely: a child is wrapped only when its level is
				// strictly above the operator's, so equal levels print bare.
				if(_info.PrecedenceLevel < _child1.PrecedenceLevel)
					sb.Append('(');
				else if(_info.Tag == 121)
				{
					//the calculator needs a space between "not" and the condition
					sb.Append(" ");
				}

				_child1.OutputToken(sb);

				if(_info.PrecedenceLevel < _child1.PrecedenceLevel)
					sb.Append(')');
				if(_info.IsPostOperator)
					sb.Append(_info.Symbol);
			}
			else
			{
				//we have 2 parameters

				//figure out order we should output in 
				DetokenBase firstToken;
				// ElementBinaryOperator writes the right operand directly below the tag, and
				// ElementRBinaryOperator writes the left one there. ReverseOrder picks which
				// AddChild slot comes out first, defaulting to _child2.
				if(_info.ReverseOrder)
					firstToken = _child1;
				else
					firstToken = _child2;

				//now output
				if(_info.PrecedenceLevel < firstToken.PrecedenceLevel)
					sb.Append('(');
				firstToken.OutputToken(sb);
				if(_info.PrecedenceLevel < firstToken.PrecedenceLevel)
					sb.Append(')');

				if(_info.Tag >= 130 && _info.Tag <= 132)
				{
					sb.Append(' '); //spaces for "and", "or", and "xor"
				}

				//don't add the symbol for "(var)(number" cases, we handle those implicitly
				if(_info.Tag != 143 || 
					!(  ((_child2 is DetokenFloat) || (_child2 is DetokenNonNegativeInt)) &&
					(  (_child1 is DetokenVariableName) || 
					(_child1 is DetokenSingleCharVar) || 
					(_child1 is DetokenLocalVariable) ) ) 
					)
				{
					// The symbol is left out only when the tag is 143, _child2 is a float or
					// non-negative integer, and _child1 is one of the three variable kinds; every
					// other case prints it.
					sb.Append(_info.Symbol);
				
				}

				if(_info.Tag >= 130 && _info.Tag <= 132)
				{
					sb.Append(' '); //spaces for "and", "or", and "xor"
				}

				//switch to the other child:
				if(firstToken == _child1)
					firstToken = _child2;
				else
					firstToken = _child1;

				// The second operand follows the same strict-greater rule; for example, a fraction
				// at level 80 is wrapped under any operator below 80.
				if(_info.PrecedenceLevel < firstToken.PrecedenceLevel)
					sb.Append('(');
				firstToken.OutputToken(sb);
				if(_info.PrecedenceLevel < firstToken.PrecedenceLevel)
					sb.Append(')');
			}
		}

		#endregion

		
	}
}
