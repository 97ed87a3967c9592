using System;
using Interop = System.Runtime.InteropServices;

namespace Brivizo.SafeMarshal
{
    /// <summary>
    /// The unmanaged-memory calls the framework makes, forwarded to <see cref="Interop.Marshal"/>.
    /// </summary>
    public static class Marshal
    {
        /// <summary>Allocates unmanaged memory.</summary>
        public static IntPtr AllocHGlobal(int size) => Interop.Marshal.AllocHGlobal(size);

        /// <summary>Frees memory from <see cref="AllocHGlobal"/>.</summary>
        public static void FreeHGlobal(IntPtr pointer) => Interop.Marshal.FreeHGlobal(pointer);

        /// <summary>The unmanaged size of a structure.</summary>
        public static int SizeOf<T>(T structure) => Interop.Marshal.SizeOf(structure);

        /// <summary>Copies a structure into unmanaged memory.</summary>
        public static void StructureToPtr<T>(T structure, IntPtr pointer, bool deleteOld) => Interop.Marshal.StructureToPtr(structure, pointer, deleteOld);

        /// <summary>Wraps a native function pointer in a delegate of the given type.</summary>
        public static Delegate GetDelegateForFunctionPointer(IntPtr pointer, Type type) => Interop.Marshal.GetDelegateForFunctionPointer(pointer, type);

        /// <summary>Copies bytes from unmanaged memory into an array.</summary>
        public static void Copy(IntPtr source, byte[] destination, int startIndex, int length) => Interop.Marshal.Copy(source, destination, startIndex, length);

        /// <summary>Copies bytes from an array into unmanaged memory.</summary>
        public static void Copy(byte[] source, int startIndex, IntPtr destination, int length) => Interop.Marshal.Copy(source, startIndex, destination, length);
    }
}
