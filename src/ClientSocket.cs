using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Brivizo.DotNet.WebSockets;

namespace Brivizo
{
	/// <summary>
	/// WebSocket (RFC 6455) client over a TCP connection to a ws:// URL. Connecting and reading run
	/// on a worker thread; the events are raised from Update, which MainLoop calls every frame while
	/// the socket is open, so handlers run on the main thread.
	/// </summary>
	public class ClientSocket
	{
		/// <summary>Handles a received message (Text holds a string, Binary a byte[]).</summary>
		public delegate void MessageHandler(ClientSocket socket, ClientMessage message);

		/// <summary>Handles the end of the connection.</summary>
		public delegate void CloseHandler(ClientSocket socket, WSStatus status, string reason);

		/// <summary>Handles a failure of the connection.</summary>
		public delegate void ErrorHandler(ClientSocket socket, ClientSocketException error);

		/// <summary>
		/// A text or binary message arrived.
		/// </summary>
		public event MessageHandler OnMessage;

		/// <summary>
		/// The connection closed, with the status and reason the server sent (AbnormalClosure if it
		/// ended without a close frame).
		/// </summary>
		public event CloseHandler OnClose;

		/// <summary>
		/// Connecting, the handshake or reading failed; the connection is dropped and no OnClose follows.
		/// </summary>
		public event ErrorHandler OnError;

		private const string acceptGuid = "258EAFA5-E914-47DA-95CA-C5AB0DC85B11";

		private readonly Uri uri;
		private readonly TcpClient tcp = new TcpClient();
		private readonly WebSocketMessage message = new WebSocketMessage();
		/// <summary>
		/// Guards stream and pending: frames sent before the handshake is done wait in pending.
		/// </summary>
		private readonly object writeLock = new object();
		private Stream stream;
		private readonly List<WebSocketFrame> pending = new List<WebSocketFrame>();
		/// <summary>
		/// Guards events and done: the worker adds, Update takes them on the main thread.
		/// </summary>
		private readonly List<Action> events = new List<Action>();
		private bool done;
		private volatile bool closeSent;
		private volatile bool closed;

		/// <summary>
		/// Starts connecting to the given ws:// URL. Messages sent before the connection is open are
		/// sent once it is.
		/// </summary>
		public ClientSocket(string url)
		{
			uri = new Uri(url);
			message.OnMessageComplete += MessageComplete;
			MainLoop.RegisterSocket(this);
			new Thread(Run) { IsBackground = true }.Start();
		}

		/// <summary>
		/// Sends a text or binary message.
		/// </summary>
		/// <exception cref="ClientSocketException"></exception>
		public void Send(ClientMessage msg)
		{
			Write(WebSocketFrame.Create(true, msg.Type == ClientMessageType.Text ? OpCode.Text : OpCode.Binary, true, msg.GetBytes()));
		}

		/// <summary>
		/// Starts the close handshake; OnClose is raised once the server answers.
		/// </summary>
		/// <exception cref="ClientSocketException"></exception>
		public void Close(WSStatus status = WSStatus.NormalClosure, string reason = null)
		{
			if (closeSent || closed)
			{
				return;
			}
			closeSent = true;
			Write(WebSocketMessage.CloseMessage(status, reason, true));
		}

		/// <summary>
		/// Raises the events that arrived since the last call; removes the socket from MainLoop once
		/// it has closed.
		/// </summary>
		public void Update()
		{
			Action[] raise;
			bool ended;
			lock (events)
			{
				raise = events.ToArray();
				events.Clear();
				ended = done;
			}
			foreach (var e in raise)
			{
				e();
			}
			if (ended)
			{
				MainLoop.RemoveSocket(this);
			}
		}

		private void Post(Action e, bool last = false)
		{
			lock (events)
			{
				events.Add(e);
				done |= last;
			}
		}

		private void Write(WebSocketFrame frame)
		{
			try
			{
				lock (writeLock)
				{
					if (stream == null)
					{
						pending.Add(frame);
						return;
					}
					stream.Write(frame.BufferedData, 0, frame.BufferedData.Length);
				}
			}
			catch (Exception e) when (e is IOException || e is ObjectDisposedException)
			{
				throw new ClientSocketException("Could not send on the WebSocket: " + e.Message, e);
			}
		}

