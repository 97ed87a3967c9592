/*
 * Exception with only the three standard constructors, each passing its arguments straight to
 * Exception.
 */
namespace Brivizo;

using System;
using System.Net.Sockets;

public class ClientSocketException : Exception
{
	public ClientSocketException() : base() { }
	public ClientSocketException(string message) : base(message) { }
	public ClientSocketException(string message, Exception innerException) : base(message, innerException) { }
}
