namespace Brivizo.Vertices
{
	/// <summary>
	/// Width of the indices in an index buffer.
	/// </summary>
	public enum IndexBufferType
	{
		UInt16,
		UInt32
	}
}
