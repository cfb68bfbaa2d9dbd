using System;
using System.Text;

namespace Tokenizer68k
{
	/// <summary>
	/// A list with brackets "{}".
	/// </summary>
	public class DetokenList : DetokenBase
	{
		/// <summary>
		/// Contstructs a new DetokenList
		/// </summary>
		public DetokenList()
		{
			_children = new System.Collections.ArrayList();
			_bIsMatrix = false;
		}

		/// <summary>
		/// Returns true if the list is done and the token is the end of the list tag.  Doesn't need to be matched with
		/// the begin list tag as of TI-92 Plus.
		/// </summary>
		/// <param name="nextTag">The next tag in the stream</param>
		/// <returns></returns>
		public override bool IsDone(byte nextTag)
		{
			if (nextTag == 0xe5)
				return true;
			return false;
		}

		/// <summary>
		/// If the list is a matrix, reads in the first tag (0xd9) but not the next one (0xd9).
		/// In any case, reads the leading tag (0xd9)
		/// </summary>
		/// <param name="bArray">The buffer to read from</param>
		/// <param name="nPosition">The position in the buffer to start reading from</param>
		/// <returns>The number of bytes read</returns>
		public override int ReadInitialInfo(byte[] bArray, int nPosition)
		{
			if (bArray[nPosition] != 0xd9)
				throw new Exception("Couldn't verify list tag");
			nPosition--;
			if (bArray[nPosition] == 0xd9)
				_bIsMatrix = true;
			return 1;
		}

		/// <summary>
		/// Appends the string of this list to the specified stringbuilder.
		/// </summary>
		/// <param name="sb"></param>
		public override void OutputToken(StringBuilder sb)
		{
			if (_bIsMatrix)
				sb.Append("[");
			else sb.Append("{");
			if (_children.Count >= 1)
			{
				((DetokenBase)_children[0]).OutputToken(sb);

				for (int i = 1; i < _children.Count; i++)
				{
					if (_bIsMatrix == false)
						sb.Append(",");
					((DetokenBase)_children[i]).OutputToken(sb);
				}
			}
			if (_bIsMatrix)
				sb.Append("]");
			else sb.Append("}");
		}

		/// <summary>
		/// Appends a child to this element.
		/// <seealso cref="DetokenBase.AddChild"/>
		/// </summary>
		/// <param name="child">The child to add</param>
		public override void AddChild(DetokenBase child)
		{
			_children.Add(child);
		}


		/// <summary>
		/// Returns a new matrix row detokenizer if the list is a matrix, otherwise returns null.
		/// Used by the DetokenBase.SetListSubtype command to set the givne list to the 
		/// next row of the matrix when contructing itself.
		/// <seealso cref="DetokenBase.SetListSubType"/>
		/// </summary>
		/// <returns></returns>
		public override DetokenBase GetChildTypeOverride()
		{
			if (_bIsMatrix)
				return new DetokenMatrixRow();
			return null;
		}

		/// <summary>
		/// Returns true if the list was a matrix
		/// </summary>
		public bool IsMatrix
		{
			get { return _bIsMatrix; }
		}

		/// <summary>
		/// Returns true if the end-of-list tag has to be eaten in order for the parent to continue reading.
		/// HARDWARE TI92 PLUS DOESN'T ALLOW NESTED LISTS!
		/// </summary>
		public override bool IsEatingLastTag
		{
			get { return true; }
		}

		/// <summary>
		/// A list of the children.
		/// </summary>
		public System.Collections.ArrayList Children
		{
			get { return _children; }
		}

		protected System.Collections.ArrayList _children;
		protected bool _bIsMatrix;
	}

	
	/// <summary>
	/// Much like a <code>DetokenList</code>, but uses [] to delineate the list
	/// </summary>
	public class DetokenMatrixRow : DetokenBase
	{
		/// <summary>
		/// Contstructs a new <code>DetokenMatrixRow</code>
		/// </summary>
		public DetokenMatrixRow()
		{
			_children = new System.Collections.ArrayList();
		}

		/// <inheritdoc/>
		public override bool IsDone(byte nextTag)
		{
			if (nextTag == 0xe5)
				return true;
			return false;
		}

		/// <summary>
		/// Verifies the leading list tag.
		/// </summary>
		/// <param name="bArray">The buffer to read from</param>
		/// <param name="nPosition">The position in the buffer to start reading from</param>
		/// <returns>The number of bytes read</returns>
		public override int ReadInitialInfo(byte[] bArray, int nPosition)
		{
			if (bArray[nPosition] != 0xd9)
				throw new Exception("Couldn't verify list tag");
			nPosition--;
			return 1;
		}

