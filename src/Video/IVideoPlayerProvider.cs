/*
 * Defines a Stopped/Playing state enum and an internal disposable contract for video playback,
 * sizing, volume and texture drawing.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Graphics.PackedVector;

using System;

namespace Brivizo.Video
{
	public enum VideoState {
		Stopped = 0,
		Playing = 1
	}

	internal interface IVideoPlayerProvider : IDisposable
	{
		void Play();
		void Stop();

		SpriteBatch CreateBatch();
		/// <summary>
		/// Begin and End both take a SpriteBatch, so the result of CreateBatch can be passed to
		/// each.
		/// </summary>
		void BeginDrawTexture(SpriteBatch batch, RectangleF rect, Color color);
		void EndDrawTexture(SpriteBatch batch);
		
		int Width { get; }
		int Height { get; }
		VideoState State { get; }
		double Volume { get; set; }
		Texture Texture { get; }
	}
}
