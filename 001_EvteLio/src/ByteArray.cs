/*
 * Collects bytes written through a binary writer into a memory stream and copies them out as a new
 * array.
 */
using UnityEngine;
using System.IO;
public class ByteArray {

	MemoryStream stream;
	BinaryWriter writer;

	public ByteArray() {
		stream = new MemoryStream();
		writer = new BinaryWriter(stream);
	}
	
	public void writeByte(byte value){
		writer.Write(value);
	}

	public byte[] GetAllBytes()
	{

		byte[] targetStreamArray = new byte[stream.Length];
		// Rewinds first, because each write leaves the position at the end of the stream.
		stream.Position = 0;
		stream.Read(targetStreamArray, 0, targetStreamArray.Length);		
		return targetStreamArray;
	}
}
