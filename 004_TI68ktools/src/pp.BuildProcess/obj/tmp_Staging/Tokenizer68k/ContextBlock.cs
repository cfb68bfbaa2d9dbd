/*
 * Records the kind of one program or function body and the names declared local inside it. Name
 * checks scan that list; element checks ignore it and test the element's type.
 */
using System.Collections;


namespace Tokenizer68k
{
	public class ContextBlock
	{
		public enum ContextBlockType
		{
			CONTEXT_TYPE_UNDEFINED = 0,
			CONTEXT_TYPE_PROGRAM,
			CONTEXT_TYPE_FUNCTION,
		};

		protected ContextBlockType _contextType;
		protected ArrayList _aryLocalVariableList;

		public ContextBlockType ContextType
		{
			set
			{
				_contextType = value;
			}
			get
			{
				return _contextType;
			}
		}
		
		public bool IsVariableLocal(string strVariableName)
		{
			// Matching is exact and case-sensitive; duplicate names do no harm.
			foreach(string variableName in _aryLocalVariableList)
			{
				if(variableName == strVariableName)
				{
					return true;
				}
			}
			return false;
		}

		public bool IsElementVariableLocal(ElementBase element)
		{
			// Nested subscripts are unwrapped to their base variable, so a[1][2] counts as local
			// when a is.
			while(element is ElementSubscript)
			{
				element = ((ElementSubscript) element).Var;
			}

			if (element is ElementLocalVariable)
				return true;
			else 
				return false;
		}
	
		public void AddLocalVariable(string strVariableName)
		{
			_aryLocalVariableList.Add(strVariableName);
		}

		public ContextBlock() 
		{
			_aryLocalVariableList = new ArrayList (4);
			_contextType = ContextBlockType.CONTEXT_TYPE_UNDEFINED;
		}
	}
}
