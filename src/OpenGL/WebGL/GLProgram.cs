/*
 * Wraps a GL program name as a uint with implicit int and uint conversions; null converts to 0,
 * and negative ints wrap to large uints.
 */
namespace Brivizo.OpenGL.WebGL
{
	public class GLProgram
	{
		private uint program;

		internal GLProgram(int program)
		{
			this.program = (uint)program;
		}

		internal GLProgram(uint program)
		{
			this.program = program;
		}

		// int conversion
		public static implicit operator GLProgram(int s)
			=> new GLProgram(s);

		public static implicit operator int(GLProgram s)
			=> (int)(s?.program ?? 0);

		// uint conversion
		public static implicit operator GLProgram(uint s)
			=> new GLProgram(s);

		public static implicit operator uint(GLProgram s)
			=> s?.program ?? 0;

		public override string ToString()
			=> base.ToString() + " (" + program + ")";
	}
}
