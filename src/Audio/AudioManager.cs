using System.Collections.Generic;
using System;

namespace Brivizo.Audio
{
	/// <summary>
	/// A sound manager based on an <see cref="IAudioContext"/>
	/// </summary>
	public class AudioManager : IAudioManager
	{
		private IAudioContext context;
		private List<ISoundInstance> instances;
		private double volume = 1.0;
		private int maxInstances;
		private bool disposed = false;

		private object instLock = new object();

		/// <summary>
		/// Creates a new <see cref="AudioManager"/> with the given context and maximum instances
		/// </summary>
		/// <param name="context">The context to manage</param>
		/// <param name="maxInstances">The maximum amount of instances</param>
		public AudioManager(IAudioContext context, int maxInstances = 32)
		{
			this.context = context;
			this.maxInstances = maxInstances;
			instances = new List<ISoundInstance>(this.maxInstances);
			// Registers with the context on construction, so the context's MasterVolume update and
			// CheckEnded reach this manager.
			context.AddManager(this);
		}

		/// <summary>
		/// Gets a copy of the managed instances
		/// </summary>
		/// <param name="results">A list to write the instances to</param>
		public void GetInstances(List<ISoundInstance> results)
		{
			if (results == null)
				throw new ArgumentNullException("results");
			results.Clear();
			lock (instLock)
			{
				instances.AddTo(results);
			}
		}

		/// <summary>
		/// Stops all currently managed instances
		/// </summary>
		public void StopAllInstances()
		{
			lock (instLock)
			{
				// Runs from the end, so instances that remove themselves during Stop don't shift
				// unvisited ones; Clear then drops any that stayed.
				for (int i = instances.Count - 1; i >= 0; i--)
					instances[i].Stop();
				instances.Clear();
			}
		}

		/// <summary>
		/// Removes the given instance from being managed
		/// </summary>
		/// <param name="instance">The instance to remove</param>
		public void RemoveInstance(ISoundInstance instance)
		{
			lock (instLock)
			{
				instances.Remove(instance);
			}
		}

		/// <summary>
		/// Adds a sound instance to be managed
		/// </summary>
		/// <param name="instance">The instance to add</param>
		public void AddInstance(ISoundInstance instance)
		{
			lock (instLock)
			{
				if (!instances.Contains(instance))
					instances.Add(instance);
				// Stops the oldest instances until the count is back within maxInstances; with 32,
				// the 33rd add stops instances[0]. The loop relies on Stop removing the instance
				// through RemoveInstance, and the lock is re-entrant, so that call succeeds on the
				// same thread.
				while (instances.Count > maxInstances)
					instances[0].Stop();
			}
		}

		/// <summary>
		/// Disposes this manager and all instances
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
			if (disposed)
				return;
			if (disposing)
			{
				for (int i = instances.Count - 1; i >= 0; i--)
					instances[i].Stop();
			}
			disposed = true;
		}

		~AudioManager()
		{
			Dispose(false);
		}

		/// <summary>
		/// The volume of this manager
		/// </summary>
		public double Volume
		{
			get
			{
				return volume;
			}
			set
			{
				// Clamped to [0, 1]; reassigning each instance's volume to itself re-applies it.
				volume = Calc.Clamp(value, 0.0, 1.0);
				lock (instLock)
				{
					for (int i = instances.Count - 1; i >= 0; i--)
					{
						var instance = instances[i];
						instance.Volume = instance.Volume;
					}
				}
			}
		}

		/// <summary>
		/// The audio context this manager operates in
		/// </summary>
		public IAudioContext Context
		{
			get { return context; }
		}

		public object SynchronizationObject
		{
			get { return instLock; }
		}
	}
}
