using System;
using System.Collections.Generic;

namespace ZALRELIN.Serialization
{
	public interface ISerializationCallback
	{
		void OnSerialization(object sender);
	}

	public enum NSPropertyListFormat
	{
		Unknown,
		XML,
		Binary
	}

	public enum NSDataType
	{
		Unknown,
		Null,
		Boolean,
		Integer,
		Real,
		Date,
		Data,
		String,
		UID,
		Array,
		Dict
	}

	internal enum PListDataType : byte
	{
		/// <summary>
		/// Null and Bit8 share 0x00, so C# rejects both as case labels in one switch. Bit values
		/// are low-nibble sizes; type markers are high nibbles.
		/// </summary>
		Null = 0x00, // Only one byte This have two values: Boolean.True and Boolean.False
		/// <summary>
		/// The low nibble is a size exponent: 0x03 means 2^3 = 8 bytes, the 64-bit case.
		/// </summary>
		Bit8 = 0x00, // 8-Bit Integer 
		Bit16 = 0x01, // 16-Bit Integer 
		Bit32 = 0x02, // 32-Bit Integer 
		Bit64 = 0x03, // 64-Bit Integer 
		Bit128 = 0x04, // 128-Bit Integer 
		False = 0x08, //   1000     Boolean.False
		True = 0x09, //   1001     Boolean.True
		Fill = 0x0F, //   1111     An bit type.    
		Integer = 0x10, //   0001 xxxx     Integer 
		Real = 0x20, //   0010 xxxx     Real    
		Date = 0x30, //   0011 xxxx     Date    
		Data = 0x40, //   0100 xxxx     Data    
		String = 0x50, //   0101 xxxx     String  If the length of the text is greater or equal to 0xF, a value of 0xF will be used within the length field to indicate that a descendant int object describes the length.
		UnicodeString = 0x60, //   0110 xxxx     String  
		Unknown70 = 0x70, //   0111 xxxx     A type which is yet unknown.        
		UID = 0x80, //   1000 xxxx     An UID. New-styled NSKeyedArchives use UID-based references for cross-referencing other objects. 
		Array = 0xA0, //   1010 xxxx     Array   The count is followed by that amount of references to objects. They build the array.
		Set = 0xC0, //   1100 xxxx     Set     The count is followed by that amount of references to objects. They build the set.
		Dict = 0xD0, //   1101 xxxx     Dictionary  The count is followed by that amount of references to key-objects and that amount of reference to value-objects. key-object[i] belongs to value-object[i]. 
		/// <summary>
		/// Masking a marker yields its type, e.g. 0x5F &amp; 0xF0 = 0x50, String.
		/// </summary>
		Mask = 0xF0
	}
}
