// The GL constants the framework reads. The files spell this one table four ways: GL.X, Gl.X,
// GLConsts.X and bare X (through "using static"); the two aliases below point at it.
global using Gl = Brivizo.OpenGL.WebGL.GL;
global using GLConsts = Brivizo.OpenGL.WebGL.GL;

namespace Brivizo.OpenGL.WebGL
{
	/// <summary>
	/// OpenGL enumerant values. They are constants, so they can sit in default parameters and case
	/// labels.
	/// </summary>
	public static partial class GL
	{
		// Booleans and errors
		public const int FALSE = 0;
		/// <summary>
		/// Being const, each value is copied into the code that uses it when that code is compiled,
		/// so changing one does not affect callers already built. NO_ERROR shares 0 with FALSE and
		/// ZERO, so a GetError result of 0 matches any of them.
		/// </summary>
		public const int NO_ERROR = 0;
		/// <summary>
		/// The error codes are consecutive from INVALID_ENUM to INVALID_FRAMEBUFFER_OPERATION, so a
		/// code minus INVALID_ENUM gives its place in this list, e.g. OUT_OF_MEMORY gives 5.
		/// </summary>
		public const int INVALID_ENUM = 0x0500;
		public const int INVALID_VALUE = 0x0501;
		public const int INVALID_OPERATION = 0x0502;
		public const int STACK_OVERFLOW = 0x0503;
		public const int STACK_UNDERFLOW = 0x0504;
		public const int OUT_OF_MEMORY = 0x0505;
		public const int INVALID_FRAMEBUFFER_OPERATION = 0x0506;

		// Primitives
		public const int TRIANGLES = 0x0004;

		// Blending
		public const int ZERO = 0;
		/// <summary>
		/// ZERO and ONE as blend factors equal the plain numbers 0 and 1, so passing a literal
		/// works the same.
		/// </summary>
		public const int ONE = 1;
		public const int SRC_ALPHA = 0x0302;
		public const int ONE_MINUS_SRC_ALPHA = 0x0303;
		public const int DST_COLOR = 0x0306;
		public const int FUNC_ADD = 0x8006;

		// Capabilities and faces
		public const int BACK = 0x0405;
		public const int CULL_FACE = 0x0B44;
		public const int DEPTH_TEST = 0x0B71;
		public const int STENCIL_TEST = 0x0B90;
		public const int BLEND = 0x0BE2;

		// Depth and stencil functions and operations
		public const int NEVER = 0x0200;
		/// <summary>
		/// The comparison functions run from NEVER to ALWAYS in order, so NEVER + 3 is LEQUAL.
		/// </summary>
		public const int LESS = 0x0201;
		public const int EQUAL = 0x0202;
		public const int LEQUAL = 0x0203;
		public const int GREATER = 0x0204;
		public const int NOTEQUAL = 0x0205;
		public const int GEQUAL = 0x0206;
		public const int ALWAYS = 0x0207;
		/// <summary>
		/// These stencil operations are not one run: INVERT and the two wrap operations sit apart
		/// from KEEP through DECR.
		/// </summary>
		public const int INVERT = 0x150A;
		public const int KEEP = 0x1E00;
		public const int REPLACE = 0x1E01;
		public const int INCR = 0x1E02;
		public const int DECR = 0x1E03;
		public const int INCR_WRAP = 0x8507;
		public const int DECR_WRAP = 0x8508;

		// Clear bits
		public const int DEPTH_BUFFER_BIT = 0x0100;
		/// <summary>
		/// The clear bits are separate single bits that can be OR-ed into one Clear mask:
		/// COLOR_BUFFER_BIT | DEPTH_BUFFER_BIT is 0x4100.
		/// </summary>
		public const int STENCIL_BUFFER_BIT = 0x0400;
		public const int COLOR_BUFFER_BIT = 0x4000;

		// Data types
		public const int BYTE = 0x1400;
		/// <summary>
		/// Data types name component formats for vertex attributes, index buffers and pixel
		/// uploads; Draw passes UNSIGNED_SHORT because its index buffer holds ushort indices.
		/// </summary>
		public const int UNSIGNED_BYTE = 0x1401;
		public const int SHORT = 0x1402;
		public const int UNSIGNED_SHORT = 0x1403;
		public const int INT = 0x1404;
		public const int UNSIGNED_INT = 0x1405;
		public const int FLOAT = 0x1406;
		public const int HALF_FLOAT = 0x140B;