		/// <inheritdoc/>
		public override void OutputToken(StringBuilder sb)
		{
			sb.Append("[");
			if (_children.Count >= 1)
			{
				((DetokenBase)_children[0]).OutputToken(sb);

				for (int i = 1; i < _children.Count; i++)
				{
					sb.Append(",");
					((DetokenBase)_children[i]).OutputToken(sb);
				}
			}
			sb.Append("]");
		}

		/// <summary>
		/// Appends a child to this element.
		/// <seealso cref="DetokenBase.AddChild"/>
		/// </summary>
		/// <param name="child">The child to add</param>
		public override void AddChild(DetokenBase child)
		{
			_children.Add(child);
		}

		/// <summary>
		/// Returns true if the end-of-list tag has to be eaten in order for the parent to continue reading.
		/// HARDWARE TI92 PLUS DOESN'T ALLOW NESTED LISTS!
		/// </summary>
		public override bool IsEatingLastTag
		{
			get { return true; }
		}
		/// <summary>
		/// A list of the children.
		/// </summary>
		public System.Collections.ArrayList Children
		{
			get { return _children; }
		}
		protected System.Collections.ArrayList _children;
	}



	/// <summary>
	/// Detokenizer for single-line comments.
	/// 
	/// This denotes a comment that stretches until the next newline in the program.  It is bracketed on
	/// the left by 0xe6, and on the right by a null byte.  Because of the embedded null byte, comments
	/// cannot contain the null character.
	/// 
	/// The format of the comment is:
	/// 0 	   byte -- the null byte
	/// 1 	   byte -- indent amount
	/// 2	   byte -- e6
	/// 3+    bytes -- ascii string (null-terminated)
	/// 
	/// </summary>
	public class ElementComment : ElementBase
	{
		/// <summary>
		/// Constructs a new comment from the specified string
		/// </summary>
		/// <param name="commentString">The comment string</param>
		public ElementComment(int indentAmount, byte[] commentString)
		{
			_text = commentString;
			_nIndentAmount = indentAmount;
		}

		/// <summary>
		/// The number of bytes that make up this element
		/// </summary>
		public override uint Length
		{
			get { return (uint)(3 + _text.Length + 1);}
		}

		/// <summary>
		/// Writes the comment to the specified buffer
		/// </summary>
		/// <param name="buffer">The destination buffer</param>
		/// <param name="nStartPosition">The position in the destination buffer to start writing at</param>
		public override void WriteElement(byte[] buffer, uint nStartPosition)
		{
			buffer[nStartPosition] = 0xe6;
			nStartPosition--;
			buffer[nStartPosition] = (byte)_nIndentAmount;
			nStartPosition--;
			buffer[nStartPosition] = 0;
			nStartPosition--;

			//copy the text to the start of the comment
			//including the null byte
			nStartPosition -= (uint)_text.Length;
			buffer[nStartPosition] = 0;
			nStartPosition++;

			for (int i = 0; i < _text.Length; i++)
			{
				buffer[nStartPosition] = _text[i];//this handles the null byte
				nStartPosition++;
			}

		}

		protected int _nIndentAmount;
		protected byte[] _text;
	}

	/// <summary>
	/// Class that detokenizes a comment
	/// </summary>
	public class DetokenComment : DetokenBase
	{
		public static string CommentString
		{
			get {return strComment;}
			set {strComment = value;}
		}

		/// <summary>
		/// Constructs a comment
		/// </summary>
		public DetokenComment()
		{
			
		}

		/// <summary>
		/// Reads in the comment amount, and the text of the comment
		/// </summary>
		/// <param name="bArray">The buffer to read from</param>
		/// <param name="nPosition">The position in the buffer to start reading from</param>
		/// <returns>The number of bytes read</returns>
		public override int ReadInitialInfo(byte[] bArray, int nPosition)
		{
			//check that the first byte is e6
			if (bArray[nPosition] != 0xe6)
				throw new Exception("Couldn't verify comment tag");

			//read in the comment amount
			nPosition--;
			_nIndentAmount = bArray[nPosition];

			//step forward to the beginning of the string and find the start of the string
			//two bytes before the comment has a null byte, then we start the string
			nPosition--;nPosition--;
			while (bArray[nPosition] != 0)
				nPosition--;
			nPosition++;

			//find the end of the string
			int nStringStart = nPosition;
			while (bArray[nPosition] != 0)
				nPosition++;
			int nLength = nPosition - nStringStart;

			if (nLength > 0)
			{
				byte [] tempArray = new byte[nLength];
				System.Array.Copy(bArray, nStringStart, tempArray, 0, nLength);
				_strText = TITokensAndFonts.TokensAndFonts.ConvertInternalToPC(tempArray, 0,
					nLength, TITokensAndFonts.TIInternalCharacterSet.Standard,
					TITokensAndFonts.TIPCFont.FontAlternate);
			}
			else _strText = "";
			_strText = _strText.Replace("\n", "\n" + "¨~");

			return 3 + nLength + 1;
		}

