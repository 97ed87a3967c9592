namespace Brivizo.OpenGL.WebGL
{
	/// <summary>
	/// Wraps a GL buffer name as a uint with implicit int and uint conversions; null converts to 0.
	/// </summary>
	public class GLBuffer
	{
		private uint buffer;

		internal GLBuffer(int buffer)
		{
			// The int is cast unchecked, so -1 becomes 4294967295.
			this.buffer = (uint)buffer;
		}

		internal GLBuffer(uint buffer)
		{
			this.buffer = buffer;
		}

		// int conversion
		public static implicit operator GLBuffer(int buf)
			=> new GLBuffer(buf);

		public static implicit operator int(GLBuffer buf)
			=> (int)(buf?.buffer ?? 0);

		// uint conversion
		public static implicit operator GLBuffer(uint buf)
			=> new GLBuffer(buf);

		public static implicit operator uint(GLBuffer buf)
			=> buf?.buffer ?? 0;

		public override string ToString()
			=> base.ToString() + " (" + buffer + ")";
	}
}