		// Pixel formats
		public const int DEPTH_COMPONENT = 0x1902;
		public const int ALPHA = 0x1906;
		public const int RGB = 0x1907;
		public const int RGBA = 0x1908;
		public const int LUMINANCE = 0x1909;
		public const int LUMINANCE_ALPHA = 0x190A;
		public const int DEPTH_STENCIL = 0x84F9;
		/// <summary>
		/// The sized float formats are given as the storage format of a texture or renderbuffer,
		/// not as the data type of uploaded pixels.
		/// </summary>
		public const int R16F = 0x822D;
		public const int R32F = 0x822E;
		public const int RG16F = 0x822F;
		public const int RG32F = 0x8230;
		public const int RGBA32F = 0x8814;
		public const int RGB32F = 0x8815;
		public const int RGBA16F = 0x881A;
		public const int RGB16F = 0x881B;
		public const int DEPTH24_STENCIL8 = 0x88F0;
		public const int DEPTH_COMPONENT16 = 0x81A5;

		// Textures
		public const int TEXTURE_2D = 0x0DE1;
		public const int NEAREST = 0x2600;
		public const int LINEAR = 0x2601;
		public const int NEAREST_MIPMAP_NEAREST = 0x2700;
		public const int LINEAR_MIPMAP_LINEAR = 0x2703;
		public const int TEXTURE_MAG_FILTER = 0x2800;
		public const int TEXTURE_MIN_FILTER = 0x2801;
		public const int TEXTURE_WRAP_S = 0x2802;
		public const int TEXTURE_WRAP_T = 0x2803;
		public const int REPEAT = 0x2901;
		public const int CLAMP_TO_EDGE = 0x812F;
		/// <summary>
		/// Texture units follow TEXTURE0 in order, so unit n is TEXTURE0 + n.
		/// </summary>
		public const int TEXTURE0 = 0x84C0;

		// Buffers
		public const int ARRAY_BUFFER = 0x8892;
		public const int ELEMENT_ARRAY_BUFFER = 0x8893;
		/// <summary>
		/// The usage hints only tell the driver how often the data will change; they do not
		/// restrict later writes.
		/// </summary>
		public const int STREAM_DRAW = 0x88E0;
		public const int STATIC_DRAW = 0x88E4;
		public const int DYNAMIC_DRAW = 0x88E8;

		// Shaders and programs
		public const int FRAGMENT_SHADER = 0x8B30;
		public const int VERTEX_SHADER = 0x8B31;
		public const int GEOMETRY_SHADER = 0x8DD9;
		/// <summary>
		/// These name shader and program parameters to query; they are not results themselves.
		/// </summary>
		public const int COMPILE_STATUS = 0x8B81;
		public const int LINK_STATUS = 0x8B82;
		public const int INFO_LOG_LENGTH = 0x8B84;

		// Framebuffers and renderbuffers
		public const int FRAMEBUFFER_COMPLETE = 0x8CD5;
		public const int FRAMEBUFFER_INCOMPLETE_ATTACHMENT = 0x8CD6;
		public const int FRAMEBUFFER_INCOMPLETE_MISSING_ATTACHMENT = 0x8CD7;
		public const int FRAMEBUFFER_INCOMPLETE_DIMENSIONS = 0x8CD9;
		public const int FRAMEBUFFER_UNSUPPORTED = 0x8CDD;
		/// <summary>
		/// Colour attachments follow COLOR_ATTACHMENT0 in order, so attachment n is
		/// COLOR_ATTACHMENT0 + n.
		/// </summary>
		public const int COLOR_ATTACHMENT0 = 0x8CE0;
		public const int DEPTH_ATTACHMENT = 0x8D00;
		public const int STENCIL_ATTACHMENT = 0x8D20;
		public const int FRAMEBUFFER = 0x8D40;
		public const int RENDERBUFFER = 0x8D41;
	}
}
