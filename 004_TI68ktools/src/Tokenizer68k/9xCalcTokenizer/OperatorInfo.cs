/*
 * Describes one operator for DetokenOperator: its symbol, tag, precedence level and operand count,
 * whether a one-operand symbol goes after its operand, and whether the operands print in reverse
 * order. All fields are fixed at construction except ReverseOrder, which has a setter.
 */
using System;

namespace Tokenizer68k
{
	/// <summary>
	/// Summary description for OperatorInfo.
	/// </summary>
	public class OperatorInfo
	{
		/// <summary>
		/// Larger numbers bind more loosely: DetokenOperator wraps a child whose level is strictly
		/// greater than this one.
		/// </summary>
		protected int         _nPrecendenceLevel;
		protected int         _nParameterCount;
		protected bool        _bIsPostOperator;
		protected string      _strSymbol;
		/// <summary>
		/// Values above 255 mark two-byte tags, which are written high byte first.
		/// </summary>
		protected ushort      _tag;
		protected bool        _bReverseOrder;

		public OperatorInfo(string strSymbol, ushort tag, int precedenceLevel, int parameterCount)
		{
			// This overload rejects one-operand operators, so every unary operator must state its
			// position through the other constructor; only 2 gets through here.
			if(parameterCount == 1)
				throw new Exception("OperatorInfo: for 1 parameter operators, you must specify operator position (post or pre)");

			if(parameterCount > 2 || parameterCount < 1)
				throw new Exception("Operator must have either 1 or 2 parameters");

			_strSymbol = strSymbol;
			_tag = tag;
			_nPrecendenceLevel = precedenceLevel;
			_nParameterCount = parameterCount;
			_bIsPostOperator = false;
			_bReverseOrder = false;
		}

		public OperatorInfo(string strSymbol, ushort tag, int precedenceLevel, int parameterCount, bool bIsPostOperator)
		{
			// This accepts 1 or 2. bIsPostOperator matters only for one-operand operators, since
			// DetokenOperator reads it only in that case.
			if(parameterCount > 2 || parameterCount < 1)
				throw new Exception("Operator must have either 1 or 2 parameters");

			_strSymbol = strSymbol;
			_tag = tag;
			_nPrecendenceLevel = precedenceLevel;
			_nParameterCount = parameterCount;
			_bIsPostOperator = bIsPostOperator;
			_bReverseOrder = false;
		}

		public int PrecedenceLevel
		{
			get
			{
				return _nPrecendenceLevel;
			}
		}
		public int ParameterCount
		{
			get
			{
				return _nParameterCount;
			}
		}
		public ushort Tag
		{
			get
			{
				return _tag;
			}
		}

		public bool IsPostOperator
		{
			get
			{
				return _bIsPostOperator;
			}
		}

		public string Symbol 
		{
			get
			{
				return _strSymbol;
			}
		}

		public bool ReverseOrder
		{
			get
			{
				return _bReverseOrder;
			}
			set
			{
				_bReverseOrder = value;
			}
		}

	}
}
