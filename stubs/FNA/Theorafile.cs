// Stand-in for the Theorafile binding that ships with FNA: the tf_* members the Brivizo framework
// calls (src/Video/TheoraPlayer.cs), written as an Ogg demuxer with Theora and Vorbis decoding over
// Debian's libogg.so.0, libtheoradec.so.1 and libvorbis.so.0. Struct layouts follow
// /usr/include/ogg/ogg.h, /usr/include/theora/codec.h and /usr/include/vorbis/codec.h
// (C long is 64 bits on Linux, hence nint).
using System;
using System.IO;
using System.Runtime.InteropServices;

/// <summary>
/// Ogg Theora video files. A handle (file) comes from tf_fopen and is released by tf_close.
/// </summary>
public static unsafe class Theorafile
{
    /// <summary>
    /// Decodes an Ogg file holding a Theora video stream, a Vorbis audio stream or both, through
    /// the native libogg, libtheoradec and libvorbis. tf_fopen wraps an OggTheoraFile in a GCHandle
    /// whose IntPtr is the handle the other tf_* calls turn back into that object, so a handle is
    /// valid only from tf_fopen until tf_close frees it. Open allocates the unmanaged NativeState,
    /// finds the streams from the first pages, reads three header packets for each and starts the
    /// decoders; Close frees that native state, and tf_reset rewinds the file between the two.
    /// Video and audio reads share ReadPage, which feeds each new page to both streams.
    /// </summary>
    private const string oggLib = "libogg.so.0";
    private const string theoraLib = "libtheoradec.so.1";
    private const string vorbisLib = "libvorbis.so.0";

    private const int TH_DUPFRAME = 1;
    private const int TH_PF_420 = 0;
    private const int TH_PF_444 = 3;

    #region tf_* API

    /// <summary>
    /// Opens an Ogg file and reads the headers of its first Theora and first Vorbis stream.
    /// Returns 0 and a handle, or a negative value (and a zero handle) on failure.
    /// </summary>
    public static int tf_fopen(string fname, out IntPtr file)
    {
        file = IntPtr.Zero;
        FileStream stream;
        try
        {
            stream = new FileStream(fname, FileMode.Open, FileAccess.Read);
        }
        catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
        {
            return -1;
        }

        OggTheoraFile f = new OggTheoraFile(stream);
        int result = f.Open();
        if (result < 0)
        {
            f.Close();
            stream.Dispose();
            return result;
        }
        file = GCHandle.ToIntPtr(GCHandle.Alloc(f));
        return 0;
    }

    /// <summary>
    /// Closes the file and sets the handle to zero. A zero handle is left alone.
    /// </summary>
    public static void tf_close(ref IntPtr file)
    {
        if (file == IntPtr.Zero)
        {
            return;
        }
        GCHandle handle = GCHandle.FromIntPtr(file);
        OggTheoraFile f = (OggTheoraFile)handle.Target;
        f.Close();
        f.Stream.Dispose();
        handle.Free();
        file = IntPtr.Zero;
    }

    /// <summary>
    /// 1 if the file has a Theora stream, else 0.
    /// </summary>
    public static int tf_hasvideo(IntPtr file)
    {
        return Get(file).TheoraHeaders > 0 ? 1 : 0;
    }

    /// <summary>
    /// 1 if the file has a Vorbis stream, else 0.
    /// </summary>
    public static int tf_hasaudio(IntPtr file)
    {
        return Get(file).VorbisHeaders > 0 ? 1 : 0;
    }

    /// <summary>
    /// Size of the displayed picture and frames per second.
    /// </summary>
    public static void tf_videoinfo(IntPtr file, out int width, out int height, out double fps)
    {
        th_info* info = &Get(file).State->tinfo;
        width = (int)info->pic_width;
        height = (int)info->pic_height;
        fps = info->fps_denominator != 0 ? info->fps_numerator / (double)info->fps_denominator : 0.0;
    }

