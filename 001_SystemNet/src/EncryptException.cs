/*
 * Exception raised by NetworkClient.Encrypt when the SSL/TLS handshake fails, with the handshake
 * error kept as its inner exception.
 */
using System;

namespace System.Net
{
    public class EncryptException : Exception
    {
        public EncryptException()
            : base()
        {
        }

        public EncryptException(string message)
            : base(message)
        {
        }

        public EncryptException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
