/*
 * Binds, through reflection, to platform routines inside the assembly that defines Game, so the
 * rest of the program can call them as plain delegates. Init finds a type named FNAPlatform and
 * copies the delegates held in its static fields or properties. It then finds SDL2_FNAPlatform,
 * for its device add/remove methods, and its nested FakeRWops type, for allocating and releasing
 * stream-backed handles. It also installs an SDL event filter that repaints the game window on
 * expose events, and loads gamepad mappings from a content file when one exists. Init must run
 * before any delegate field is used, and RWOps relies on RWOpsAlloc and RWOpsFree being bound.
 */
using System;
using System.IO;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SDL2;

namespace Brivizo.FNAEXT
{
	public static class FNAPlatformEXT
	{
		public delegate GameWindow CreateWindowFunc();
		public delegate void DisposeWindowFunc(GameWindow window);
		public delegate void SetPresentationIntervalFunc(PresentInterval interval);
		public delegate void FakeRWOpsFreeMethod(IntPtr rwops);
		public delegate int FakeRWOpsCloseMethod(IntPtr rwops);
		public delegate IntPtr FakeRWOpsAllocMethod(Stream stream);
		public delegate void AddDeviceInstanceMethod(int dev);
		public delegate void RemoveDeviceInstanceMethod(int dev);
		public delegate void SavePNGFunc(Stream stream, int width, int height, int imgWidth, int imgHeight, byte[] data);
		public delegate void SaveJPGFunc(Stream stream, int width, int height, int imgWidth, int imgHeight, byte[] data);

		/// <summary>
		/// Set only at the very end of Init, so a throw partway through leaves it false and a later
		/// call retries the whole binding.
		/// </summary>
		private static bool initialized = false;
		/// <summary>
		/// Kept in a static field so the delegate handed to SDL_SetEventFilter stays referenced for
		/// as long as SDL holds the native callback.
		/// </summary>
		private static SDL.SDL_EventFilter win32OnPaint = Win32OnPaint;

		public static FakeRWOpsAllocMethod RWOpsAlloc;
		/// <summary>
		/// InitRWOps sets only one of this and _RWOpsClose, depending on whether FakeRWops exposes
		/// Free or close; RWOpsFree calls whichever is non-null.
		/// </summary>
		public static FakeRWOpsFreeMethod _RWOpsFree;
		public static FakeRWOpsCloseMethod _RWOpsClose;
		public static AddDeviceInstanceMethod AddDeviceInstance;
		public static RemoveDeviceInstanceMethod RemoveDeviceInstance;
		public static CreateWindowFunc CreateWindow;
		public static DisposeWindowFunc DisposeWindow;
		public static SetPresentationIntervalFunc SetPresentationInterval;
		public static SavePNGFunc SavePNG;
		public static SaveJPGFunc SaveJPG;