		/// <summary>
		/// Appends the comment to the specified string builder.
		/// </summary>
		/// <param name="sb">The stringbuilder to append to</param>
		public override void OutputToken(StringBuilder sb)
		{
			sb.Append(' ', _nIndentAmount);
			sb.Append(CommentString);
			sb.Append(_strText);
		}	

		protected string _strText;
		protected int _nIndentAmount;
		protected static string strComment;
	}

	/// <summary>
	/// Class that represents a postfix element in the file -- something like <CODE>5[2]</CODE> or <CODE>x[2,4]</CODE>.
	/// 
	/// The internal representation is:
	///		optional spaces
	///		len bytes	-- first thing to be subscripted (variable, number, parethesized atom, etc.)
	///		d5			-- Begin subscript byte
	///		len bytes	-- first subscript
	///		...			-- other subscripts
	///		e5			-- End subscript byte
	/// </summary>
	public class ElementSubscript : ElementBase
	{
		/// <summary>
		/// Creates a new ElementSubscript with the specified _var -- for example, <CODE>5[2]</CODE> or
		/// <CODE>x[2,4]</CODE>.
		/// </summary>
		/// <param name="var"></param>
		/// <param name="subscripts"></param>
		public ElementSubscript(ElementBase var, System.Collections.ArrayList subscripts)
		{
			_var = var;
			_subscripts = subscripts;
			_nLength = 1 + 1 + var.Length;
			foreach(ElementBase e in _subscripts)
				_nLength += e.Length;
		}

		/// <summary>
		/// The number of bytes that make up this element
		/// </summary>
		public override uint Length
		{
			get { return _nLength;}
		}


		/// <summary>
		/// Writes the subscript to the specified buffer
		/// </summary>
		/// <param name="buffer">The destination buffer</param>
		/// <param name="nStartPosition">The position in the destination buffer to start writing at</param>
		
		public override void WriteElement(byte[] buffer, uint nStartPosition)
		{
			buffer[nStartPosition] = 0xd5;
			nStartPosition--;
			_var.WriteElement(buffer,nStartPosition);
			nStartPosition-= _var.Length;
			foreach(ElementBase e in _subscripts)
			{
				e.WriteElement(buffer, nStartPosition);
				nStartPosition-= e.Length;				
			}
			buffer[nStartPosition] = 0xe5;
			nStartPosition--;
		}

		/// <summary>
		/// Gets the _var that is subscripted.
		/// </summary>
		public ElementBase Var
		{
			get {return _var;}
		}

		protected ElementBase _var;
		protected System.Collections.ArrayList _subscripts;
		private uint _nLength;
	}

	/// <summary>
	/// Class that detokenizes a subscript.
	/// <seealso cref="ElementSubscript"/>
	/// </summary>
	public class DetokenSubscript : DetokenBase
	{
		/// <summary>
		/// Constructs a new subscript detokenizer
		/// </summary>
		public DetokenSubscript()
		{
			_var = null;
			_subscripts = new System.Collections.ArrayList();
		}
	
		/// <summary>
		/// Appends the specified child to this element.  If the _var subscripted hasn't been
		/// set yet, then the first element is used as the _var used.
		/// </summary>
		/// <param name="child">The child to append</param>
		public override void AddChild(DetokenBase child)
		{
			if (_var == null)
				_var = child;
			else _subscripts.Add(child);
		}

		/// <summary>
		/// Returns true if the tag supplied is the end subscript tag
		/// </summary>
		/// <param name="nextTag">The next tag in the program</param>
		/// <returns></returns>
		public override bool IsDone(byte nextTag)
		{
			if (nextTag == 0xe5)
				return true;
			return false;
		}

		/// <summary>
		/// Returns true if the end-subscript tag has to be eaten in order for the parent to continue reading.
		/// HARDWARE TI92 PLUS DOESN'T ALLOW NESTED LISTS!
		/// </summary>
		public override bool IsEatingLastTag
		{
			get { return true; }
		}

		/// <summary>
		/// The Detokenizer returns 40 for this.
		/// </summary>
		public override int PrecedenceLevel
		{
			get
			{
				return 40;
			}
		}

