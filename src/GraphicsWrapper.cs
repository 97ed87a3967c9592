using System;
using Microsoft.Xna.Framework.Graphics;
using Rectangle = Microsoft.Xna.Framework.Rectangle;
using Texture2D = Microsoft.Xna.Framework.Graphics.Texture2D;
using Microsoft.Xna.Framework;

namespace Brivizo;

/// <summary>
/// Supports debugging OpenGL calls.
/// </summary>
public class OpenGLDebugOptions
{
	/// <summary>
	/// Should the code check OpenGL.
	/// </summary>
	public bool Debug { get; set; }

	/// <summary>
	/// How should the code check OpenGL errors.
	/// </summary>
	public OpenGLDebugFrequency Frequency { get; set; }

	/// <summary>
	/// When <see cref="Frequency"/>+<see cref="OpenGLDebugFrequency.Interval"/>, at what time period should the error checking be done.
	/// <para> This time will be converted to a frame step count, which will be used for error checking.</para>
	/// </summary>
	public TimeSpan Interval { get; set; }
}
/// <summary>
/// Exception type for OpenGL errors raised by the graphics code.
/// </summary>
public class OpenGLException : Exception
{
	public OpenGLException()
		: this( null ) { }

	public OpenGLException( string message )
		: this( message, null ) { }

	public OpenGLException( string message, Exception innerException )
		: base( message, innerException ) { }
}