		public static void Init()
		{
			if (initialized)
			{
				return;
			}

			Assembly assembly = Assembly.GetAssembly(typeof(Game));
			if (assembly == null)
			{
				throw new TypeReflectionException("Could not determine FNA assembly, is FNA.dll missing?");
			}

			Type type = null;
			// Takes the first type whose simple name matches, whatever its namespace.
			foreach (Type t in assembly.GetTypes())
			{
				if (t.Name == "FNAPlatform")
				{
					type = t;
					break;
				}
			}

			if (type == null)
			{
				throw new TypeReflectionException("Could not find FNAPlatform class in FNA.dll.");
			}

			// Each binding throws TypeReflectionException when the member is missing, so Init
			// stops at the first name it cannot bind.
			CreateWindow = CreateDelegate("CreateWindow", typeof(CreateWindowFunc), type) as CreateWindowFunc;
			DisposeWindow = CreateDelegate("DisposeWindow", typeof(DisposeWindowFunc), type) as DisposeWindowFunc;
			SetPresentationInterval = CreateDelegate("SetPresentationInterval", typeof(SetPresentationIntervalFunc), type) as SetPresentationIntervalFunc;
			SavePNG = CreateDelegate("SavePNG", typeof(SavePNGFunc), type) as SavePNGFunc;
			SaveJPG = CreateDelegate("SaveJPG", typeof(SaveJPGFunc), type) as SaveJPGFunc;

			Type sdlType = null;
			foreach (Type t in assembly.GetTypes())
			{
				if (t.Name == "SDL2_FNAPlatform")
				{
					sdlType = t;
					break;
				}
			}

			if (sdlType == null)
			{
				throw new TypeReflectionException("Could not find SDL2_FNAPlatform class in FNA.dll.");
			}

			// These are looked up as static methods of any visibility that take exactly one int,
			// not as delegate fields.
			AddDeviceInstance = CreateMethodDelegate("INTERNAL_AddInstance", typeof(AddDeviceInstanceMethod), sdlType, new Type[] { typeof(int) }) as AddDeviceInstanceMethod;
			RemoveDeviceInstance = CreateMethodDelegate("INTERNAL_RemoveInstance", typeof(RemoveDeviceInstanceMethod), sdlType, new Type[] { typeof(int) }) as RemoveDeviceInstanceMethod;

			Type rwopsType = null;
			// Unlike the loops above, this one keeps scanning after a match, so the last nested
			// type named FakeRWops is kept.
			foreach (Type t in sdlType.GetNestedTypes(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
			{
				if (t.Name == "FakeRWops")
				{
					rwopsType = t;
				}
			}

			if (rwopsType == null)
			{
				throw new TypeReflectionException("Could not find FakeRWops class in FNA.dll.");
			}

			InitRWOps(rwopsType);

			// Replaces any SDL event filter set earlier, so Win32OnPaint sees each event as it is
			// added to the queue.
			SDL.SDL_SetEventFilter(win32OnPaint, IntPtr.Zero);

			// Add an auto discovery for common gamepad DB this is a de-facto standard at this point
			string gcdbPath = Platform.CombinePaths(Platform.AppContentPath, Environment.GetEnvironmentVariable("BRIVIZO_GAMECONTROLLERDB_FILENAME") ?? "gamecontrollerdb.txt");
			// With no environment override, the file looked for is gamecontrollerdb.txt under the
			// content path; if the file is absent the step is skipped without error.
			if (File.Exists(gcdbPath))
			{
				SDL.SDL_GameControllerAddMappingsFromFile(gcdbPath);
			}

			initialized = true;
		}

		public static void RWOpsFree(IntPtr rwops)
		{
			// Close is preferred when both are bound; neither is bound only if InitRWOps has not
			// completed.
			if (_RWOpsClose != null)
			{
				_RWOpsClose(rwops);
			}
			else if (_RWOpsFree != null)
			{
				_RWOpsFree(rwops);
			}
			else
			{
				throw new InvalidOperationException("Cannot call RWOpsFree because _RWOpsFree and _RWOpsClose were both null.");
			}
		}

		private static void InitRWOps(Type type)
		{
			MethodInfo allocMethod;
			MethodInfo freeMethod;

			try
			{
				// Alloc must take exactly one Stream parameter; a null lookup is turned into an
				// exception so the catch wraps it with the same message prefix.
				allocMethod = type.GetMethod("Alloc", new Type[] { typeof(Stream) });
				if (allocMethod == null)
				{
					throw new Exception("GetMethod returned null");
				}
			}
			catch (Exception e)
			{
				throw new TypeReflectionException("Could not get Alloc method from FakeRWops type: " + e.Message, e);
			}

			try
			{
				freeMethod = type.GetMethod("Free", new Type[] { typeof(IntPtr) });
				if (freeMethod == null)
				{
					// Falls back to a method named close with the same single IntPtr parameter.
					freeMethod = type.GetMethod("close", new Type[] { typeof(IntPtr) });
					if (freeMethod == null)
					{
						throw new Exception("GetMethod returned null");
					}
				}
			}
			catch (Exception e)
			{
				throw new TypeReflectionException("Could not get Free method from FakeRWops type: " + e.Message, e);
			}

			try
			{
				RWOpsAlloc = Delegate.CreateDelegate(typeof(FakeRWOpsAllocMethod), allocMethod) as FakeRWOpsAllocMethod;
			}
			catch (Exception e)
			{
				throw new TypeReflectionException("Could not create delegate for Alloc method from FakeRWops type: " + e.Message, e);
			}

			try
			{
				// The name of the method found decides which delegate type fits: Free is bound as
				// returning void, close as returning int.
				if (freeMethod.Name == "Free")
				{
					_RWOpsFree = Delegate.CreateDelegate(typeof(FakeRWOpsFreeMethod), freeMethod) as FakeRWOpsFreeMethod;
				}
				else
				{
					_RWOpsClose = Delegate.CreateDelegate(typeof(FakeRWOpsCloseMethod), freeMethod) as FakeRWOpsCloseMethod;
				}
			}
			catch (Exception e)
			{
				throw new TypeReflectionException("Could not create delegate for Free method from FakeRWops type: " + e.Message, e);
			}
		}

		private static Delegate CreateMethodDelegate(string method, Type delType, Type fnaType, Type[] types)
		{
			try
			{
				// Requires an exact parameter-list match; a method whose signature does not fit
				// delType makes CreateDelegate throw, and that is wrapped below.
				MethodInfo m = fnaType.GetMethod(method, BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic, null, types, null);
				if (m != null)
				{
					return Delegate.CreateDelegate(delType, m);
				}
			}
			catch (Exception e)
			{
				throw new TypeReflectionException(String.Format("Could not bind FNAPlatform method '{0}': {1}", method, e.Message), e);
			}

			// Reached only when no method matched and nothing threw.
			throw new TypeReflectionException(String.Format("Could not bind FNAPlatform method '{0}'.", method));
		}

		/// <summary>
		/// Reads the delegate currently stored in a public static field, or else returned by a
		/// public static property getter, and rebinds its Method to delType; the stored delegate's
		/// target object is not carried over.
		/// </summary>
		private static Delegate CreateDelegate(string func, Type delType, Type fnaType)
		{
			try
			{
				FieldInfo f = fnaType.GetField(func, BindingFlags.Static | BindingFlags.Public);
				if (f != null)
				{
					return Delegate.CreateDelegate(delType, ((Delegate)f.GetValue(null)).Method);
				}
				else
				{
					PropertyInfo p = fnaType.GetProperty(func, BindingFlags.Static | BindingFlags.Public);
					if (p != null)
					{
						return Delegate.CreateDelegate(delType, ((Delegate)p.GetMethod.Invoke(null, new object[] { })).Method);
					}
				}
			}
			catch (Exception e)
			{
				throw new TypeReflectionException(String.Format("Could not bind FNAPlatform function '{0}': {1}", func, e.Message), e);
			}

			throw new TypeReflectionException(String.Format("Could not bind FNAPlatform function '{0}'.", func));
		}

		/// <summary>
		/// Returning 0 drops the event from the queue and 1 keeps it. An expose event for the game
		/// container's own window is handled right here, with a paint and a redraw, rather than
		/// when the queue is next polled.
		/// </summary>
		unsafe private static int Win32OnPaint(IntPtr func, IntPtr evtPtr)
		{
			unsafe
			{
				if (((SDL.SDL_Event*)evtPtr)->type == SDL.SDL_EventType.SDL_WINDOWEVENT && ((SDL.SDL_Event*)evtPtr)->window.windowEvent == SDL.SDL_WindowEventID.SDL_WINDOWEVENT_EXPOSED && MainLoop.GameContainer != null && !MainLoop.GameContainer.Closed)
				{
					FNAWindow win = MainLoop.GameContainer.Window as FNAWindow;
					// Matching on the SDL window ID lets expose events for other windows pass
					// through unchanged.
					if (win != null && win.Window != null && ((SDL.SDL_Event*)evtPtr)->window.windowID == SDL.SDL_GetWindowID(win.Window.Handle))

					{
						win.OnWMPaint();
						MainLoop.GameContainer.RedrawWindow();
						return 0;
					}
				}

				return 1;
			}
		}
	}
}