    /// <summary>
    /// Channel count and sample rate of the audio.
    /// </summary>
    public static void tf_audioinfo(IntPtr file, out int channels, out int samplerate)
    {
        vorbis_info* info = &Get(file).State->vinfo;
        channels = info->channels;
        samplerate = (int)info->rate;
    }

    /// <summary>
    /// 1 once the whole file has been read and every video frame decoded, else 0.
    /// </summary>
    public static int tf_eos(IntPtr file)
    {
        OggTheoraFile f = Get(file);
        if (!f.EndOfFile)
        {
            return 0;
        }
        if (f.TheoraHeaders > 0 && ogg_stream_packetpeek(&f.State->tstream, null) != 0)
        {
            return 0;
        }
        return 1;
    }

    /// <summary>
    /// Goes back to the start of the file (decoders restarted).
    /// </summary>
    public static void tf_reset(IntPtr file)
    {
        OggTheoraFile f = Get(file);
        f.Close();
        f.Stream.Seek(0, SeekOrigin.Begin);
        f.Open();
    }

    /// <summary>
    /// Decodes the next numframes frames and writes the last one to buffer as planes back to back:
    /// Y (width x height), then Cb and Cr at the chroma size of the pixel format (width/2 x height/2
    /// for 4:2:0). Returns 1 if a frame was decoded, 0 if the video has no more frames.
    /// </summary>
    public static int tf_readvideo(IntPtr file, IntPtr buffer, int numframes)
    {
        OggTheoraFile f = Get(file);
        NativeState* s = f.State;
        int frames = 0;
        long granulepos;
        while (frames < numframes)
        {
            if (ogg_stream_packetout(&s->tstream, &s->packet) > 0)
            {
                int r = th_decode_packetin(s->tdec, &s->packet, &granulepos);
                if (r == 0 || r == TH_DUPFRAME)
                {
                    frames += 1;
                }
            }
            else if (!f.ReadPage())
            {
                break;
            }
        }
        if (frames == 0)
        {
            return 0;
        }

        th_img_plane* planes = &s->ycbcr0;
        th_decode_ycbcr_out(s->tdec, planes);
        th_info* info = &s->tinfo;
        int xdec = info->pixel_fmt == TH_PF_444 ? 0 : 1;
        int ydec = info->pixel_fmt == TH_PF_420 ? 1 : 0;
        byte* dst = (byte*)buffer;
        for (int p = 0; p < 3; p += 1)
        {
            int x = (int)info->pic_x >> (p == 0 ? 0 : xdec);
            int y = (int)info->pic_y >> (p == 0 ? 0 : ydec);
            int w = (int)info->pic_width >> (p == 0 ? 0 : xdec);
            int h = (int)info->pic_height >> (p == 0 ? 0 : ydec);
            for (int row = 0; row < h; row += 1)
            {
                byte* src = planes[p].data + (long)(y + row) * planes[p].stride + x;
                Buffer.MemoryCopy(src, dst, w, w);
                dst += w;
            }
        }
        return 1;
    }

    /// <summary>
    /// Decodes audio into buffer as interleaved floats, at most length of them (whole sample
    /// frames). Returns the number of floats written, 0 when there is no more audio.
    /// </summary>
    public static int tf_readaudio(IntPtr file, IntPtr buffer, int length)
    {
        OggTheoraFile f = Get(file);
        NativeState* s = f.State;
        int channels = s->vinfo.channels;
        float* dst = (float*)buffer;
        int written = 0;
        while (written + channels <= length)
        {
            float** pcm;
            int samples = vorbis_synthesis_pcmout(&s->vdsp, &pcm);
            if (samples > 0)
            {
                int frames = Math.Min(samples, (length - written) / channels);
                for (int i = 0; i < frames; i += 1)
                {
                    for (int c = 0; c < channels; c += 1)
                    {
                        dst[written++] = pcm[c][i];
                    }
                }
                vorbis_synthesis_read(&s->vdsp, frames);
            }
            else if (ogg_stream_packetout(&s->vstream, &s->packet) > 0)
            {
                if (vorbis_synthesis(&s->vblock, &s->packet) == 0)
                {
                    vorbis_synthesis_blockin(&s->vdsp, &s->vblock);
                }
            }
            else if (!f.ReadPage())
            {
                break;
            }
        }
        return written;
    }