		/// <summary>
		/// Verifies that the first tag is a begin-subscript tag
		/// </summary>
		/// <param name="bArray">The buffer to read from</param>
		/// <param name="nPosition">The position in the buffer to start reading from</param>
		/// <returns>The number of bytes read</returns>
		public override int ReadInitialInfo(byte[] bArray, int nPosition)
		{
			if (bArray[nPosition] != 0xd5)
				throw new Exception("Couldn't verify subscript tag");
			return 1;
		}

		/// <summary>
		/// Appends the subscript to the specified string builder
		/// </summary>
		/// <param name="sb">The stringbuilder to append to</param>
		public override void OutputToken(StringBuilder sb)
		{
			_var.OutputToken(sb);
			sb.Append("[");
			if (_subscripts.Count >= 1)
			{
				((DetokenBase)_subscripts[0]).OutputToken(sb);

				for (int i = 1; i < _subscripts.Count; i++)
				{
					sb.Append(",");
					((DetokenBase)_subscripts[i]).OutputToken(sb);
				}
			}
			sb.Append("]");

		}
		#region DetokenSubscript member variables
		protected DetokenBase _var;
		protected System.Collections.ArrayList _subscripts;
		#endregion
	}
	
	/// <summary>
	/// Class used for arbitrary integers (@n0-@n3)
	/// 
	/// Format:
	///		byte 0	-- Value
	///		byte 1	-- 0x1e
	/// </summary>
	public class ElementArbInt : ElementBase
	{
		/// <summary>
		/// Constructs an Arbitrary Integer with the specified value
		/// </summary>
		/// <param name="nValue"></param>
		public ElementArbInt(byte nValue)
		{
			_nValue = nValue;
		}

		//inherited
		public override uint Length
		{
			get { return 2;}
		}

		//inherited
		public override void WriteElement(byte[] buffer, uint nStartPosition)
		{
			buffer[nStartPosition] = 0x1e;
			nStartPosition--;
			buffer[nStartPosition] = _nValue;
			nStartPosition--;
		}

		private byte _nValue;
	}

	/// <summary>
	/// Class that detokenizes an arbitrary integer (@n)
	/// </summary>
	public class DetokenArbInt : DetokenBase
	{
		/// <summary>
		/// Constructs a new Detokenizer for element arbitrary integers
		/// </summary>
		public DetokenArbInt()
		{
			
		}

		/// <summary>
		/// Reads in the byte value for the arbitrary integer
		/// </summary>
		/// <param name="bArray">The buffer to read from</param>
		/// <param name="nPosition">The position in the buffer to start reading from</param>
		/// <returns>The number of bytes read</returns>
		public override int ReadInitialInfo(byte[] bArray, int nPosition)
		{
			if (bArray[nPosition] != 0x1e)
				throw new Exception("Couldn't verify arbitrary integer tag");
			nPosition--;
			_value = bArray[nPosition];
			nPosition--;
			return 2;
		}

		/// <summary>
		/// Appends the arbitrary integer to the specified string builder.
		/// </summary>
		/// <param name="sb">The stringbuilder to append to</param>
		public override void OutputToken(StringBuilder sb)
		{
			sb.Append("@n" + _value);
		}

		protected byte _value;
	}


	public class DetokenPolarVector : DetokenBase
	{
		public static string AngleString
		{
			get {return strAngle;}
			set {strAngle = value;}
		}
		protected static string strAngle;

		/// <summary>
		/// Constructs a new Detokenizer for polar vectors
		/// </summary>
		public DetokenPolarVector()
		{
			_children = null;
			_child = null;
			_vtype = VectorType.VECTOR_TYPE_UNDEFINED;
		}

		public override void AddChild(DetokenBase child)
		{
			if (_child != null)
				throw new Exception("DetokenPolarVector already has a child");

			_child = child;
		}

		public override bool IsDone(byte nextTag)
		{
			if (_child == null)
				return false;

			return true;
		}

		/// <summary>
		/// Reads in the byte value for the polar vector
		/// </summary>
		/// <param name="bArray">The buffer to read from</param>
		/// <param name="nPosition">The position in the buffer to start reading from</param>
		/// <returns>The number of bytes read</returns>
		public override int ReadInitialInfo(byte[] bArray, int nPosition)
		{
			if (bArray[nPosition] == 0x7b)
				_vtype = VectorType.VECTOR_TYPE_POLAR;
			else if (bArray[nPosition] == 0x7c)
				_vtype = VectorType.VECTOR_TYPE_CYLINDRICAL;
			else if (bArray[nPosition] == 0x7d)
				_vtype = VectorType.VECTOR_TYPE_SPHERICAL;
			else
				throw new Exception("Couldn't verify polar vector tag");

			return 1;
		}

