/*
 * Exception raised by NetworkClient when a connect attempt fails, or when encryption is requested
 * without a live connection.
 */
using System;

namespace System.Net
{
    public class ConnectException : Exception
    {
        public ConnectException()
            : base()
        {
        }

        public ConnectException(string message)
            : base(message)
        {
        }

        public ConnectException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