    private static OggTheoraFile Get(IntPtr file)
    {
        return (OggTheoraFile)GCHandle.FromIntPtr(file).Target;
    }

    #endregion

    #region Demuxer

    /// <summary>
    /// The native decoder state of one open file; it lives in unmanaged memory so the libraries
    /// can keep pointers into it.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    private struct NativeState
    {
        public ogg_sync_state sync;
        public ogg_page page;
        public ogg_packet packet;
        public ogg_stream_state tstream;
        public ogg_stream_state vstream;
        public th_info tinfo;
        public th_comment tcomment;
        public IntPtr tsetup;
        public IntPtr tdec;
        public vorbis_info vinfo;
        public vorbis_comment vcomment;
        public vorbis_dsp_state vdsp;
        public vorbis_block vblock;
        public th_img_plane ycbcr0;
        public th_img_plane ycbcr1;
        public th_img_plane ycbcr2;
    }

    private sealed class OggTheoraFile
    {
        public readonly FileStream Stream;
        public NativeState* State;
        /// <summary>
        /// Header packets read of each stream (3 when complete, 0 when the stream is absent).
        /// </summary>
        public int TheoraHeaders;
        public int VorbisHeaders;
        /// <summary>
        /// Set once reading the file has returned no more data.
        /// </summary>
        public bool EndOfFile;
        private bool vorbisStarted;

        public OggTheoraFile(FileStream stream)
        {
            Stream = stream;
        }

        /// <summary>
        /// Reads the stream headers from the current file position (the start) and starts the
        /// decoders. Returns 0, or -1 if no complete Theora or Vorbis stream is found.
        /// </summary>
        public int Open()
        {
            State = (NativeState*)NativeMemory.AllocZeroed((nuint)sizeof(NativeState));
            TheoraHeaders = 0;
            VorbisHeaders = 0;
            EndOfFile = false;
            vorbisStarted = false;
            NativeState* s = State;
            ogg_sync_init(&s->sync);
            th_info_init(&s->tinfo);
            th_comment_init(&s->tcomment);
            vorbis_info_init(&s->vinfo);
            vorbis_comment_init(&s->vcomment);

            // The first pages of the file start (BOS) its logical streams; the first packet of
            // each says which codec it is.
            bool headerPagesDone = false;
            while (!headerPagesDone && BufferData() > 0)
            {
                while (ogg_sync_pageout(&s->sync, &s->page) > 0)
                {
                    if (ogg_page_bos(&s->page) == 0)
                    {
                        QueuePage();
                        headerPagesDone = true;
                        break;
                    }
                    ogg_stream_state test;
                    ogg_stream_init(&test, ogg_page_serialno(&s->page));
                    ogg_stream_pagein(&test, &s->page);
                    ogg_stream_packetout(&test, &s->packet);
                    if (TheoraHeaders == 0 && th_decode_headerin(&s->tinfo, &s->tcomment, &s->tsetup, &s->packet) >= 0)
                    {
                        s->tstream = test;
                        TheoraHeaders = 1;
                    }
                    else if (VorbisHeaders == 0 && vorbis_synthesis_headerin(&s->vinfo, &s->vcomment, &s->packet) >= 0)
                    {
                        s->vstream = test;
                        VorbisHeaders = 1;
                    }
                    else
                    {
                        ogg_stream_clear(&test);
                    }
                }
            }

            // Each codec has three header packets.
            while ((TheoraHeaders > 0 && TheoraHeaders < 3) || (VorbisHeaders > 0 && VorbisHeaders < 3))
            {
                int ret;
                while (TheoraHeaders > 0 && TheoraHeaders < 3 && (ret = ogg_stream_packetout(&s->tstream, &s->packet)) != 0)
                {
                    if (ret < 0 || th_decode_headerin(&s->tinfo, &s->tcomment, &s->tsetup, &s->packet) <= 0)
                    {
                        return -1;
                    }
                    TheoraHeaders += 1;
                }
                while (VorbisHeaders > 0 && VorbisHeaders < 3 && (ret = ogg_stream_packetout(&s->vstream, &s->packet)) != 0)
                {
                    if (ret < 0 || vorbis_synthesis_headerin(&s->vinfo, &s->vcomment, &s->packet) != 0)
                    {
                        return -1;
                    }
                    VorbisHeaders += 1;
                }
                if (ogg_sync_pageout(&s->sync, &s->page) > 0)
                {
                    QueuePage();
                }
                else if (BufferData() == 0)
                {
                    return -1;
                }
            }
            if (TheoraHeaders == 0 && VorbisHeaders == 0)
            {
                return -1;
            }

            if (TheoraHeaders > 0)
            {
                s->tdec = th_decode_alloc(&s->tinfo, s->tsetup);
            }
            if (VorbisHeaders > 0)
            {
                vorbis_synthesis_init(&s->vdsp, &s->vinfo);
                vorbis_block_init(&s->vdsp, &s->vblock);
                vorbisStarted = true;
            }
            return 0;
        }

