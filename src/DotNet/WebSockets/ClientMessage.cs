/*
 * Carries a WebSocket payload tagged as binary or text and turns it into bytes: binary returns the
 * stored array itself, text is UTF-8 encoded, and any other type throws NotImplementedException.
 */
using System;
using System.Text;

namespace Brivizo.DotNet.WebSockets
{
	public class ClientMessage
	{
		public ClientMessage(ClientMessageType type, object value)
		{
			Type = type;
			Value = value;
		}

		public byte[] GetBytes()
		{
			switch (Type)
			{
				case ClientMessageType.Binary:
					return Binary;
				case ClientMessageType.Text:
					return Encoding.UTF8.GetBytes(Text);
			}
			throw new NotImplementedException();
		}

		public ClientMessageType Type { get; set; }
		public object Value { get; set; }
		public byte[] Binary { get => Value as byte[]; }
		public string Text { get => Value as string; }
	}
}
