/*
 * Builds and reads back a definition statement in the byte stream. ElementDefine writes backward
 * from its start position: an indent byte, the bytes 0xe4 and 0x86, an extra 0xda only when the
 * definition is a function or program block, then the name and then the definition. DetokenDefine
 * checks the same 0xe4/0x86 pair while reading backward. It uses the presence of 0xda to decide
 * whether a parameter list follows the name, then takes the name, the optional parameter list and
 * the body as children in that order before printing them.
 */
using System;
using System.Text;

namespace Tokenizer68k
{
	public class ElementDefine : ElementBase
	{
		protected int _indentAmount;
        protected UInt32 _nLength;
		protected ElementBase _varName;
		protected ElementBase _definition;

		public ElementDefine(int indentAmount, ElementBase varName, ElementBase definition)
		{
            _definition = definition;
            _indentAmount = indentAmount;
            _varName = varName;
			// Three fixed bytes plus one for 0xda are counted here, and the line below drops that
			// extra byte for any other kind of definition. For example, a 4-byte name and a 6-byte
			// expression give 4+4+6-1 = 13, while a 4-byte name and a 10-byte function block give
			// 4+4+10 = 18.
			_nLength = 4 + _varName.Length + _definition.Length; // +4 for tag, +function tag if needed
            if (!(definition is ElementFunctionBlock || definition is ElementProgramBlock))
                _nLength -= 1;

		}

		public override UInt32 Length
		{
			get { return _nLength; }
		}

		/// <summary>
		/// Bytes go to decreasing indices, so the element fills nStartPosition down to
		/// nStartPosition - Length + 1. This order must match what DetokenDefine.ReadInitialInfo
		/// expects when it walks backward.
		/// </summary>
		public override void WriteElement(byte[] buffer, UInt32 nStartPosition)
		{
			buffer[nStartPosition] = (byte) _indentAmount;
			nStartPosition--;
			buffer[nStartPosition] = 0xe4;
			nStartPosition--;
			buffer[nStartPosition] = 0x86;
			nStartPosition--;

			if(_definition is ElementFunctionBlock || _definition is ElementProgramBlock)
			{
				buffer[nStartPosition] = 0xda;
				nStartPosition--;
			}

			_varName.WriteElement(buffer, nStartPosition);
			nStartPosition -= _varName.Length;

			_definition.WriteElement(buffer, nStartPosition);

		}
    }

	public class DetokenDefine : DetokenBase
	{
        protected DetokenBase _functionName;
        protected DetokenBase _parameters;
		protected DetokenBase _body;

        /// <summary>
        /// Shared by every DetokenDefine and appended as-is at the start of OutputToken, so it has
        /// to be set before any define is printed.
        /// </summary>
        protected static string strDefine;
        public static string DefineString { get { return strDefine; } set { strDefine = value; } }

        protected bool _bReadingExpression = false;

		public DetokenDefine()
		{
            _functionName = null;
            _parameters = null;
			_body = null;
		}

        /// <summary>
        /// While the name is still unset it returns null, so the default child type is used for the
        /// name. Once the name is in and a 0xda byte was seen, it asks for a DetokenParameterList.
        /// After that, or in expression form, it returns null again.
        /// </summary>
        public override DetokenBase GetChildTypeOverride()
        {
            if (false == _bReadingExpression)
            {
                if (null == _functionName)
                    return null; // DetokenLine.. var name
                if (_parameters == null)
                    return new DetokenParameterList();
            }
            return null;
        }

        public override bool IsDone(byte nextTag)
        {
            if (_body == null)
                return false;
            return true;
        }

        public override bool IsEatingLastTag
        {
            get { return false; }
        }

        /// <summary>
        /// Children fill the name first, then the parameters (skipped in expression form), then the
        /// body; a fourth child throws.
        /// </summary>
        public override void AddChild(DetokenBase child)
        {
            if (_functionName == null)
            {
                _functionName = child;
                return;
            }
            if (_parameters == null && false == _bReadingExpression)
            {
                _parameters = child;
                return;
            }
            if (_body == null)
            {
                _body = child;
                return;
            }
            throw new Exception("DetokenDefine not expecting another child");
        }

        /// <summary>
        /// Reads backward from the 0xe4 byte. When the third byte is not 0xda it is left unconsumed
        /// (the method returns 2) and the define is marked as expression form, which removes the
        /// parameter slot from AddChild and OutputToken.
        /// </summary>
        public override int ReadInitialInfo(byte[] bArray, int nPosition)
        {
            if (bArray[nPosition] != 0xe4)
                throw new Exception("Couldn't verify define tag");
            --nPosition;

            if (bArray[nPosition] != 0x86)
                throw new Exception("Couldn't verify define tag");
            --nPosition;

            if (bArray[nPosition] != 0xda)
            {
                _bReadingExpression = true;
                return 2;
            }
            return 3;
        }

        public override void OutputToken(StringBuilder sb)
        {
            sb.Append(DefineString);
            sb.Append(" ");
            _functionName.OutputToken(sb);
            if (!_bReadingExpression)
                _parameters.OutputToken(sb);
            sb.Append("=");
            _body.OutputToken(sb);
        }
    }
}