        /// <summary>
        /// Frees the decoders and the native state (the file stays open).
        /// </summary>
        public void Close()
        {
            NativeState* s = State;
            if (s == null)
            {
                return;
            }
            if (vorbisStarted)
            {
                vorbis_block_clear(&s->vblock);
                vorbis_dsp_clear(&s->vdsp);
            }
            if (VorbisHeaders > 0)
            {
                ogg_stream_clear(&s->vstream);
            }
            if (TheoraHeaders > 0)
            {
                ogg_stream_clear(&s->tstream);
            }
            if (s->tdec != IntPtr.Zero)
            {
                th_decode_free(s->tdec);
            }
            if (s->tsetup != IntPtr.Zero)
            {
                th_setup_free(s->tsetup);
            }
            th_comment_clear(&s->tcomment);
            th_info_clear(&s->tinfo);
            vorbis_comment_clear(&s->vcomment);
            vorbis_info_clear(&s->vinfo);
            ogg_sync_clear(&s->sync);
            NativeMemory.Free(s);
            State = null;
        }

        /// <summary>
        /// Reads the next page of the file into the streams; false at the end of the file.
        /// </summary>
        public bool ReadPage()
        {
            while (ogg_sync_pageout(&State->sync, &State->page) <= 0)
            {
                if (BufferData() == 0)
                {
                    EndOfFile = true;
                    return false;
                }
            }
            QueuePage();
            return true;
        }

        /// <summary>
        /// Hands the current page to both streams; each takes only its own pages.
        /// </summary>
        private void QueuePage()
        {
            if (TheoraHeaders > 0)
            {
                ogg_stream_pagein(&State->tstream, &State->page);
            }
            if (VorbisHeaders > 0)
            {
                ogg_stream_pagein(&State->vstream, &State->page);
            }
        }

        private int BufferData()
        {
            const int size = 4096;
            byte* buffer = ogg_sync_buffer(&State->sync, size);
            int read = Stream.Read(new Span<byte>(buffer, size));
            ogg_sync_wrote(&State->sync, read);
            return read;
        }
    }

    #endregion

    #region Native structs (ogg/ogg.h, theora/codec.h, vorbis/codec.h)

    [StructLayout(LayoutKind.Sequential)]
    private struct ogg_sync_state
    {
        public byte* data;
        public int storage;
        public int fill;
        public int returned;
        public int unsynced;
        public int headerbytes;
        public int bodybytes;
    }

