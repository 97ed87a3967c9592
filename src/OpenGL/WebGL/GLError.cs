/*
 * Exception that collects GL error codes, as filled by GL.ThrowErrors, and builds its message from
 * them. NO_ERROR entries are ignored in both the message and HasErrors.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Brivizo.OpenGL.WebGL
{
	public class GLError : Exception
	{
		#region Members

		private List<int> errors;
		private string baseMessage;

		#endregion // Members

		#region Methods

		public GLError(string message = "OpenGL errors have occurred")
		{
			baseMessage = message;
			errors = new List<int>();
		}

		public void Add(int error)
		{
			errors.Add(error);
		}

		public string GetMessage(bool addBaseMessage = true)
		{
			var builder = new StringBuilder();

			foreach (var error in errors)
				if (error != Gl.NO_ERROR)
				{
					// Prefixes ": " before the first entry only when the base message is used,
					// then ", " between entries. For example, INVALID_ENUM and INVALID_VALUE give
					// "OpenGL errors have occurred: Invalid Enum, Invalid Value".
					builder.Append((builder.Length > 0) ? ", " : ((addBaseMessage) ? ": " : ""));
					builder.Append(ConstantToString(error));
				}
			
			if (builder.Length > 0)
			{
				if (addBaseMessage)
					return baseMessage + builder.ToString();
				else
					return builder.ToString();
			}
			// Reached when the list is empty or holds only NO_ERROR entries.
			return "No errors found";
		}

		#endregion // Methods

		#region Properties

		public override string Message { get { return GetMessage(true); } }

		public List<int> Errors { get { return errors; } }

		public string BaseMessage { get { return baseMessage; } set { baseMessage = value; } }

		/// <summary>
		/// FirstOrDefault yields 0 when nothing remains after filtering, which equals NO_ERROR, so
		/// an empty list gives false.
		/// </summary>
		public bool HasErrors => errors.Where(e => e != Gl.NO_ERROR).FirstOrDefault() != Gl.NO_ERROR;

		#endregion // Properties

		public static string ConstantToString(int constant)
		{
			switch (constant)
			{
				case Gl.INVALID_ENUM: return "Invalid Enum";
				case Gl.INVALID_FRAMEBUFFER_OPERATION: return "Invalid Framebuffer Operation";
				case Gl.INVALID_OPERATION: return "Invalid Operation";
				case Gl.INVALID_VALUE: return "Invalid Value";
				case Gl.OUT_OF_MEMORY: return "Out Of Memory";
				case Gl.STACK_UNDERFLOW: return "Stack Underflow";
				case Gl.STACK_OVERFLOW: return "Stack Overflow";
				// Unrecognised codes keep their numeric value in the text.
				default: return "Unknown (" + constant + ")";
			}
		}
	}
}
