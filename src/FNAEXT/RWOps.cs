/*
 * Wraps a native RWops handle allocated from a Stream through FNAPlatformEXT and frees it once, on
 * Dispose or finalization; FNAPlatformEXT.Init must have run first.
 */
using System;
using System.IO;

namespace Brivizo.FNAEXT
{
	public class RWOps : IDisposable
	{
		public IntPtr Pointer;
		private bool disposed;

		public RWOps(Stream stream)
		{
			Pointer = FNAPlatformEXT.RWOpsAlloc(stream);
		}

		public static implicit operator IntPtr(RWOps rwops)
		{
			return rwops.Pointer;
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
			if (disposed)
			{
				return;
			}

			FNAPlatformEXT.RWOpsFree(Pointer);

			disposed = true;
		}

		~RWOps()
		{
			Dispose(false);
		}
	}
}
