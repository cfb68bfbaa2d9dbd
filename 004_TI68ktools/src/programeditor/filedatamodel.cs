namespace Tokenizer68k
{
	/// <summary>
	/// Represents a block of tokens, that fits into the structure used by TI files.
	/// 
	/// <code>
	/// 2-byte length, followed by the tokens of the element
	/// </code>
	/// </summary>
	public class FileDataObject
	{
		//The element to transform into the object
		protected ElementBase _element;

		protected uint _length;
		public uint Length
		{
			get {return _length;}
		}

		/// <summary>
		/// Constructs a new FileDataObject
		/// </summary>
		/// <param name="element"></param>
		public FileDataObject(ElementBase element)
		{
			_element = element;
			_length = element.Length;
			_length += 2;
		}

		/// <summary>
		/// Writes the object that accompanies the FileDataBlock
		/// </summary>
		/// <param name="dest_buffer">The buffer to write to</param>
		/// <param name="nStartPosition">The position in the buffer to start writing at</param>
		public void WriteObject(byte[] dest_buffer, uint nStartPosition)
		{
			uint len = _element.Length;
			dest_buffer[nStartPosition] = (byte)((len >> 8) & 0xff);
			dest_buffer[nStartPosition+1] = (byte)(len & 0xff);
			_element.WriteElement(dest_buffer, nStartPosition + 2 + len - 1);
		}
	}

	/// <summary>
	/// Represents a block of tokens in a TI file, which includes the following 4 bytes,
	/// the object, and a checksum.
	/// 
	/// <ul>
	/// 	<li>4 0s
	/// 	<li>An object block
	/// 	<li>The 2-byte checksum of the object
	/// </ul>
	/// </summary>
	public class FileDataBlock
	{
		protected FileDataObject _dataObject;

		public uint Length
		{
			get{return 4+2+_dataObject.Length;}
		}

		/// <summary>
		/// Constructs a new FileDataBlock
		/// </summary>
		/// <param name="obj"></param>
		public FileDataBlock(FileDataObject obj)
		{
			_dataObject = obj;
		}

		/// <summary>
		/// Calculates the checksum of the given buffer.
		/// </summary>
		/// <param name="buffer">The buffer to checksum</param>
		/// <param name="nStartPosition">The position in the buffer to start checksumming at</param>
		/// <param name="nLength">The number of bytes to checksum</param>
		/// <returns>The checksumm of the given buffer</returns>
		protected ushort CalculateChecksum(byte[] buffer, uint nStartPosition, uint nLength)
		{
			uint i;
			ushort sum = 0;
			for (i = nStartPosition; i < nStartPosition + nLength; i++)
				sum += buffer[i];
			return sum;
		}

		/// <summary>
		/// Writes the entire block to the specified buffer
		/// </summary>
		/// <param name="dest_buffer">The destination buffer to write to</param>
		/// <param name="nStartPosition">The position in the buffer to start writing at</param>
		public void WriteFileDataBlock(byte[] dest_buffer, uint nStartPosition)
		{
			dest_buffer[nStartPosition] = 0;
			dest_buffer[nStartPosition+1] = 0;
			dest_buffer[nStartPosition+2] = 0;
			dest_buffer[nStartPosition+3] = 0;
			_dataObject.WriteObject(dest_buffer , nStartPosition+4);
			ushort sum = CalculateChecksum(dest_buffer, nStartPosition + 4, _dataObject.Length);
			nStartPosition+=4 + _dataObject.Length;
			dest_buffer[nStartPosition] = (byte)(sum & 0xff);
			dest_buffer[nStartPosition+1]= (byte)(( sum >> 8)& 0xff);
		}
	}
}