    [StructLayout(LayoutKind.Sequential)]
    private struct ogg_stream_state
    {
        public byte* body_data;
        public nint body_storage;
        public nint body_fill;
        public nint body_returned;
        public int* lacing_vals;
        public long* granule_vals;
        public nint lacing_storage;
        public nint lacing_fill;
        public nint lacing_packet;
        public nint lacing_returned;
        public fixed byte header[282];
        public int header_fill;
        public int e_o_s;
        public int b_o_s;
        public nint serialno;
        public nint pageno;
        public long packetno;
        public long granulepos;
    }

    [StructLayout(LayoutKind.Sequential)]
    private struct ogg_page
    {
        public byte* header;
        public nint header_len;
        public byte* body;
        public nint body_len;
    }

    [StructLayout(LayoutKind.Sequential)]
    private struct ogg_packet
    {
        public byte* packet;
        public nint bytes;
        public nint b_o_s;
        public nint e_o_s;
        public long granulepos;
        public long packetno;
    }

    [StructLayout(LayoutKind.Sequential)]
    private struct th_info
    {
        public byte version_major;
        public byte version_minor;
        public byte version_subminor;
        public uint frame_width;
        public uint frame_height;
        public uint pic_width;
        public uint pic_height;
        public uint pic_x;
        public uint pic_y;
        public uint fps_numerator;
        public uint fps_denominator;
        public uint aspect_numerator;
        public uint aspect_denominator;
        public int colorspace;
        public int pixel_fmt;
        public int target_bitrate;
        public int quality;
        public int keyframe_granule_shift;
    }

    [StructLayout(LayoutKind.Sequential)]
    private struct th_comment
    {
        public byte** user_comments;
        public int* comment_lengths;
        public int comments;
        public byte* vendor;
    }

    [StructLayout(LayoutKind.Sequential)]
    private struct th_img_plane
    {
        public int width;
        public int height;
        public int stride;
        public byte* data;
    }

    [StructLayout(LayoutKind.Sequential)]
    private struct vorbis_info
    {
        public int version;
        public int channels;
        public nint rate;
        public nint bitrate_upper;
        public nint bitrate_nominal;
        public nint bitrate_lower;
        public nint bitrate_window;
        public void* codec_setup;
    }

    [StructLayout(LayoutKind.Sequential)]
    private struct vorbis_comment
    {
        public byte** user_comments;
        public int* comment_lengths;
        public int comments;
        public byte* vendor;
    }

    [StructLayout(LayoutKind.Sequential)]
    private struct vorbis_dsp_state
    {
        public int analysisp;
        public vorbis_info* vi;
        public float** pcm;
        public float** pcmret;
        public int pcm_storage;
        public int pcm_current;
        public int pcm_returned;
        public int preextrapolate;
        public int eofflag;
        public nint lW;
        public nint W;
        public nint nW;
        public nint centerW;
        public long granulepos;
        public long sequence;
        public long glue_bits;
        public long time_bits;
        public long floor_bits;
        public long res_bits;
        public void* backend_state;
    }

    [StructLayout(LayoutKind.Sequential)]
    private struct oggpack_buffer
    {
        public nint endbyte;
        public int endbit;
        public byte* buffer;
        public byte* ptr;
        public nint storage;
    }

    [StructLayout(LayoutKind.Sequential)]
    private struct vorbis_block
    {
        public float** pcm;
        public oggpack_buffer opb;
        public nint lW;
        public nint W;
        public nint nW;
        public int pcmend;
        public int mode;
        public int eofflag;
        public long granulepos;
        public long sequence;
        public vorbis_dsp_state* vd;
        public void* localstore;
        public nint localtop;
        public nint localalloc;
        public nint totaluse;
        public void* reap;
        public nint glue_bits;
        public nint time_bits;
        public nint floor_bits;
        public nint res_bits;
        public void* @internal;
    }

    #endregion

    #region libogg

