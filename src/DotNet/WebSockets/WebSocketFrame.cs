using Brivizo.Text;
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Brivizo.DotNet.WebSockets
{
    /// <summary>
    /// Websocket frame, efficiently handles multipart incomplete frames.
    /// </summary>
    public class WebSocketFrame
    {
        /// <summary>
        /// Holds the 4 mask bytes; a received frame copies its key here and a created masked frame
        /// replaces the array with a fresh key.
        /// </summary>
        private byte[] maskBytes = new byte[4];

        /// <summary>
        /// Receive buffer shared across frames; it can hold the tail of this frame plus the start
        /// of following frames.
        /// </summary>
        private byte[] frameData;
        /// <summary>
        /// Count of valid bytes in frameData, which can run past the end of the current frame.
        /// </summary>
        private int offset;
        private int maxSize;
        private byte? header;
        private byte? lenDesc;
        private int? payloadLength;
        /// <summary>
        /// Total frame size, header plus payload; stays 0 until the payload length is known, which
        /// keeps the completion check off.
        /// </summary>
        private int length;
        private bool fin;
        private OpCode opCode;
        private bool masked;
        private bool hasMask;
        private int lengthBytes;
        private int payloadStart;
        private int maskStart;
        private bool completed;

        public const Byte FinMask = 0x80;
        public const Byte RSV1Mask = 0x40;
        public const Byte RSV2Mask = 0x20;
        public const Byte RSV3Mask = 0x10;
        public const Byte OpCodeMask = 0x0F;
        public const Byte ControlCodeMask = 0x08;
        public const Byte MaskedMask = 0x80;
        public const Byte LengthMask = 0x7F;

        /// <summary>
        /// Gets the current raw buffered data, or null if blank.
        /// </summary>
        public byte[] BufferedData { get { return frameData; } }

        /// <summary>
        /// Gets the masking bytes that were applied to this frame.
        /// </summary>
        public byte[] MaskBytes { get { return maskBytes; } }

        /// <summary>
        /// Gets if this frame has been completed.
        /// </summary>
        public bool Completed { get { return completed; } }

        /// <summary>
        /// Gets if this frame is the final frame.
        /// </summary>
        public bool FinalFrame { get { return fin; } }

        /// <summary>
        /// Gets the opcode for this frame.
        /// </summary>
        public OpCode OpCode { get { return opCode; } }

        /// <summary>
        /// Gets the length of the frame's payload data. (Exclusive of the mask bytes)
        /// </summary>
        public int Length { get { return payloadLength.Value; } }

        /// <summary>
        /// Gets if this frame was masked.
        /// </summary>
        public bool Masked { get { return masked; } }

        /// <summary>
        /// Gets if this frame is a control frame, only allowed to have up to 125 bytes of payload.
        /// </summary>
        public bool IsControl { get { return ((opCode & OpCode.Close) != 0); } }

        /// <summary>
        /// Masks come from this cryptographic source, not from the Random property.
        /// </summary>
        private static readonly RandomNumberGenerator maskGenerator = RandomNumberGenerator.Create();
        private static Random random;
        /// <summary>
        /// Gets or sets the general-purpose random number generator. New masks are drawn from a cryptographic random source.
        /// </summary>
        public static Random Random
        {
            get { return random; }
            set
            {
                random = value;
            }
        }
        static WebSocketFrame()
        {
            Random = new Random();
        }

        /// <summary>
        /// Gets the next masking bytes. Because each message byte must by masked or unmasked against the same repeated 4 bytes,
        /// this can also be used to move the start of the unmask to an arbitrary point. The mask repeats with period 4.
        /// </summary>
        /// <returns>4 bytes of masking data.</returns>
        public static byte[] GetMaskingBytes()
        {
            // Each call returns a new 4-byte key, so every masked frame gets its own mask.
            byte[] dest = new byte[4];
            maskGenerator.GetBytes(dest);
            return dest;
        }

        /// <summary>
        /// Creates a new websocket frame.
        /// </summary>
        /// <param name="fin">True if this is the last frame of the message.</param>
        /// <param name="opCode">The OpCode for this frame (indicates what kind of message the frame is more or less)</param>
        /// <param name="masked">True if the message is masked, false otherwise. Client frames (what you send to the server)
        /// must be masked. Server frames(what you receive from the server)should *NOT* be masked.</param>
        /// <param name="payload">The payload (can be 0-length byte[], but not null) for the frame.
        /// The payload must be 125 bytes or fewer if it is a control function.</param>
        public static void Create(bool fin, OpCode opCode, bool masked, byte[] payload, WebSocketFrame frame)
        {
            // 2 bytes for the header and the base length byte; extended length and mask bytes are
            // added below.
            int length = 2 + payload.Length;
            frame.opCode = opCode;
            frame.fin = fin;
            frame.header = (byte)opCode;
            // Only the low 4 bits carry the opcode, so RSV bits are always written as zero.
            frame.header &= OpCodeMask;
            if (fin)
                frame.header |= FinMask;
            byte[] extendedLength = null;
            // Lengths 0 to 125 fit in the 7-bit field; 126 and 127 are markers for a 2- or 8-byte
            // big-endian length.
            if (payload.Length < 126)
                frame.lenDesc = (byte)payload.Length;
            else if (payload.Length <= 65535)
            {
                frame.lenDesc = 126;
                // For example, a 300-byte payload gives 126 followed by the bytes 0x01 0x2C.
                extendedLength = BinConverter.GetBytes((UInt16)payload.Length, Endian.Big);
            }
            else
            {
                frame.lenDesc = 127;
                extendedLength = BinConverter.GetBytes((long)payload.Length, Endian.Big);
            }
            if (extendedLength != null)
                length += extendedLength.Length;
            if (masked)
            {
                // The mask flag shares the second byte with the 7-bit length, so it is ORed in
                // after the length is chosen.
                frame.lenDesc |= MaskedMask;
                frame.masked = masked;
                frame.maskBytes = GetMaskingBytes();
                length += 4;
            }

            var raw = new byte[length];
            raw[0] = frame.header.Value;
            raw[1] = frame.lenDesc.Value;
            int curOffset = 2;
            if (extendedLength != null)
            {
                for (int i = 0; i < extendedLength.Length; ++i)
                {
                    raw[curOffset++] = extendedLength[i];
                }
            }
            if (masked)
            {
                for (int i = 0; i < 4; ++i)
                {
                    raw[curOffset++] = frame.maskBytes[i];
                }
                // The payload is XORed into raw while copying, so the caller's payload array is
                // left unmasked.
                MaskData(payload, 0, raw, curOffset, payload.Length, frame.maskBytes);
            }
            else
            {
                Buffer.BlockCopy(payload, 0, raw, curOffset, payload.Length);
            }

            frame.payloadLength = payload.Length;
            frame.frameData = raw;
            frame.completed = true;
        }
        /// <summary>
        /// Builds a complete, ready-to-send frame; frameData is then the exact wire bytes.
        /// </summary>
        public static WebSocketFrame Create(bool fin, OpCode opCode, bool masked, byte[] payload)
        {
            var ret = new WebSocketFrame();
            Create(fin, opCode, masked, payload, ret);
            return ret;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="WebSocketFrame"/> class.
        /// </summary>
        public WebSocketFrame()
        {

        }
        /// <summary>
        /// maxSize caps the receive buffer; 0 or less means the buffer can grow without limit.
        /// </summary>
        public WebSocketFrame(int maxSize)
        {
            this.maxSize = maxSize;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="WebSocketFrame"/> class.
        /// </summary>
        /// <param name="fin">True if this is the last frame of the message.</param>
        /// <param name="opCode">The OpCode for this frame (indicates what kind of message the frame is more or less)</param>
        /// <param name="masked">True if the message is masked, false otherwise. Client frames (what you send to the server)
        /// must be masked. Server frames(what you receive from the server)should *NOT* be masked.</param>
        /// <param name="payload">The payload (can be 0-length byte[], but not null) for the frame.
        /// The payload must be 125 bytes or fewer if it is a control function.</param>
        public WebSocketFrame(bool fin, OpCode opCode, bool masked, byte[] payload)
        {
            Create(fin, opCode, masked, payload, this);
        }

        /// <summary>
        /// Starts a new websocket frame, discards the previous frame data, and keeps any left-over data for the next frame.
        /// </summary>
        public void StartFrame()
        {
            // Bytes past the end of the finished frame belong to the next frame and are moved to
            // the front of the buffer.
            if (offset > 0)
            {
                // This shift needs length to be the size of the frame just completed, so only call
                // this after Completed is true.
                Buffer.BlockCopy(frameData, length, frameData, 0, offset - length);
                offset -= length;
            }
            else
            {
                offset = 0;
            }
            length = 0;
            header = null;
            lenDesc = null;
            payloadLength = null;
            hasMask = false;
            completed = false;
            // Leftover bytes may already hold a whole frame, so parsing restarts at once and
            // Completed can be true on return.
            if (offset > 0)
            {
                ProcessData();
            }
        }

        /// <summary>
        /// Adds data to this frame. Handles building of the frame and possible multi-fragment delivery.
        /// </summary>
        /// <param name="data">Data bytes.</param>
        /// <param name="index">Where to read from.</param>
        /// <param name="size">How many bytes to read.</param>
        public void AddData(byte[] data, int index = 0, int size = -1)
        {
            if (frameData == null)
            {
                // First receive allocates 8191 bytes; the loop below doubles it as needed.
                frameData = new byte[1024 * 8 - 1];
            }
            if (size < 0)
                size = data.Length;
            // Doubling repeats until the new data fits; with maxSize set, the buffer never grows
            // past it, and a request that would exceed it throws before any copy.
            while (offset + size > frameData.Length)
            {
                if (maxSize > 0)
                {
                    if(offset + size > maxSize)
                    {
                        throw new InvalidFrameException("Maximum frame size exceeded");
                    }
                    Resize(Math.Min(maxSize, frameData.Length * 2));
                }
                else
                {
                    Resize(frameData.Length * 2);
                }
            }
            Buffer.BlockCopy(data, index, frameData, offset, size);
            offset += size;
            // Parsing is incremental: each step below runs only once enough bytes have arrived, so
            // a header split across reads is fine.
            ProcessData();
        }

        /// <summary>
        /// Processes any new data in the buffer and starts to update the frame state.
        /// </summary>
        protected void ProcessData()
        {
            if (!header.HasValue && offset > 0)
            {
                header = frameData[0];
                fin = (header.Value & FinMask) != 0;
                int opCodeInt = header.Value & OpCodeMask;
                // An opcode outside the enum makes the whole frame invalid, even before its length
                // is known.
                if (Enum.IsDefined(typeof(OpCode), opCodeInt))
                {
                    opCode = (OpCode)opCodeInt;
                }
                else
                {
                    throw new InvalidFrameException("Invalid opcode " + opCodeInt);
                }
            }
            if (!lenDesc.HasValue && offset > 1)
            {
                lenDesc = frameData[1];
                // Bit 7 is the mask flag and the low 7 bits are the length or the 126/127 marker.
                var len = (lenDesc.Value & LengthMask);
                masked = (lenDesc.Value & MaskedMask) != 0;
                if (len == 126)
                {
                    lengthBytes = 2;
                    maskStart = 2 + lengthBytes;
                }
                else if (len == 127)
                {
                    lengthBytes = 8;
                    maskStart = 2 + lengthBytes;
                }
                else
                {
                    lengthBytes = 0;
                    payloadLength = len;
                    maskStart = 2;
                }
                // The payload starts after the optional extended length and, when masked, the
                // 4-byte key.
                payloadStart = masked ? maskStart + 4 : maskStart;
                // For short frames the total size is known as soon as the second byte arrives.
                if (lengthBytes == 0)
                {
                    length = payloadLength.Value + payloadStart;
                }
            }
            // Waits until the whole 2- or 8-byte extended length is buffered; for example, with
            // lengthBytes 2 this needs offset of at least 4.
            if (!payloadLength.HasValue && offset > 1 + lengthBytes)
            {
                if (lengthBytes == 2)
                {
                    payloadLength = BinConverter.ToUInt16(frameData, 2, Endian.Big);
                }
                else
                {
                    var len = BinConverter.ToUInt64(frameData, 2, Endian.Big);
                    // Buffers are int-indexed, so a 64-bit length over int.MaxValue cannot be held
                    // and is rejected.
                    if(len > int.MaxValue)
                    {
                        throw new InvalidFrameException("Maximum theoretical length exceeded " + len);
                    }
                    payloadLength = (int)len;
                }
                length = payloadLength.Value + payloadStart;
            }
            if (!hasMask && masked && offset > maskStart + 3)
            {
                Buffer.BlockCopy(frameData, maskStart, maskBytes, 0, 4);
                hasMask = true;
            }
            // Unmasking runs in place, exactly once, when the last payload byte arrives; later
            // reads see plain data.
            if (length > 0 && offset >= length)
            {
                completed = true;
                if (masked)
                {
                    // Here length is the end index (exclusive) of the frame, which matches what
                    // MaskData expects.
                    MaskData(frameData, payloadStart, length, maskBytes);
                }
            }
        }

        private void Resize(int size)
        {
            byte[] frameData = new byte[size];
            // Copies the whole old buffer, since the valid region is bounded by offset, not by any
            // parsed length.
            Buffer.BlockCopy(this.frameData, 0, frameData, 0, this.frameData.Length);
            this.frameData = frameData;
        }

        /// <summary>
        /// Copies the raw payload data (not including masking bytes) into a new array
        /// </summary>
        /// <returns>The raw payload data.</returns>
        public byte[] CopyData()
        {
            // Only valid once payloadLength is known; before that .Value throws.
            var ret = new byte[payloadLength.Value];
            Buffer.BlockCopy(frameData, payloadStart, ret, 0, ret.Length);
            return ret;
        }

        /// <summary>
        /// Copies the payload data into an existing buffer.
        /// The destination must be large enough to hold the payload data at the specified offset.
        /// </summary>
        /// <param name="dest">The destination byte buffer.</param>
        /// <param name="offset">The offset into the destination buffer to begin writing.</param>
        public void CopyInto(byte[] dest, int offset)
        {
            Buffer.BlockCopy(frameData, payloadStart, dest, offset, payloadLength.Value);
        }
        public override string ToString()
        {
            if (!completed)
            {
                return "[" + typeof(WebSocketFrame).Name + "]";
            }
            return String.Format("[{0}: Length: {1}, OpCode: {2}, Fin: {3}, Masked: {4}]", typeof(WebSocketFrame).Name, payloadLength.Value, opCode, fin, masked);
        }

        /// <summary>
        /// Masks the data bytes against the specified mask, starting with the first element at index startIndex, and continuing up to index length. This operation is symetric.
        /// </summary>
        /// <param name="data">The data bytes to mask or unmask.</param>
        /// <param name="startIndex">The starting position to read and write to.</param>
        /// <param name="length">The end position (exclusive) to read and write to.</param>
        /// <param name="maskBytes">The mask bytes. Must be exactly length 4.</param>
        public static void MaskData(byte[] data, int startIndex, int length, byte[] maskBytes)
        {
            // The mask must be exactly 4 bytes, because the index into it wraps with j % 4.
            if (maskBytes.Length != 4L)
            {
                throw new InvalidFrameException("Unexpected masking bytes length " + maskBytes.Length);
            }
            // j counts from the payload start, so the mask lines up with the first payload byte,
            // not with the buffer start.
            for (int i = startIndex, j = 0; i < length; ++i, ++j)
            {
                data[i] = (byte)(data[i] ^ maskBytes[j % 4]);
            }
        }
        /// <summary>
        /// Copying version: it reads src and writes dest, leaving the source untouched; length here
        /// is a byte count, not an end index.
        /// </summary>
        public static void MaskData(byte[] srcData, int srcIndex, byte[] destData, int destIndex, int length, byte[] maskBytes)
        {
            if (maskBytes.Length != 4L)
            {
                throw new InvalidFrameException("Unexpected masking bytes length " + maskBytes.Length);
            }
            for (int i = 0; i < length; ++i, ++srcIndex, ++destIndex)
            {
                destData[destIndex] = (byte)(srcData[srcIndex] ^ maskBytes[i % 4]);
            }
        }
    }
}
