/*
 * Models a function call as a tag followed by its parameters, with optional bounds on how many
 * parameters are allowed. ElementFunction keeps the parameter list and the min/max bounds, while
 * ElementFunctionDefined takes its tag and bounds from a dictionary entry. All parameters must be
 * added before the first read of Length or the first call to VerifyParameterCount, because either
 * one finalizes the element: it picks the tag, fixes the bounds and caches the byte length. After
 * that AddParameter throws, and WriteElement relies on the tag chosen there.
 */
using System;
using System.Collections;

namespace Tokenizer68k
{
    public abstract class ElementFunction : ElementBase
    {
        protected System.Collections.ArrayList _aryParameters;
		private bool _bParameterCountDefined = false;
		private int _nExpectedMinParameterCount = 0;
		private int _nExpectedMaxParameterCount = 0;

		/// <summary>
		/// Setting either bound turns checking on; until then VerifyParameterCount accepts any
		/// number of parameters.
		/// </summary>
		public int ExpectedMinParameterCount
		{
			get { return _nExpectedMinParameterCount; }
			set {
				_nExpectedMinParameterCount = value;
				_bParameterCountDefined = true;
			}
		}

		public int ExpectedMaxParameterCount
		{
			get { return _nExpectedMaxParameterCount; }
			set {
				_nExpectedMaxParameterCount = value;
				_bParameterCountDefined = true;
			}
		}

		public ElementFunction()
        {
			_aryParameters = new ArrayList(4);
		}

		public virtual void AddParameter(ElementBase parameter)
		{
			_aryParameters.Add(parameter);
		}

		public bool VerifyParameterCount()
		{
			if (!_bParameterCountDefined) return true;

			if (_aryParameters.Count < _nExpectedMinParameterCount || _aryParameters.Count > _nExpectedMaxParameterCount)
				return false;

			return true;
		}

		public ArrayList Parameters
		{
			get { return _aryParameters; }
		}

    }

    public class ElementFunctionDefined : ElementFunction
    {
        protected TIFunctionDictionary.FunctionEntry _entry;
        protected UInt16 _tag;

        public TIFunctionDictionary.FunctionEntry Entry
        { 
            get { return _entry; } 
        }

        

		/// <summary>
		/// Zero means not yet finalized. A finalized length is at least 1 because the tag byte is
		/// always counted, so zero works as the marker.
		/// </summary>
		protected uint _nLength = 0;

        public ElementFunctionDefined(TIFunctionDictionary.FunctionEntry entry)
        {
            _entry = entry;
			_tag = 0;
			_nLength = 0;
		}

        

        /// <summary>
        /// Declared without override, so it hides the base method. A caller holding an
        /// ElementFunction reference gets the base check, which does not finalize the element.
        /// </summary>
        public bool VerifyParameterCount()
        {
            if (_nLength == 0)
                FinalizeFunction();
            return base.VerifyParameterCount();
        }

        public override void AddParameter(ElementBase parameter)
        {
            if (_nLength != 0)
                throw new Exception("Cannot add parameters - function already finalized");
            base.AddParameter(parameter);
        }

        public override uint Length
        {
            get 
            {
                if(_nLength == 0)
                    FinalizeFunction();
                return _nLength; 
            }
        }

		/// <summary>
		/// An overload with a nonzero TagOverride whose count equals the number of parameters
		/// replaces the tag and pins both bounds to that count. If several overloads match, the
		/// last one wins.
		/// </summary>
		protected void FinalizeFunction()
		{
			_tag = _entry.Tag;
		    foreach (TIFunctionDictionary.ParameterList list in _entry.Overloads)
		    {
                if (list.TagOverride > 0 && _aryParameters.Count == list.Count)
				{
					_tag = list.TagOverride;
					ExpectedMaxParameterCount = list.Count;
					ExpectedMinParameterCount = list.Count;
				}
			}
			if (_tag > 255)
				_nLength += 2;
			else
				_nLength++;

			// Bounds come from the plain overloads only when no override changed the tag. They are
			// the smallest and largest counts, or 0..999 if any overload has no limit. With no
			// plain overloads, min stays 999 and max stays 0.
			if (_entry.Tag == _tag)
			{
				int nMin = 999;
				int nMax = 0;
			    foreach (TIFunctionDictionary.ParameterList list in _entry.Overloads)
			    {
			        if (list.TagOverride == 0)
			        {
                        if (list.Count > nMax)
			                nMax = list.Count;
                        if (list.Count < nMin)
			                nMin = list.Count;
			            if(list.NoParameterLimit)
			            {
			                nMax = 999;
			                nMin = 0;
			            }
			        }
			    }

			    ExpectedMaxParameterCount = nMax;
				ExpectedMinParameterCount = nMin;
			}

		   // Worked example: a tag above 255 takes 2 bytes, and plain overloads with 1 and 2
		   // parameters make the bounds differ, which adds one 0xe5 byte. With parameters of 3 and
		   // 4 bytes the total is 2+7+1 = 10.
		   foreach (ElementBase parameter in _aryParameters)
		   {
		       _nLength += parameter.Length;
		   }

			// add one for a seperator
			if (ExpectedMaxParameterCount != ExpectedMinParameterCount)
				_nLength++;
		}

		/// <summary>
		/// Writes the high tag byte first when the tag exceeds 255, then the low byte, then each
		/// parameter in order. The closing 0xe5 is written only when the bounds differ, matching
		/// the count made in FinalizeFunction.
		/// </summary>
		public override void WriteElement(byte[] buffer, UInt32 nStartPosition)
		{
			if (_tag > 255)
			{
				buffer[nStartPosition] = (byte) (_tag >> 8);
				nStartPosition--;
			}
			buffer[nStartPosition] = (byte)(_tag & 0xff);
			nStartPosition--;
			for(int i=0; i<_aryParameters.Count; ++i)
			{
				((ElementBase)_aryParameters[i]).WriteElement(buffer, nStartPosition);
				nStartPosition-=((ElementBase)_aryParameters[i]).Length;
			}

			if (ExpectedMaxParameterCount != ExpectedMinParameterCount)
			{
				buffer[nStartPosition] = 0xe5;
				nStartPosition--;
			}
		}
	}
}
