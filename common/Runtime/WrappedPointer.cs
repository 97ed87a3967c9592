using System;
using System.Runtime.InteropServices;

namespace Brivizo.DotNet
{
    /// <summary>
    /// Pins an array so native code can read it through <see cref="Pointer"/> until disposed.
    /// </summary>
    public class WrappedPointer : IDisposable
    {
        GCHandle handle;

        /// <summary>
        /// Pins the array; a null array gives a null pointer.
        /// </summary>
        public WrappedPointer(Array array)
        {
            if (array != null)
            {
                handle = GCHandle.Alloc(array, GCHandleType.Pinned);
                Pointer = handle.AddrOfPinnedObject();
            }
        }

        /// <summary>
        /// The address of the first element.
        /// </summary>
        public IntPtr Pointer { get; private set; }

        /// <summary>
        /// The address of the first element.
        /// </summary>
        public static implicit operator IntPtr(WrappedPointer pointer)
        {
            return pointer.Pointer;
        }

        /// <summary>
        /// Unpins the array.
        /// </summary>
        public void Dispose()
        {
            if (handle.IsAllocated)
                handle.Free();
            Pointer = IntPtr.Zero;
        }
    }
}
