using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Input;
using System.Threading;

namespace Brivizo;

public static class MainLoop
{
	private static GameContainer gameContainer;
	/// <summary>
	/// Two thirtieths of a second; nothing reads this field.
	/// </summary>
	private static readonly TimeSpan backgroundFps = TimeSpan.FromSeconds(2f / 30f);
	private static TimeSpan lastFrameTime = TimeSpan.Zero;
	private static TimeSpan accumulator = TimeSpan.Zero;
	private static TimeSpan gameTime = TimeSpan.Zero;
	private static int fps;
	private static double fpsPeriod = 0.5;
	private static TimeSpan fpsAccumulator;
	private static int frames;
	private static bool running = false;
	private static List<ClientSocket> sockets = new List<ClientSocket>();

	/// <summary>
	/// About 33 ms, integer division of 1000 by 30.
	/// </summary>
	public const int IdleSleepMilliseconds = 1000 / 30;

	/// <summary>
	/// Setup the game and start it.
	/// </summary>
	public static void Start()
	{
		lastFrameTime = Platform.Time;
		running = true;
		Run();
	}

	/// <summary>
	/// Stops the game and closes the window.
	/// </summary>
	public static void Stop()
	{
		running = false;
	}

	// Runs one frame.
	public static void Tick()
	{
		if( gameContainer != null )
		{
			// The container's device is made current for the whole tick and cleared at the end, so
			// graphics calls outside a tick see no current device.
			GraphicsDevice.Current = gameContainer.GraphicsDevice;
		}

		HttpRequest.ProcessActiveRequests();
		File.Update(); // Updates threaded file loads.

		// Find the time in seconds since the last tick.
		var newFrameTime = Platform.Time;
		var timeElapsed = newFrameTime - lastFrameTime;
		lastFrameTime = newFrameTime;

		// Sleep if there is time left before the next tick
		if( TryTick( timeElapsed ) is { Ticks: > 0 } sleep )
		{
			Thread.Sleep( sleep );
		}

		GraphicsDevice.Current = null;
	}

	// Calculates FPS.
	private static void CalculateFps()
	{
		if( fpsAccumulator.TotalSeconds >= fpsPeriod )
		{
			// Frames counted over at least fpsPeriod seconds; for example 31 frames in 0.52 s give
			// 60.
			fps = Calc.Round( frames / fpsAccumulator.TotalSeconds );
			frames = 0;
			fpsAccumulator = TimeSpan.Zero;
		}
	}

	public static void SetFpsUpdatePeriod( double seconds )
	{
		fpsPeriod = seconds;
	}

	// Tries an update and render. If the time is off it won't run.
	private static TimeSpan TryTick( TimeSpan elapsed )
	{
		// Counted before the frame-time clamp so FPS reflects real wall time.
		fpsAccumulator += elapsed;

		if( gameContainer != null )
		{
			// Limit the elapsed time.
			if( gameContainer.MaxFrameTime > TimeSpan.Zero )
				elapsed = TimeSpan.FromTicks( Math.Min( gameContainer.MaxFrameTime.Ticks, elapsed.Ticks ) );

			// Accumulate the elapsed time.
			TimeSpan startTime = gameTime;
			gameTime += elapsed;

			// Check for resolution changes ( for fullscreen mode )
			gameContainer.CheckResolution();

			// Process events.
			gameContainer.ProcessEvents();

			// Check if game is closed.
			if( !gameContainer.Closed )
			{
				if( gameContainer.AudioContext != null )
				{
					// Update the audio context just in case the Focus was lost.
					gameContainer.AudioContext.Update();
				}

				accumulator += elapsed;

				TimeSpan timeStep = gameContainer.TimeStep;

				if( gameContainer.IsFixedTimeStep )
				{
					// Check if there is enough time accumulated.
					if( accumulator < timeStep )
					{
						return timeStep - accumulator;
					}

					// Update FPS value.
					frames++;
					CalculateFps();
					gameContainer.FPS = fps;

					// Update the game until the accumulated time is not enough
					// to skip and interpolate accumulated time is smaller than a frame.
					gameContainer.StartFrame( startTime + TimeSpan.FromTicks( accumulator.Ticks / timeStep.Ticks * timeStep.Ticks ), timeStep );
					while( accumulator >= timeStep )
					{
						accumulator -= timeStep;
						startTime += timeStep;
						gameContainer.Update( startTime, timeStep );
						gameContainer.Step( startTime, timeStep );
					}

					// Interpolate the time and render the game.
					double alpha = accumulator.Divide( timeStep );
					gameContainer.Interpolate( alpha );
					gameContainer.Render( startTime, timeStep );

					gameContainer.SwapBuffers();
					gameContainer.EndFrame( startTime, timeStep );
				}
				else
				{
					// Start a new frame.
					gameContainer.StartFrame( gameTime, elapsed );

					// Update FPS value.
					frames++;
					CalculateFps();
					gameContainer.FPS = fps;

					gameContainer.Update( gameTime, elapsed );

					// Variable mode updates once with the real elapsed time, then runs a fixed
					// Step for every whole step accumulated.
					while( accumulator >= timeStep )
					{
						accumulator -= timeStep;
						startTime += timeStep;
						gameContainer.Step( startTime, timeStep );
					}

					// Interpolate between previous and current state.
					double alpha = accumulator.Divide( timeStep );
					gameContainer.Interpolate( alpha );
					gameContainer.Render( gameTime, elapsed );

					gameContainer.SwapBuffers();
					gameContainer.EndFrame( gameTime, elapsed );
				}
			}
			else
			{
				gameContainer.Dispose();
			}
		}

		return TimeSpan.Zero;
	}

	/// <summary>
	/// True if the game is active and in focus.
	/// </summary>
	public static bool IsActive
	{
		// Throws if no container is set.
		get { return !gameContainer.Closed && gameContainer.HasFocus; }
	}

	/// <summary>
	/// Game object stored by this MainLoop.
	/// </summary>
	/// <exception cref="GameReferenceException">If calling with a container while another instance exists already.</exception>
	public static GameContainer GameContainer
	{
		get { return gameContainer; }

		set
		{
			// A second container can only be set after clearing the first to null.
			if( gameContainer != null && value != null )
				throw new GameReferenceException();

			gameContainer = value;
		}
	}

	/// <summary>
	/// Returns if the MainLoop is running.
	/// </summary>
	public static bool Running
	{
		get { return running && !gameContainer.Closed; }
	}

	// Main type Run() method.
	private static void Run()
	{
		while( Running )
		{
			PreTick();
			Tick();
			PostTick();
		}
	}

	internal static void PreTick()
	{
		File.EmptyQueue();
		// Walks backwards so a socket can remove itself from the list during its update.
		for( var i = sockets.Count - 1; i >= 0; i-- )
		{
			sockets[i].Update();
		}
	}

	internal static void PostTick()
	{
		// Unfocused variable-step games sleep about 33 ms per frame when throttling is on;
		// fixed-step games already sleep in Tick.
		if( ( !gameContainer.HasFocus && gameContainer.IdleThrottle ) && !gameContainer.IsFixedTimeStep )
		{
			Thread.Sleep( IdleSleepMilliseconds );
		}
	}

	internal static void RegisterSocket( ClientSocket socket )
	{
		if( !sockets.Contains( socket ) )
		{
			sockets.Add( socket );
		}
	}

	internal static void RemoveSocket( ClientSocket socket )
	{
		sockets.Remove( socket );
	}
}
