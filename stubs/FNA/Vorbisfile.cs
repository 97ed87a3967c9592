// Stand-in for the Vorbisfile binding that ships with FNA: the members the Brivizo framework calls,
// as P/Invoke to Debian's libvorbisfile.so.3 (real decoding). Struct layouts follow
// /usr/include/vorbis/codec.h and vorbisfile.h (C long is 64 bits on Linux, hence IntPtr).
using System;
using System.Runtime.InteropServices;

/// <summary>
/// Ogg Vorbis decoding through libvorbisfile. A handle (vf) is an unmanaged OggVorbis_File that
/// ov_fopen / ov_open_callbacks allocate and ov_clear frees.
/// </summary>
public static class Vorbisfile
{
    private const string nativeLibName = "libvorbisfile.so.3";

    /// <summary>
    /// sizeof(OggVorbis_File) is 944 bytes on 64-bit Linux; the block is a little larger to be safe
    /// with other builds of the library.
    /// </summary>
    private const int sizeOfOggVorbisFile = 1024;

    /// <summary>
    /// Origin of a seek_func call (the C SEEK_* values).
    /// </summary>
    public enum SeekWhence : int
    {
        SEEK_SET = 0,
        SEEK_CUR = 1,
        SEEK_END = 2
    }

    /// <summary>
    /// size_t read_func(void *ptr, size_t size, size_t nmemb, void *datasource).
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate IntPtr read_func(IntPtr ptr, IntPtr size, IntPtr nmemb, IntPtr datasource);

    /// <summary>
    /// int seek_func(void *datasource, ogg_int64_t offset, int whence).
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate int seek_func(IntPtr datasource, long offset, SeekWhence whence);

    /// <summary>
    /// int close_func(void *datasource).
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate int close_func(IntPtr datasource);

    /// <summary>
    /// long tell_func(void *datasource).
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate IntPtr tell_func(IntPtr datasource);

    /// <summary>
    /// The I/O callbacks of ov_open_callbacks. The caller keeps the delegates alive while the
    /// handle is open.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct ov_callbacks
    {
        public read_func read_func;
        public seek_func seek_func;
        public close_func close_func;
        public tell_func tell_func;
    }

    /// <summary>
    /// The stream parameters (vorbis_info).
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct vorbis_info
    {
        public int version;
        public int channels;
        public IntPtr rate;
        public IntPtr bitrate_upper;
        public IntPtr bitrate_nominal;
        public IntPtr bitrate_lower;
        public IntPtr bitrate_window;
        public IntPtr codec_setup;
    }

    /// <summary>
    /// Opens a file. vf is always allocated (free it with ov_clear); returns 0 or a negative OV_ error.
    /// </summary>
    public static int ov_fopen(string path, out IntPtr vf)
    {
        vf = AllocVorbisFile();
        return INTERNAL_ov_fopen(path, vf);
    }

    /// <summary>
    /// Opens a stream read through the callbacks. vf is always allocated (free it with ov_clear);
    /// returns 0 or a negative OV_ error.
    /// </summary>
    public static int ov_open_callbacks(IntPtr datasource, out IntPtr vf, IntPtr initial, IntPtr ibytes, ov_callbacks callbacks)
    {
        vf = AllocVorbisFile();
        return INTERNAL_ov_open_callbacks(datasource, vf, initial, ibytes, callbacks);
    }

    /// <summary>
    /// The parameters of logical stream link (-1 for the current one).
    /// </summary>
    public static vorbis_info ov_info(IntPtr vf, int link)
    {
        IntPtr info = INTERNAL_ov_info(vf, link);
        if (info == IntPtr.Zero)
        {
            throw new InvalidOperationException("ov_info: the Vorbis file is not open.");
        }
        return Marshal.PtrToStructure<vorbis_info>(info);
    }

    /// <summary>
    /// Total play time in seconds of link i (-1 for the whole file), or a negative OV_ error.
    /// </summary>
    [DllImport(nativeLibName, CallingConvention = CallingConvention.Cdecl)]
    public static extern double ov_time_total(IntPtr vf, int i);

    /// <summary>
    /// Decodes up to length bytes of PCM into buffer. Returns the bytes written, 0 at the end of
    /// the stream, or a negative OV_ error.
    /// </summary>
    [DllImport(nativeLibName, CallingConvention = CallingConvention.Cdecl)]
    public static extern IntPtr ov_read(IntPtr vf, IntPtr buffer, int length, int bigendianp, int word, int sgned, out int current_section);

    /// <summary>
    /// Seeks to a time in seconds. Returns 0 or a negative OV_ error.
    /// </summary>
    [DllImport(nativeLibName, CallingConvention = CallingConvention.Cdecl)]
    public static extern int ov_time_seek(IntPtr vf, double s);

    /// <summary>
    /// Closes the stream, frees the handle and sets vf to zero.
    /// </summary>
    public static void ov_clear(ref IntPtr vf)
    {
        INTERNAL_ov_clear(vf);
        Marshal.FreeHGlobal(vf);
        vf = IntPtr.Zero;
    }

    private static IntPtr AllocVorbisFile()
    {
        IntPtr vf = Marshal.AllocHGlobal(sizeOfOggVorbisFile);
        unsafe
        {
            new Span<byte>((void*)vf, sizeOfOggVorbisFile).Clear();
        }
        return vf;
    }

    [DllImport(nativeLibName, EntryPoint = "ov_fopen", CallingConvention = CallingConvention.Cdecl)]
    private static extern int INTERNAL_ov_fopen([MarshalAs(UnmanagedType.LPUTF8Str)] string path, IntPtr vf);

    [DllImport(nativeLibName, EntryPoint = "ov_open_callbacks", CallingConvention = CallingConvention.Cdecl)]
    private static extern int INTERNAL_ov_open_callbacks(IntPtr datasource, IntPtr vf, IntPtr initial, IntPtr ibytes, ov_callbacks callbacks);

    [DllImport(nativeLibName, EntryPoint = "ov_info", CallingConvention = CallingConvention.Cdecl)]
    private static extern IntPtr INTERNAL_ov_info(IntPtr vf, int link);

    [DllImport(nativeLibName, EntryPoint = "ov_clear", CallingConvention = CallingConvention.Cdecl)]
    private static extern int INTERNAL_ov_clear(IntPtr vf);
}
