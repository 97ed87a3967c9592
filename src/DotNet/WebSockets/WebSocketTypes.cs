namespace Brivizo.DotNet.WebSockets
{
    /// <summary>
    /// RFC 6455 frame opcodes.
    /// </summary>
    public enum OpCode : int
    {
        Continuation = 0,
        Text = 1,
        Binary = 2,
        Close = 8,
        Ping = 9,
        Pong = 10,
    }

    /// <summary>
    /// RFC 6455 close status codes.
    /// </summary>
    public enum WSStatus : int
    {
        NormalClosure = 1000,
        GoingAway = 1001,
        ProtocolError = 1002,
        UnsupportedData = 1003,
        NoStatusRcvd = 1005,
        AbnormalClosure = 1006,
        InvalidFramePayloadData = 1007,
        PolicyViolation = 1008,
        MessageTooBig = 1009,
        MandatoryExt = 1010,
        InternalServerError = 1011,
        TLSHandshake = 1015,
    }

    /// <summary>
    /// Kind of payload a ClientMessage carries.
    /// </summary>
    public enum ClientMessageType
    {
        Binary,
        Text,
    }

    /// <summary>
    /// Raised when a frame has been received completely.
    /// </summary>
    public delegate void FrameCompletedHandler(WebSocketFrame frame);

    /// <summary>
    /// Raised when a message (or a control frame) has been received completely.
    /// </summary>
    public delegate void MessageCompletedHandler(WebSocketMessage message);
}
