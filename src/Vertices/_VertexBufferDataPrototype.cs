/*
 * Declares an internal contract for vertex buffer data. An implementation can be resized and
 * reports a length, a byte length and a byte offset. It returns its contents as a ByteArray and
 * accepts values written as unsigned or signed bytes, 16-bit or 32-bit integers, or floats. Each
 * value type has fixed-arity overloads plus a params array overload.
 */
namespace Brivizo.Vertices
{
	internal interface _VertexBufferDataPrototype
	{
		/// <summary>
		/// The argument is named components; the interface sets no unit or range for it, so its
		/// meaning rests with the implementing type.
		/// </summary>
		void Resize(int components);
		int Length { get; }
		int ByteLength { get; }
		int ByteOffset { get; }

		Brivizo.Collections.ByteArray GetData();

		/// <summary>
		/// Every fixed overload carries 4, 8, 12 or 16 bytes of data: 4 to 16 bytes here, 2 to 8
		/// shorts, or 1 to 4 ints or floats below.
		/// </summary>
		void WriteUInt8(byte v0, byte v1, byte v2, byte v3);
		void WriteUInt8(byte v0, byte v1, byte v2, byte v3, byte v4, byte v5, byte v6, byte v7);
		void WriteUInt8(byte v0, byte v1, byte v2, byte v3, byte v4, byte v5, byte v6, byte v7, byte v8, byte v9, byte v10, byte v11);
		void WriteUInt8(byte v0, byte v1, byte v2, byte v3, byte v4, byte v5, byte v6, byte v7, byte v8, byte v9, byte v10, byte v11, byte v12, byte v13, byte v14, byte v15);
		/// <summary>
		/// Params overloads accept any other count, including an empty array, whose handling is
		/// left to the implementation.
		/// </summary>
		void WriteUInt8(params byte[] values);

		void WriteInt8(sbyte v0, sbyte v1, sbyte v2, sbyte v3);
		void WriteInt8(sbyte v0, sbyte v1, sbyte v2, sbyte v3, sbyte v4, sbyte v5, sbyte v6, sbyte v7);
		void WriteInt8(sbyte v0, sbyte v1, sbyte v2, sbyte v3, sbyte v4, sbyte v5, sbyte v6, sbyte v7, sbyte v8, sbyte v9, sbyte v10, sbyte v11);
		void WriteInt8(sbyte v0, sbyte v1, sbyte v2, sbyte v3, sbyte v4, sbyte v5, sbyte v6, sbyte v7, sbyte v8, sbyte v9, sbyte v10, sbyte v11, sbyte v12, sbyte v13, sbyte v14, sbyte v15);
		void WriteInt8(params sbyte[] values);

		void WriteUInt16(ushort v0, ushort v1);
		void WriteUInt16(ushort v0, ushort v1, ushort v2, ushort v3);
		void WriteUInt16(ushort v0, ushort v1, ushort v2, ushort v3, ushort v4, ushort v5);
		void WriteUInt16(ushort v0, ushort v1, ushort v2, ushort v3, ushort v4, ushort v5, ushort v6, ushort v7);
		void WriteUInt16(params ushort[] values);

		void WriteInt16(short v0, short v1);
		void WriteInt16(short v0, short v1, short v2, short v3);
		void WriteInt16(short v0, short v1, short v2, short v3, short v4, short v5);
		void WriteInt16(short v0, short v1, short v2, short v3, short v4, short v5, short v6, short v7);
		void WriteInt16(params short[] values);

		void WriteUInt32(uint v0);
		void WriteUInt32(uint v0, uint v1);
		void WriteUInt32(uint v0, uint v1, uint v2);
		void WriteUInt32(uint v0, uint v1, uint v2, uint v3);
		void WriteUInt32(params uint[] values);

		void WriteInt32(int v0);
		void WriteInt32(int v0, int v1);
		void WriteInt32(int v0, int v1, int v2);
		void WriteInt32(int v0, int v1, int v2, int v3);
		void WriteInt32(params int[] values);

		void WriteSingle(float v0);
		void WriteSingle(float v0, float v1);
		void WriteSingle(float v0, float v1, float v2);
		void WriteSingle(float v0, float v1, float v2, float v3);
		void WriteSingle(params float[] values);
	}
}