		/// <summary>
		/// Appends the polar vector to the specified string builder.
		/// </summary>
		/// <param name="sb">The stringbuilder to append to</param>
		public override void OutputToken(StringBuilder sb)
		{
			if (_child is DetokenList)
			{
				System.Collections.ArrayList temp = ((DetokenList)_child).Children;

				if (temp[0] is DetokenMatrixRow)
				{
					_children = ((DetokenMatrixRow)temp[0]).Children;
					if (_vtype == VectorType.VECTOR_TYPE_POLAR && _children.Count != 2)
						throw new Exception("Bad size for polar vector");
					if (_vtype == VectorType.VECTOR_TYPE_SPHERICAL && _children.Count != 3)
						throw new Exception("Bad size for spherical vector");
					if (_vtype == VectorType.VECTOR_TYPE_CYLINDRICAL && _children.Count != 3)
						throw new Exception("Bad size for cylindrical vector");
				}
			}
			
			sb.Append("[[");

			if (_vtype == VectorType.VECTOR_TYPE_POLAR)
			{
				((DetokenBase)_children[0]).OutputToken(sb);
				sb.Append("," + AngleString);
				((DetokenBase)_children[1]).OutputToken(sb);
			}
			else if (_vtype == VectorType.VECTOR_TYPE_CYLINDRICAL)
			{
				((DetokenBase)_children[0]).OutputToken(sb);
				sb.Append("," + AngleString);
				((DetokenBase)_children[1]).OutputToken(sb);
				sb.Append(",");
				((DetokenBase)_children[2]).OutputToken(sb);
			}
			else if (_vtype == VectorType.VECTOR_TYPE_SPHERICAL)
			{
				((DetokenBase)_children[0]).OutputToken(sb);
				sb.Append("," + AngleString);
				((DetokenBase)_children[1]).OutputToken(sb);
				sb.Append("," + AngleString);
				((DetokenBase)_children[2]).OutputToken(sb);
			}
			else
				throw new Exception("Undefined vector type");

			sb.Append("]]");
		}

		protected enum VectorType {VECTOR_TYPE_UNDEFINED = 0, VECTOR_TYPE_POLAR = 1, VECTOR_TYPE_CYLINDRICAL = 2, VECTOR_TYPE_SPHERICAL = 3};
		private DetokenBase _child;
		private System.Collections.ArrayList _children;
		protected VectorType _vtype;
	}

	/// <summary>
	/// Class that detokenizes a polar complex number (<code>(a ∠ b)</code>
	/// </summary>
	public class DetokenPolarComplex : DetokenBase
	{
		private DetokenBase _child1;
		private DetokenBase _child2;

		/// <summary>
		/// Constructs a new Detokenizer for polar complex numbers
		/// </summary>
		public DetokenPolarComplex()
		{
			_child1 = null;
			_child2 = null;
		}

		/// <summary>
		/// Adds a child
		/// </summary>
		/// <param name="child">The child to add</param>
		public override void AddChild(DetokenBase child)
		{
			if (_child1 == null)
				_child1 = child;
			else if (_child2 == null)
				_child2 = child;
			else throw new Exception("DetokenPolarVector already has a child");
		}

		/// <summary>
		/// Polar complex numbers are ended after the right side
		/// </summary>
		/// <param name="nextTag"></param>
		/// <returns></returns>
		public override bool IsDone(byte nextTag)
		{
			if (_child2 == null)
				return false;

			return true;
		}

		/// <summary>
		/// Reads in the byte value for the polar complex
		/// </summary>
		/// <param name="bArray">The buffer to read from</param>
		/// <param name="nPosition">The position in the buffer to start reading from</param>
		/// <returns>The number of bytes read</returns>
		public override int ReadInitialInfo(byte[] bArray, int nPosition)
		{
			if (bArray[nPosition] != 0xe3)
				throw new Exception("Couldn't verify polar complex tag");
			nPosition--;
			if (bArray[nPosition] != 38)
				throw new Exception("Couldn't verify polar complex tag");
			return 2;
		}

		/// <summary>
		/// Appends the polar complex number to the specified string builder.
		/// </summary>
		/// <param name="sb">The stringbuilder to append to</param>
		public override void OutputToken(StringBuilder sb)
		{
			sb.Append('(');
			_child2.OutputToken(sb);
			sb.Append(' ');
			sb.Append(DetokenPolarVector.AngleString);
			sb.Append(' ');
			_child1.OutputToken(sb);
			sb.Append(')');
		}
	}
}
