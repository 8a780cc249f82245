/*
 * Forwards Read to Socket.Receive and Write to Socket.Send with no buffering of its own. Seeking,
 * Length and Position throw NotSupportedException, and Flush does nothing because each Write has
 * already been handed to the socket.
 */
using System.IO;
using System.Net.Sockets;

namespace System.Net
{
    /// <summary>
    /// A stream over a connected datagram socket, which NetworkStream does not take: each write
    /// sends one datagram, each read receives one.
    /// </summary>
    internal class DatagramStream : Stream
    {
        /// <summary>
        /// The socket must already be connected, because Send and Receive are called without an
        /// endpoint.
        /// </summary>
        private readonly Socket _socket;

        public DatagramStream(Socket socket)
        {
            _socket = socket;
        }

        public override bool CanRead
        {
            get
            {
                return true;
            }
        }

        public override bool CanSeek
        {
            get
            {
                return false;
            }
        }

        public override bool CanWrite
        {
            get
            {
                return true;
            }
        }

        public override long Length
        {
            get
            {
                throw new NotSupportedException();
            }
        }

        public override long Position
        {
            get
            {
                throw new NotSupportedException();
            }
            set
            {
                throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Returns whatever byte count Receive reports for the datagram, which may be less than
        /// count.
        /// </summary>
        public override int Read(byte[] buffer, int offset, int count)
        {
            return _socket.Receive(buffer, offset, count, SocketFlags.None);
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            _socket.Send(buffer, offset, count, SocketFlags.None);
        }

        /// <summary>
        /// Left empty because this class holds no buffered bytes to push out.
        /// </summary>
        public override void Flush()
        {
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            throw new NotSupportedException();
        }

        public override void SetLength(long value)
        {
            throw new NotSupportedException();
        }
    }
}
