using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using Brivizo.SafeMarshal;
using SDL2;

namespace Brivizo
{
	/// <summary>
	/// Provides an easier interface for inputting events from SDL
	/// </summary>
	internal class FNAEvent : System.IDisposable, IEnumerable<FNAEvent.Event>
	{
		private static IDGenerator idGen = new IDGenerator();
		/// <summary>
		/// Lets the native callback find its instance from a plain ID, so no managed reference is
		/// handed to SDL.
		/// </summary>
		private static Dictionary<IncrementalID, FNAEvent> eventListeners = new Dictionary<IncrementalID, FNAEvent>();
		private static object eventLock = new object();

		public readonly struct Event
		{
			public readonly SDL.SDL_Event Evt;

			public Event(SDL.SDL_Event evt)
			{
				Evt = evt;
			}
		}

		public struct EventsEnumerator : IEnumerator<Event>
		{
			private ConcurrentQueue<Event> events;
			private bool done;
			private Event current;


			public EventsEnumerator(ConcurrentQueue<Event> events)
			{
				this.events = events;
				done = false;
				current = default;
			}

			public bool MoveNext()
			{
				if (done)
				{
					return false;
				}

				// Each yielded event is dequeued, so events are consumed: a second enumeration or
				// enumerator will not see them again.
				if(!events.IsEmpty && events.TryDequeue(out Event element))
				{
					current = element;
					return true;
				}

				// After the queue empties, MoveNext keeps returning false even if new events
				// arrive, until Reset.
				done = true;
				return false;
			}

			public Event Current => current;

			object IEnumerator.Current => current;

			public void Dispose()
			{
				//Never disposed since this enumerator just borrows the FNAEvent's event queue
			}

			public void Reset()
			{
				// Clears only the done flag. Events already dequeued are not restored.
				done = false;
			}
		}

		//Delegate to wrap around
		private static unsafe int DispatchEvent(System.IntPtr userdata, System.IntPtr evtPtr)
		{
			IncrementalID id = *(IncrementalID*)userdata.ToPointer();

			FNAEvent SDLEventListener;
			// The lock guards the dictionary against listeners registering or disposing at the
			// same time.
			lock(eventLock)
			{
				if(!eventListeners.TryGetValue(id, out SDLEventListener))
				{
					// An ID with no listener is ignored, which covers callbacks racing a Dispose.
					return 0;
				}
			}

			return SDLEventListener.SDLEvent(userdata, evtPtr);
		}

		/// <summary>
		/// Kept in a field so the delegate passed to SDL stays reachable and is not collected while
		/// SDL can still call it.
		/// </summary>
		private SDL.SDL_EventFilter sdlEventDelegate;
		private IncrementalID sdlUserdata;
		private System.IntPtr sdlUserdataPointer;

		private readonly SDL.SDL_EventType[] matchTypes;

		private ConcurrentQueue<Event> events;

		/// <summary>
		/// Creates an enumerator which yields all new events this frame of the given types
		/// </summary>
		/// <param name="matchTypes">The types of events this event enumerator will yield</param>
		public FNAEvent(params SDL.SDL_EventType[] matchTypes)
		{
			this.matchTypes = matchTypes;
			
			events = new ConcurrentQueue<Event>();

			sdlUserdata = idGen.GetID();
			lock(eventLock)
			{
				eventListeners[sdlUserdata] = this;
			}

			for (int i = 0; i < matchTypes.Length; i += 1)
			{
				// Enables each matched type in SDL so its events still get through.
				SDL.SDL_EventState(matchTypes[i], 1 /* SDL_ENABLE */);
			}

			// The ID is copied into unmanaged memory and SDL gets that pointer; DispatchEvent
			// reads the ID back from it.
			sdlUserdataPointer = Marshal.AllocHGlobal(Marshal.SizeOf(sdlUserdata));
			Marshal.StructureToPtr(sdlUserdata, sdlUserdataPointer, false);

			sdlEventDelegate = DispatchEvent;
			SDL.SDL_AddEventWatch(sdlEventDelegate, sdlUserdataPointer);
		}

		private unsafe int SDLEvent(System.IntPtr userdata, System.IntPtr evtPtr)
		{
			SDL.SDL_Event evt = *(SDL.SDL_Event*)evtPtr.ToPointer();

			foreach (SDL.SDL_EventType supportedType in matchTypes)
			{
				// Every entry that matches enqueues, so a type listed twice queues each event
				// twice.
				if(evt.type == supportedType)
				{
					events.Enqueue(new Event(evt));
				}
			}

			return 0; /* Unused return value */
		}

		/// <summary>
		/// Retrieve an events enumerator which yields all events of the given types which happened since the last call to GetNewEvents
		/// </summary>
		/// <returns></returns>
		public EventsEnumerator GetEnumerator()
		{
			return new EventsEnumerator(events);
		}

		IEnumerator<Event> IEnumerable<Event>.GetEnumerator()
		{
			return GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		#region IDisposable Pattern Members

		private bool disposed;

		public void Dispose()
		{
			Dispose(true);
			System.GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
			if (!disposed)
			{
				// The watch is removed before the pointer is freed, so no callback can read freed
				// memory.
				SDL.SDL_DelEventWatch(
					sdlEventDelegate,
					sdlUserdataPointer
				);

				lock(eventLock)
				{
					eventListeners.Remove(sdlUserdata);
				}

				Marshal.FreeHGlobal(sdlUserdataPointer);

				disposed = true;
			}
		}

		~FNAEvent()
		{
			// The finalizer runs the same cleanup, so the watch and unmanaged ID are released even
			// without Dispose.
			Dispose(false);
		}

		#endregion
	}
}
