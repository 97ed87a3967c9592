/*
 * Tests the engine's HTTP request and WebSocket client against servers that each test starts on
 * loopback. Serve wraps an HttpListener whose accept loop passes every request to a per-test async
 * handler, and RawServer answers the WebSocket handshake by hand on a TcpListener and then runs a
 * script that writes and reads raw frames, so protocol faults can be staged. Results reach the
 * test through event handlers: Run for HttpRequest and Events for ClientSocket. Each test passes
 * WaitUntil the pump to call while it waits, either HttpRequest.ProcessActiveRequests or
 * socket.Update. Values the server handlers saw are kept in captured locals and checked after the
 * client-side wait.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Brivizo.DotNet.WebSockets;
using Xunit;
using static Brivizo.Tests.TestSupport;

namespace Brivizo.Tests
{
    /// <summary>
    /// HttpRequest and ClientSocket against servers the tests start on 127.0.0.1. In the GL
    /// collection because MainLoop pumps the same static request and socket lists.
    /// </summary>
    [Collection("GL")]
    public class NetworkTests
    {
        /// <summary>
        /// Binding port 0 lets the OS pick a free port; the probe is stopped at once, so nothing
        /// listens there until a server binds it.
        /// </summary>
        static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        /// <summary>
        /// An HttpListener on 127.0.0.1 that hands every request to the handler.
        /// </summary>
        static HttpListener Serve(out string url, Func<HttpListenerContext, Task> handle)
        {
            var listener = new HttpListener();
            // HttpListener prefixes must end in "/", so test paths are appended straight after it.
            url = "http://127.0.0.1:" + FreePort() + "/";
            listener.Prefixes.Add(url);
            listener.Start();
            // The accept loop runs until GetContextAsync throws, which happens once the listener
            // is stopped or disposed by the test's using.
            Task.Run(async () =>
            {
                while (true)
                {
                    HttpListenerContext context;
                    try
                    {
                        context = await listener.GetContextAsync();
                    }
                    catch (Exception)
                    {
                        return;
                    }
                    // Each context gets its own task, so a handler that is still running does not
                    // hold up the next accept.
                    _ = Task.Run(() => handle(context));
                }
            });
            return listener;
        }

        /// <summary>
        /// ContentLength64 is set before the first write because the headers go out with the first
        /// byte of the body.
        /// </summary>
        static async Task Reply(HttpListenerContext context, int status, string body)
        {
            var bytes = Encoding.UTF8.GetBytes(body);
            context.Response.StatusCode = status;
            context.Response.ContentLength64 = bytes.Length;
            await context.Response.OutputStream.WriteAsync(bytes);
            context.Response.Close();
        }

        /// <summary>
        /// Handlers are attached before send is called, so an event raised during the send is not
        /// missed. The wait ends only on OnFinish, and whatever OnError stored by then is handed
        /// back through error.
        /// </summary>
        static HttpRequest.FinishedEventInfo Run(HttpRequest request, Action<HttpRequest> send, out HttpRequest.ErrorEventInfo error)
        {
            HttpRequest.FinishedEventInfo finished = null;
            HttpRequest.ErrorEventInfo failed = null;
            request.OnFinish += (r, info) => finished = info;
            request.OnError += (r, info) => failed = info;
            send(request);
            WaitUntil(() => finished != null, HttpRequest.ProcessActiveRequests);
            error = failed;
            return finished;
        }

        [Fact]
        public void HttpGetAndPostGiveStatusAndBody()
        {
            // The server handler writes these on its own task, and the test reads them only after
            // Run has seen the request finish.
            string range = null, posted = null, method = null;
            using var server = Serve(out string url, async context =>
            {
                // The 404 path returns before recording anything, so method and range keep the
                // values from the earlier requests.
                if (context.Request.Url.AbsolutePath == "/missing")
                {
                    await Reply(context, 404, "nope");
                    return;
                }
                method = context.Request.HttpMethod;
                range = context.Request.Headers["Range"];
                posted = new StreamReader(context.Request.InputStream).ReadToEnd();
                await Reply(context, 200, method == "POST" ? "got " + posted : "héllo");
            });

            var get = new HttpRequest(HttpRequest.RequestType.GET, HttpRequest.ResponseType.Text, url + "file");
            // The inclusive range 2..5 must arrive as the header "bytes=2-5". The server ignores
            // it and sends the whole body, so the full UTF-8 text with its accented letter is
            // still expected.
            get.AddRange(2, 5);
            var finished = Run(get, r => r.Send(), out var error);
            Assert.Null(error);
            Assert.False(finished.Error);
            Assert.Equal("GET", method);
            Assert.Equal("bytes=2-5", range);
            Assert.Equal("héllo", get.Response.Text);

            bool uploaded = false;
            var post = new HttpRequest(HttpRequest.RequestType.POST, HttpRequest.ResponseType.Binary, url + "post");
            post.OnUploadComplete += (r, info) => uploaded = true;
            // This Send overload uploads the bytes with the given content type; OnUploadComplete
            // should fire before the request finishes.
            finished = Run(post, r => r.Send(new BinaryData(Encoding.ASCII.GetBytes("a body")), "text/plain"), out error);
            Assert.Null(error);
            Assert.True(uploaded);
            Assert.Equal("POST", method);
            Assert.Equal("a body", posted);
            Assert.Equal(Encoding.ASCII.GetBytes("got a body"), (byte[])post.Response.Binary);

            var missing = new HttpRequest(HttpRequest.RequestType.GET, HttpRequest.ResponseType.Text, url + "missing");
            finished = Run(missing, r => r.Send(), out error);
            // An HTTP error status still raises OnFinish, with Error set, and the status also
            // appears in the error info.
            Assert.True(finished.Error);
            Assert.Equal(404, error.StatusCode);
        }

        [Fact]
        public void HttpRefusedConnectionRaisesOnError()
        {
            // The probe listener is already stopped, so the connection is refused. With no HTTP
            // response the status code is 0 and only the message describes the failure.
            var request = new HttpRequest(HttpRequest.RequestType.GET, HttpRequest.ResponseType.Text, "http://127.0.0.1:" + FreePort() + "/");

            var finished = Run(request, r => r.Send(), out var error);

            Assert.True(finished.Error);
            Assert.NotNull(error);
            Assert.Equal(0, error.StatusCode);
            Assert.False(string.IsNullOrEmpty(error.Message));
        }

        /// <summary>
        /// Collects a socket's events into fields that the test polls. A later close or error
        /// overwrites an earlier one.
        /// </summary>
        sealed class Events
        {
            public readonly List<ClientMessage> Messages = new List<ClientMessage>();
            public WSStatus? Status;
            public string Reason;
            public ClientSocketException Error;

            public Events(ClientSocket socket)
            {
                socket.OnMessage += (s, m) => Messages.Add(m);
                socket.OnClose += (s, status, reason) => { Status = status; Reason = reason; };
                socket.OnError += (s, e) => Error = e;
            }
        }

        [Fact]
        public void ClientSocketEchoesTextAndBinaryAndClosesWithTheServersStatus()
        {
            WebSocketCloseStatus? clientStatus = null;
            using var server = Serve(out string url, async context =>
            {
                // No subprotocol is accepted. Each received chunk is echoed with its own type and
                // end-of-message flag, so a message longer than the 4096-byte buffer goes back
                // fragment by fragment.
                var ws = (await context.AcceptWebSocketAsync(null)).WebSocket;
                var buffer = new byte[4096];
                while (true)
                {
                    var got = await ws.ReceiveAsync(buffer, CancellationToken.None);
                    if (got.MessageType == WebSocketMessageType.Close)
                    {
                        clientStatus = got.CloseStatus;
                        // The server answers the client's close with a different status:
                        // EndpointUnavailable is code 1001, which the client reports as
                        // WSStatus.GoingAway.
                        await ws.CloseAsync(WebSocketCloseStatus.EndpointUnavailable, "server going", CancellationToken.None);
                        return;
                    }
                    await ws.SendAsync(new ArraySegment<byte>(buffer, 0, got.Count), got.MessageType, got.EndOfMessage, CancellationToken.None);
                }
            });

            var socket = new ClientSocket(url.Replace("http://", "ws://") + "echo");
            var events = new Events(socket);
            // Sent before the connection is open: both wait for the handshake.
            socket.Send(new ClientMessage(ClientMessageType.Text, "héllo"));
            socket.Send(new ClientMessage(ClientMessageType.Binary, new byte[] { 1, 2, 250 }));
            // The wait also stops on an error, so a failed connection reaches the asserts instead
            // of waiting for two messages that never come.
            WaitUntil(() => events.Messages.Count == 2 || events.Error != null, socket.Update);

            Assert.Null(events.Error);
            Assert.Equal(ClientMessageType.Text, events.Messages[0].Type);
            Assert.Equal("héllo", events.Messages[0].Text);
            Assert.Equal(ClientMessageType.Binary, events.Messages[1].Type);
            Assert.Equal(new byte[] { 1, 2, 250 }, events.Messages[1].Binary);

            // The client starts the close with 1000, the server records that status and replies
            // 1001 with its own reason, and that reply is what OnClose reports.
            socket.Close(WSStatus.NormalClosure, "done");
            WaitUntil(() => events.Status != null || events.Error != null, socket.Update);
            Assert.Null(events.Error);
            Assert.Equal(WebSocketCloseStatus.NormalClosure, clientStatus);
            Assert.Equal(WSStatus.GoingAway, events.Status);
            Assert.Equal("server going", events.Reason);
        }

        /// <summary>
        /// A bare TCP server that answers the opening handshake (with the given status line and
        /// accept key, or the right ones) and then runs the script on the connection.
        /// </summary>
        static string RawServer(Action<NetworkStream> script, string status = "101 Switching Protocols", string accept = null)
        {
            // Serves exactly one connection. The listener is started here, so the client can
            // connect before the thread calls Accept, and it is stopped once that one client is
            // accepted.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            new Thread(() =>
            {
                using var client = listener.AcceptTcpClient();
                listener.Stop();
                var stream = client.GetStream();
                var request = new StringBuilder();
                // Reads the handshake one byte at a time until the blank line that ends the
                // headers, so no frame bytes are read past it.
                while (!request.ToString().EndsWith("\r\n\r\n"))
                {
                    request.Append((char)stream.ReadByte());
                }
                string key = Regex.Match(request.ToString(), "Sec-WebSocket-Key: *(\\S+)").Groups[1].Value;
                // The correct accept value, as RFC 6455 defines it, is the base64 SHA-1 of the
                // client key joined with the fixed GUID; it is computed only when no accept
                // override was given.
                accept ??= Convert.ToBase64String(SHA1.HashData(Encoding.ASCII.GetBytes(key + "258EAFA5-E914-47DA-95CA-C5AB0DC85B11")));
                byte[] answer = Encoding.ASCII.GetBytes("HTTP/1.1 " + status + "\r\nUpgrade: websocket\r\nConnection: Upgrade\r\nSec-WebSocket-Accept: " + accept + "\r\n\r\n");
                stream.Write(answer);
                script(stream);
            }) { IsBackground = true }.Start();
            return "ws://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port + "/raw";
        }

        /// <summary>
        /// Handles only a single frame with a 7-bit length, so payloads must stay under 126 bytes.
        /// </summary>
        static byte[] ReadClientFrame(NetworkStream stream, out int opCode)
        {
            int first = stream.ReadByte();
            int second = stream.ReadByte();
            Assert.Equal(0x80, second & 0x80); // client frames are masked
            // The low four bits of the first byte hold the opcode.
            opCode = first & 0x0F;
            var mask = new byte[4];
            stream.ReadExactly(mask);
            var payload = new byte[second & 0x7F];
            stream.ReadExactly(payload);
            for (int i = 0; i < payload.Length; i++)
            {
                // Client payloads are masked by XOR with the 4-byte key, cycling through it: byte
                // 5 uses mask[1].
                payload[i] ^= mask[i % 4];
            }
            return payload;
        }

        [Fact]
        public void ClientSocketAnswersPingAndEchoesTheServersClose()
        {
            byte[] pong = null, closeEcho = null;
            int pongCode = -1, closeCode = -1;
            var url = RawServer(stream =>
            {
                // 0x89 is a final ping frame carrying "hi"; the client must answer with a pong
                // that carries the same two bytes.
                stream.Write(new byte[] { 0x89, 0x02, (byte)'h', (byte)'i' });
                pong = ReadClientFrame(stream, out pongCode);
                // 0x88 is a final close frame: code 0x03E8 (1000, normal closure) followed by the
                // reason "bye".
                stream.Write(new byte[] { 0x88, 0x05, 0x03, 0xE8, (byte)'b', (byte)'y', (byte)'e' });
                closeEcho = ReadClientFrame(stream, out closeCode);
            });

            var socket = new ClientSocket(url);
            var events = new Events(socket);
            // OnClose fires once the server's close frame has been read, with the code and reason
            // that frame carried.
            WaitUntil(() => events.Status != null || events.Error != null, socket.Update);

            Assert.Null(events.Error);
            Assert.Equal(WSStatus.NormalClosure, events.Status);
            Assert.Equal("bye", events.Reason);
            // The echoed close is read on the server thread, so the wait pumps nothing and only
            // gives that thread time.
            WaitUntil(() => closeEcho != null, () => { });
            Assert.Equal((int)OpCode.Pong, pongCode);
            Assert.Equal("hi", Encoding.ASCII.GetString(pong));
            Assert.Equal((int)OpCode.Close, closeCode);
            // The echo repeats the server's code and reason byte for byte.
            Assert.Equal(new byte[] { 0x03, 0xE8, (byte)'b', (byte)'y', (byte)'e' }, closeEcho);
        }

        [Theory]
        [InlineData("frame")]
        [InlineData("status")]
        [InlineData("accept")]
        public void ClientSocketReportsAMisbehavingServerAsAnError(string fault)
        {
            // With "status" or "accept" the handshake is rejected, so no frame is delivered. With
            // "frame" the text "ok" arrives first, and then the reserved opcode fails.
            var url = RawServer(
                stream =>
                {
                    // A text frame, then a frame with the reserved opcode 3.
                    stream.Write(new byte[] { 0x81, 0x02, (byte)'o', (byte)'k', 0x83, 0x00 });
                    // Holds the connection open, since the client is disposed when the script
                    // returns, so the client meets the bad frame rather than a dropped connection.
                    Thread.Sleep(500);
                },
                fault == "status" ? "404 Not Found" : "101 Switching Protocols",
                fault == "accept" ? "d3Jvbmc=" : null);

            var socket = new ClientSocket(url);
            var events = new Events(socket);
            WaitUntil(() => events.Error != null || events.Status != null, socket.Update);

            // A failed connection raises OnError only; OnClose never sets a status.
            Assert.Null(events.Status);
            Assert.NotNull(events.Error);
            if (fault == "frame")
            {
                // The frame fault surfaces as a ClientSocketException that wraps an
                // InvalidFrameException.
                Assert.IsType<InvalidFrameException>(events.Error.InnerException);
                Assert.Equal("ok", Assert.Single(events.Messages).Text);
            }
            else
            {
                Assert.Empty(events.Messages);
            }
        }
    }
}
