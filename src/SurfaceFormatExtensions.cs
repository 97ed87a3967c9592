/*
 * Returns the bits per pixel of a graphics surface format, so a 256 by 256 Color texture takes 256
 * × 256 × 32 / 8 = 262144 bytes.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Brivizo {
	internal static class SurfaceFormatExtensions {
		public static int GetBitsPerPixel( this SurfaceFormat format ) {
			switch( format ) {
				case SurfaceFormat.Bgr565:
				case SurfaceFormat.Bgra5551:
				case SurfaceFormat.Bgra4444:
				case SurfaceFormat.NormalizedByte2:
				case SurfaceFormat.HalfSingle:
					return 16;
				case SurfaceFormat.Alpha8:
					return 8;
				case SurfaceFormat.Color:
				case SurfaceFormat.NormalizedByte4:
				case SurfaceFormat.Rgba1010102:
				case SurfaceFormat.Rg32:
				case SurfaceFormat.Single:
				case SurfaceFormat.HalfVector2:
				case SurfaceFormat.ColorBgraEXT:
					return 32;
				case SurfaceFormat.Rgba64:
				case SurfaceFormat.Vector2:
				case SurfaceFormat.HalfVector4:
					return 64;
				case SurfaceFormat.Vector4:
					return 128;
				// Any format not listed gives 0, so callers must treat 0 as an unknown size.
				default:
					return 0;
			}
		}
	}
}
