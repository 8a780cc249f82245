/*
 * An exception that keeps the SocketError of the socket failure behind it, so callers can branch
 * on the error code instead of parsing the message.
 */
using System;
using System.Net.Sockets;

namespace System.Net
{
    public class NetworkException : Exception
    {
        public SocketError SocketErrorCode { get; private set; }

        public NetworkException(string message, SocketError socketErrorCode, Exception innerException)
            : base(message, innerException)
        {
            SocketErrorCode = socketErrorCode;
        }
    }
}
