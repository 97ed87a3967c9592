using Brivizo.Text;
using System;
using System.Linq;
using System.Text;

namespace Brivizo.DotNet.WebSockets
{
    /// <summary>
    /// Handles multiframe websocket messages, assembling fragmented frames.
    /// </summary>
    public class WebSocketMessage
    {
        private bool completed;
        private OpCode opCode;
        /// <summary>
        /// One frame parser is reused for all frames, so bytes left over from one frame carry into
        /// the next.
        /// </summary>
        private WebSocketFrame frame;
        private byte[] msgData;
        private int maxSize;
        /// <summary>
        /// True while a fragmented message is still waiting for its final frame; the opcode is
        /// taken from the first fragment only.
        /// </summary>
        private bool continuedFrame;

        /// <summary>
        /// Occurs when a frame has been completed.
        /// </summary>
        public event FrameCompletedHandler OnFrameComplete;

        /// <summary>
        /// Occurs when the entire message has been completed.
        /// </summary>
        public event MessageCompletedHandler OnMessageComplete;

        /// <summary>
        /// Gets the buffered data of this message. If the message is not yet complete, provided only the buffered data about this message.
        /// </summary>
        public byte[] BufferedData { get { return msgData; } }

        /// <summary>
        /// Gets the opcode of this message.
        /// </summary>
        public OpCode OpCode { get { return opCode; } }