    [DllImport(oggLib)] private static extern int ogg_sync_init(ogg_sync_state* oy);
    [DllImport(oggLib)] private static extern int ogg_sync_clear(ogg_sync_state* oy);
    [DllImport(oggLib)] private static extern byte* ogg_sync_buffer(ogg_sync_state* oy, nint size);
    [DllImport(oggLib)] private static extern int ogg_sync_wrote(ogg_sync_state* oy, nint bytes);
    [DllImport(oggLib)] private static extern int ogg_sync_pageout(ogg_sync_state* oy, ogg_page* og);
    [DllImport(oggLib)] private static extern int ogg_page_bos(ogg_page* og);
    [DllImport(oggLib)] private static extern int ogg_page_serialno(ogg_page* og);
    [DllImport(oggLib)] private static extern int ogg_stream_init(ogg_stream_state* os, int serialno);
    [DllImport(oggLib)] private static extern int ogg_stream_clear(ogg_stream_state* os);
    [DllImport(oggLib)] private static extern int ogg_stream_pagein(ogg_stream_state* os, ogg_page* og);
    [DllImport(oggLib)] private static extern int ogg_stream_packetout(ogg_stream_state* os, ogg_packet* op);
    [DllImport(oggLib)] private static extern int ogg_stream_packetpeek(ogg_stream_state* os, ogg_packet* op);

    #endregion

    #region libtheoradec

    [DllImport(theoraLib)] private static extern void th_info_init(th_info* info);
    [DllImport(theoraLib)] private static extern void th_info_clear(th_info* info);
    [DllImport(theoraLib)] private static extern void th_comment_init(th_comment* tc);
    [DllImport(theoraLib)] private static extern void th_comment_clear(th_comment* tc);
    [DllImport(theoraLib)] private static extern int th_decode_headerin(th_info* info, th_comment* tc, IntPtr* setup, ogg_packet* op);
    [DllImport(theoraLib)] private static extern IntPtr th_decode_alloc(th_info* info, IntPtr setup);
    [DllImport(theoraLib)] private static extern void th_setup_free(IntPtr setup);
    [DllImport(theoraLib)] private static extern int th_decode_packetin(IntPtr dec, ogg_packet* op, long* granpos);
    [DllImport(theoraLib)] private static extern int th_decode_ycbcr_out(IntPtr dec, th_img_plane* ycbcr);
    [DllImport(theoraLib)] private static extern void th_decode_free(IntPtr dec);

    #endregion

    #region libvorbis

    [DllImport(vorbisLib)] private static extern void vorbis_info_init(vorbis_info* vi);
    [DllImport(vorbisLib)] private static extern void vorbis_info_clear(vorbis_info* vi);
    [DllImport(vorbisLib)] private static extern void vorbis_comment_init(vorbis_comment* vc);
    [DllImport(vorbisLib)] private static extern void vorbis_comment_clear(vorbis_comment* vc);
    [DllImport(vorbisLib)] private static extern int vorbis_synthesis_headerin(vorbis_info* vi, vorbis_comment* vc, ogg_packet* op);
    [DllImport(vorbisLib)] private static extern int vorbis_synthesis_init(vorbis_dsp_state* v, vorbis_info* vi);
    [DllImport(vorbisLib)] private static extern int vorbis_block_init(vorbis_dsp_state* v, vorbis_block* vb);
    [DllImport(vorbisLib)] private static extern int vorbis_block_clear(vorbis_block* vb);
    [DllImport(vorbisLib)] private static extern void vorbis_dsp_clear(vorbis_dsp_state* v);
    [DllImport(vorbisLib)] private static extern int vorbis_synthesis(vorbis_block* vb, ogg_packet* op);
    [DllImport(vorbisLib)] private static extern int vorbis_synthesis_blockin(vorbis_dsp_state* v, vorbis_block* vb);
    [DllImport(vorbisLib)] private static extern int vorbis_synthesis_pcmout(vorbis_dsp_state* v, float*** pcm);
    [DllImport(vorbisLib)] private static extern int vorbis_synthesis_read(vorbis_dsp_state* v, int samples);

    #endregion
}
