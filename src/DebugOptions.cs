/*
 * Debug settings container; OpenGL debugging starts off, checked on a one-second interval.
 */
using System;

namespace Brivizo {
	public class DebugOptions {
		public DebugOptions() {
			OpenGL = new OpenGLDebugOptions() {
				Debug = false,
				Frequency = OpenGLDebugFrequency.Interval,
				Interval = TimeSpan.FromSeconds( 1 )
			};
		}

		public OpenGLDebugOptions OpenGL {
			get; set;
		}
	}
}