        /// <summary>
        /// Initializes a new instance of the <see cref="WebSocketMessage"/> class with a single complete frame.
        /// </summary>
        /// <param name="frame">The frame. Must be completed and be the final frame.</param>
        public WebSocketMessage(WebSocketFrame frame)
        {
            // Used for control frames, which always arrive whole; the payload is copied, so the
            // frame can be reused after this.
            this.completed = frame.FinalFrame;
            this.opCode = frame.OpCode;
            this.msgData = frame.CopyData();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="WebSocketMessage"/> class.
        /// </summary>
        public WebSocketMessage(int maxTotalSize = 0, int maxFrameSize = 0)
        {
            maxSize = maxTotalSize;
            // The per-frame limit goes to the frame parser; maxTotalSize limits the joined
            // message.
            frame = new WebSocketFrame(maxFrameSize);
        }
        /// <summary>
        /// Begins a new message, discarding the previous message.
        /// </summary>
        public void StartMessage()
        {
            // Must be called after a completed message, or the next data frames are appended to
            // the old payload.
            msgData = null;
            completed = false;
            continuedFrame = false;
        }

        /// <summary>
        /// Adds message data. The data may hold partial frames or more than one frame. Masked frames are unmasked.
        /// </summary>
        /// <param name="data">The raw data.</param>
        /// <param name="index">Where to begin reading.</param>
        /// <param name="size">How many bytes to read.</param>
        public void AddData(byte[] data, int index = 0, int size = -1)
        {
            if (size < 0)
            {
                size = data.Length;
            }
            frame.AddData(data, index, size);
            // One AddData call can finish several frames, so the loop drains every complete frame
            // already buffered.
            while (frame.Completed)
            {
                // Control frames may arrive between fragments of a data message; they skip msgData
                // so reassembly is not disturbed.
                if (!frame.IsControl)
                {
                    if (msgData != null)
                    {
                        // The limit is checked before allocating, for example 60 + 50 bytes
                        // against a max of 100 throws.
                        if (maxSize > 0 && frame.Length + msgData.Length > maxSize)
                        {
                            throw new InvalidFrameException("Maximum message size exceeded");
                        }
                        // Each fragment reallocates the whole message, so cost grows with the
                        // square of the fragment count.
                        byte[] newBuffer = new byte[frame.Length + msgData.Length];
                        Buffer.BlockCopy(msgData, 0, newBuffer, 0, msgData.Length);
                        frame.CopyInto(newBuffer, msgData.Length);
                        msgData = newBuffer;
                    }
                    else
                    {
                        if (maxSize > 0 && frame.Length > maxSize)
                        {
                            throw new InvalidFrameException("Maximum message size exceeded");
                        }
                        msgData = frame.CopyData();
                    }
                    if (!continuedFrame)
                    {
                        // A message cannot begin with a continuation opcode unless that frame is
                        // also final.
                        if (!frame.FinalFrame && frame.OpCode == OpCode.Continuation)
                        {
                            throw new InvalidFrameException("First frame in fragmented message must have non-zero opcode");
                        }
                        opCode = frame.OpCode;
                        continuedFrame = !frame.FinalFrame;
                    }
                    var frameComplete = OnFrameComplete;
                    if(frameComplete != null)
                    {
                        // Handlers run before StartFrame, so the frame's data is still readable
                        // inside them.
                        frameComplete(frame);
                    }
                    if (frame.FinalFrame)
                    {
                        completed = true;
                        var messageComplete = OnMessageComplete;
                        if (messageComplete != null)
                        {
                            messageComplete(this);
                        }
                    }
                }
                else
                {
                    // Control frames may not be fragmented, so FIN must be set.
                    if (!frame.FinalFrame)
                    {
                        throw new InvalidFrameException("Fragmented control frame (" + frame.OpCode + ") detected");
                    }
                    var messageComplete = OnMessageComplete;
                    if (messageComplete != null)
                    {
                        // Control frames are reported as separate messages, so a Close or Ping
                        // does not replace the data message being built.
                        messageComplete(new WebSocketMessage(frame));
                    }
                }
                frame.StartFrame(); // Discards the frame, but continues processing as-is any future frames that are already available in the buffer.
            }
        }


        public override string ToString()
        {
            if (!completed)
            {
                return "[" + typeof(WebSocketMessage).Name + "]";
            }
            return String.Format("[{0}: Length: {1}, OpCode: {2}]", typeof(WebSocketMessage).Name, msgData.Length, opCode);
        }

        /// <summary>
        /// Gets the close reason from a control close message. Throws an exception if this was not a close message.
        /// </summary>
        /// <param name="status">The status check, see <see cref="WSStatus"/> for an enumeration of possible statuses.</param>
        /// <param name="reason">The optional reason encoded about the message.</param>
        public void GetCloseReason(out WSStatus status, out string reason)
        {
            if (opCode != OpCode.Close)
            {
                throw new InvalidOperationException("Message was not a Close control frame.");
            }
            status = WSStatus.NoStatusRcvd;
            // A payload under 2 bytes has no status code, so the status stays NoStatusRcvd.
            if (msgData.Length >= 2)
            {
                var reasonCode = BinConverter.ToUInt16(msgData, 0, Endian.Big);
                // Codes not in WSStatus also fall back to NoStatusRcvd.
                if(Enum.IsDefined(typeof(WSStatus), (int)reasonCode))
                {
                    status = (WSStatus)reasonCode;
                }
            }
            reason = null;
            if (msgData.Length > 2)
            {
                // ASCII decoding turns any byte over 127 into '?', so high bytes do not trigger
                // the check below.
                reason = System.Text.Encoding.ASCII.GetString(msgData, 2, msgData.Length - 2);
                for(int i = 0; i < reason.Length; ++i)
                {
                    char c = reason[i];
                    // A reason with control characters (apart from tab, 11 and 12) or DEL is
                    // dropped completely instead of being trimmed.
                    if (c <= '\n' || c == '\r' || c == '\u000E' || (c >= '\u0010' && c <= '\u001F') || c >= '\u007F')
                    {
                        reason = null;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Returns a Ping control message with the specified tick count in 8 bytes for the payload.
        /// </summary>
        /// <param name="tickCount">The tick count to send as the payload.</param>
        /// <param name="mask">Optional. If true, the data is masked according to the masking scheme. Client to server messages should be masked.</param>
        /// <returns></returns>
        public static WebSocketFrame PingMessage(long tickCount, bool mask = false)
        {
            // An 8-byte payload keeps this well under the 125-byte control frame limit.
            return WebSocketFrame.Create(true, OpCode.Ping, mask, BinConverter.GetBytes(tickCount, Endian.Little));
        }
        /// <summary>
        /// Returns a Pong control message, echoing the specified data byte[] payload.
        /// </summary>
        /// <param name="data">Empty payload or up to 125 bytes of arbitrary data to echo against a provided Ping request.</param>
        /// <param name="mask">Optional. If true, the data is masked according to the masking scheme. Client to server messages should be masked.</param>
        /// <returns></returns>
        public static WebSocketFrame PongMessage(byte[] data, bool mask = false)
        {
            return WebSocketFrame.Create(true, OpCode.Pong, mask, data);
        }
        /// <summary>
        /// Returns a Close control message, echoing the payload of the specified closeMessage.
        /// To specify a specific status code or reason code, use one of the other overloads of CloseMessage which takes a status code and reason data.
        /// </summary>
        /// <param name="closeMessage">The Close message as received by the server, which will be echoed back providing the same status code and reason.</param>
        /// <param name="mask">Optional. If true, the data is masked according to the masking scheme. Client to server messages should be masked.</param>
        /// <returns></returns>
        public static WebSocketFrame CloseMessage(WebSocketMessage closeMessage, bool mask = false)
        {
            if (closeMessage.opCode != OpCode.Close)
            {
                throw new InvalidOperationException("Message was not a Close control frame.");
            }
            // The status and reason bytes are echoed unchanged.
            return WebSocketFrame.Create(true, OpCode.Close, mask, closeMessage.msgData);
        }
        /// <summary>
        /// Returns a Close control message with the specified status code and optional reason.
        /// </summary>
        /// <param name="status">Status code of the close.</param>
        /// <param name="reason">Optional reason for the close, or null if no close reason required.</param>
        /// <param name="mask">Optional. If true, the data is masked according to the masking scheme. Client to server messages should be masked.</param>
        /// <returns></returns>
        public static WebSocketFrame CloseMessage(WSStatus status, string reason, bool mask = false)
        {
            // Null means no reason; the payload is then just the 2-byte status.
            return CloseMessage(((ushort)status), reason != null ? System.Text.Encoding.ASCII.GetBytes(reason) : null, mask);
        }
        /// <summary>
        /// Returns a Close control message with the specified status code and optional reason.
        /// </summary>
        /// <param name="status">Status code of the close.</param>
        /// <param name="reason">Optional reason for the close, or null if no close reason required.</param>
        /// <param name="mask">Optional. If true, the data is masked according to the masking scheme. Client to server messages should be masked.</param>
        /// <returns></returns>
        public static WebSocketFrame CloseMessage(ushort status, byte[] reason, bool mask = false)
        {
            // Two status bytes plus the reason; control frames allow 125 bytes, so the reason
            // should stay at or under 123.
            byte[] payload = new byte[2 + (reason != null ? reason.Length : 0)];
            BinConverter.WriteBytes(payload, 0, status, Endian.Big);
            if (reason != null)
            {
                Buffer.BlockCopy(reason, 0, payload, 2, reason.Length);
            }
            return WebSocketFrame.Create(true, OpCode.Close, mask, payload);
        }
        /// <summary>
        /// Returns a message with the specified UTF-8 text content as the payload.
        /// </summary>
        /// <param name="textData">UTF-8 encoded text content to be sent as a message payload.</param>
        /// <param name="mask">Optional. If true, the data is masked according to the masking scheme. Client to server messages should be masked.</param>
        /// <returns></returns>
        public static WebSocketFrame TextMessage(byte[] textData, bool mask = false)
        {
            return WebSocketFrame.Create(true, OpCode.Text, mask, textData);
        }
        /// <summary>
        /// Returns a message with the specified UTF-8 text content as the payload.
        /// </summary>
        /// <param name="text">Text content to be encoded and sent as a message payload.</param>
        /// <param name="mask">Optional. If true, the data is masked according to the masking scheme. Client to server messages should be masked.</param>
        /// <returns></returns>
        public static WebSocketFrame TextMessage(string text, bool mask = false)
        {
            // Encoded as UTF-8; ToString and GetCloseReason read ASCII only.
            return WebSocketFrame.Create(true, OpCode.Text, mask, System.Text.Encoding.UTF8.GetBytes(text));
        }
        /// <summary>
        /// Returns a message with the specified data as the payload.
        /// </summary>
        /// <param name="data">Arbitrary binary content.</param>
        /// <param name="mask">Optional. If true, the data is masked according to the masking scheme. Client to server messages should be masked.</param>
        /// <returns></returns>
        public static WebSocketFrame BinaryMessage(byte[] data, bool mask = false)
        {
            return WebSocketFrame.Create(true, OpCode.Binary, mask, data);
        }
    }
}