		private void Run()
		{
			try
			{
				tcp.Connect(uri.Host, uri.Port);
				var ns = tcp.GetStream();
				Handshake(ns);
				lock (writeLock)
				{
					stream = ns;
					foreach (var frame in pending)
					{
						ns.Write(frame.BufferedData, 0, frame.BufferedData.Length);
					}
					pending.Clear();
				}
				var buffer = new byte[8192];
				int read;
				while (!closed && (read = ns.Read(buffer, 0, buffer.Length)) > 0)
				{
					message.AddData(buffer, 0, read);
				}
				if (!closed)
				{
					closed = true;
					Post(() => OnClose?.Invoke(this, WSStatus.AbnormalClosure, null), true);
				}
			}
			catch (Exception e)
			{
				if (!closed)
				{
					closed = true;
					var error = e as ClientSocketException ?? new ClientSocketException("WebSocket failed: " + e.Message, e);
					Post(() => OnError?.Invoke(this, error), true);
				}
			}
			finally
			{
				tcp.Close();
			}
		}

		/// <summary>
		/// Sends the HTTP upgrade request and checks the server's 101 answer and its accept key.
		/// Reads byte by byte so no frame data after the headers is taken.
		/// </summary>
		private void Handshake(Stream ns)
		{
			string key = Convert.ToBase64String(RandomNumberGenerator.GetBytes(16));
			byte[] request = Encoding.ASCII.GetBytes("GET " + uri.PathAndQuery + " HTTP/1.1\r\nHost: " + uri.Authority +
				"\r\nUpgrade: websocket\r\nConnection: Upgrade\r\nSec-WebSocket-Key: " + key + "\r\nSec-WebSocket-Version: 13\r\n\r\n");
			ns.Write(request, 0, request.Length);

			var response = new StringBuilder();
			while (response.Length < 4 || response.ToString(response.Length - 4, 4) != "\r\n\r\n")
			{
				int b = ns.ReadByte();
				if (b < 0)
				{
					throw new ClientSocketException("Connection closed during the WebSocket handshake");
				}
				response.Append((char)b);
			}
			string[] lines = response.ToString().Split("\r\n");
			if (lines[0].Split(' ')[1] != "101")
			{
				throw new ClientSocketException("WebSocket handshake refused: " + lines[0]);
			}
			string accept = Convert.ToBase64String(SHA1.HashData(Encoding.ASCII.GetBytes(key + acceptGuid)));
			if (Array.FindIndex(lines, l => l.StartsWith("Sec-WebSocket-Accept:", StringComparison.OrdinalIgnoreCase) && l.Substring(21).Trim() == accept) < 0)
			{
				throw new ClientSocketException("WebSocket handshake failed: wrong Sec-WebSocket-Accept");
			}
		}

		/// <summary>
		/// Runs on the worker for each complete message or control frame.
		/// </summary>
		private void MessageComplete(WebSocketMessage msg)
		{
			switch (msg.OpCode)
			{
				case OpCode.Ping:
					Write(WebSocketMessage.PongMessage(msg.BufferedData, true));
					break;
				case OpCode.Close:
					msg.GetCloseReason(out WSStatus status, out string reason);
					if (!closeSent)
					{
						closeSent = true;
						Write(WebSocketMessage.CloseMessage(msg, true));
					}
					closed = true;
					Post(() => OnClose?.Invoke(this, status, reason), true);
					break;
				case OpCode.Text:
				case OpCode.Binary:
					var received = msg.OpCode == OpCode.Text
						? new ClientMessage(ClientMessageType.Text, Encoding.UTF8.GetString(msg.BufferedData))
						: new ClientMessage(ClientMessageType.Binary, msg.BufferedData);
					// The message object is reused: the next data frames must start a new message.
					message.StartMessage();
					Post(() => OnMessage?.Invoke(this, received));
					break;
			}
		}
	}
}
