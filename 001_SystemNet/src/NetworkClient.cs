/*
 * Wraps a TCP or UDP socket in a stream and exposes a NetworkReader and a NetworkWriter over it,
 * with an optional upgrade of that stream to SSL/TLS. Connect builds a fresh IPv4 socket and
 * stream. Encrypt layers an SslStream on the current stream and rebuilds Input and Output, so
 * reader or writer objects taken earlier keep the old stream. Connect, Disconnect and Encrypt
 * share one lock and raise their events inside it after the state change. The async variants run
 * the synchronous ones on the thread pool.
 */
using System.IO;
using System.Net.Security;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace System.Net
{
    public class NetworkClient : IDisposable
    {
        public enum Type
        {
            Tcp,
            Udp
        }

        private Socket _socket;
        private Stream _stream;
        /// <summary>
        /// Used as both the send and the receive timeout, in milliseconds, on every socket this
        /// class configures.
        /// </summary>
        private const int _timeout = 30000; //30 Seconds

        private Type _type;
        public string Host { get; private set; }
        public ushort Port { get; private set; }
        public bool IsEncrypt { get; private set; }
        /// <summary>
        /// When true, the certificate callback rejects any policy error; when false, it returns
        /// true for every server certificate.
        /// </summary>
        public bool IsEncryptErrors { get; set; } = true;
        public NetworkReader Input { get; private set; }
        public NetworkWriter Output { get; private set; }
        public bool IsConnected
        {
            get
            {
                // A null socket means no connect has happened yet, or Disconnect has already run.
                if (_socket == null)
                    return false;
                return _socket.Connected;
            }
        }

        public event EventHandler<ConnectedEventArgs> Connected;
        public event EventHandler<DisconnectedEventArgs> Disconnected;
        public event EventHandler<EncryptedEventArgs> Encrypted;

        private readonly object _locker = new object();

        public NetworkClient()
        {
            _type = Type.Tcp;
        }

        public NetworkClient(Type type)
        {
            _type = type;
        }

        public NetworkClient(Socket socket)
        {
            // Only TCP and UDP protocol types are accepted; any other type is refused before the
            // socket is stored.
            if (socket.ProtocolType != ProtocolType.Tcp &&
                socket.ProtocolType != ProtocolType.Udp)
                throw new NotSupportedException("Socket protocol type not supported");

            if (socket.ProtocolType == ProtocolType.Tcp)
                _type = Type.Tcp;
            else
                _type = Type.Udp;

            _socket = socket;
            _socket.ReceiveTimeout = _timeout;
            _socket.SendTimeout = _timeout;

            // The stream, endpoint and Input/Output are set up only when the socket is already
            // connected; otherwise they stay null until Connect.
            if (IsConnected)
            {
                // UDP sockets are wrapped in DatagramStream, so both socket types are held behind
                // the same Stream field.
                _stream = _type == Type.Tcp ? new NetworkStream(_socket) : (Stream)new DatagramStream(_socket);
                Host = ((IPEndPoint)_socket.RemoteEndPoint).Address.ToString();
                Port = (ushort)((IPEndPoint)_socket.RemoteEndPoint).Port;
                Input = new NetworkReader(_stream);
                Output = new NetworkWriter(_stream);
            }
        }

        public void Connect(string host, ushort port)
        {
            // The previous socket and stream are disposed first, so each call starts from a new
            // unconnected socket.
            lock (_locker)
            {
                if (_socket != null)
                    _socket.Dispose();

                if (_stream != null)
                    _stream.Dispose();

                // Sockets are always created for the IPv4 address family.
                if (_type == Type.Tcp)
                    _socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                else if (_type == Type.Udp)
                    _socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);

                _socket.ReceiveTimeout = _timeout;
                _socket.SendTimeout = _timeout;
                // A failure surfaces as ConnectException with the socket error inside, and the new
                // unconnected socket stays assigned, so IsConnected reads false.
                try
                {
                    _socket.Connect(host, port);
                }
                catch (Exception e)
                {
                    throw new ConnectException(string.Format("Unable to connect ({0}:{1})", host, port), e);
                }

                // Input and Output are rebuilt, because the ones from an earlier connection wrap
                // the stream disposed above.
                _stream = _type == Type.Tcp ? new NetworkStream(_socket) : (Stream)new DatagramStream(_socket);
                Host = host;
                Port = port;
                Input = new NetworkReader(_stream);
                Output = new NetworkWriter(_stream);
                // A fresh connection is always unencrypted, even if the previous one was
                // encrypted.
                IsEncrypt = false;

                if (Connected != null)
                    Connected(this, new ConnectedEventArgs(Host, Port));
                // Reports that the new connection has no encryption.
                if (Encrypted != null)
                    Encrypted(this, new EncryptedEventArgs("None"));
            }
        }

        /// <summary>
        /// Runs Connect on a thread-pool thread; its exceptions surface when the task is awaited.
        /// </summary>
        public async Task ConnectAsync(string host, ushort port)
        {
            await Task.Run(() =>
            {
                Connect(host, port);
            });
        }

        public void Disconnect()
        {
            lock (_locker)
            {
                // Only the socket is disposed and cleared; _stream, Input and Output stay
                // assigned. Disconnected fires only when there was a socket to dispose.
                if (_socket != null)
                {
                    _socket.Dispose();
                    _socket = null;

                    if (Disconnected != null)
                        Disconnected(this, new DisconnectedEventArgs(Host, Port));
                }
            }
        }

        public async Task DisconnectAsync()
        {
            await Task.Run(() =>
            {
                Disconnect();
            });
        }

        public void Encrypt()
        {
            // Uses the host passed to Connect, or the remote IP address for an adopted socket, as
            // the TLS target name.
            Encrypt(Host);
        }

        public async Task EncryptAsync()
        {
            await Task.Run(() =>
            {
                Encrypt();
            });
        }

        public void Encrypt(string targetHost)
        {
            lock (_locker)
            {
                // Fails with ConnectException when there is no connection, and returns early once
                // already encrypted, so repeat calls do nothing.
                if (!IsConnected)
                    throw new ConnectException("No connection");

                if (IsEncrypt)
                    return;

                // leaveInnerStreamOpen is false, so disposing the SslStream also disposes the
                // plain stream beneath it.
                var sslStream = new SslStream(_stream, false, new RemoteCertificateValidationCallback((sender, certificate, chain, sslPolicyErrors) =>
                {
                    if (!IsEncryptErrors)
                        return true;

                    if (sslPolicyErrors == SslPolicyErrors.None)
                        return true;

                    return false;
                }));

                try
                {
                    // Blocks on the asynchronous handshake; a failure, including a rejected
                    // certificate, arrives as an AggregateException that becomes the inner
                    // exception of EncryptException.
                    sslStream.AuthenticateAsClientAsync(targetHost).Wait();
                }
                catch (Exception e)
                {
                    throw new EncryptException("SSL/TLS error", e);
                }

                // All later reads and writes through Input and Output go through the SslStream.
                _stream = sslStream;
                Input = new NetworkReader(_stream);
                Output = new NetworkWriter(_stream);
                IsEncrypt = true;

                // Reports the negotiated protocol as its SslProtocols enum name, for example
                // Tls12.
                if (Encrypted != null)
                    Encrypted(this, new EncryptedEventArgs(sslStream.SslProtocol.ToString()));
            }
        }

        public async Task EncryptAsync(string targetHost)
        {
            await Task.Run(() =>
            {
                Encrypt(targetHost);
            });
        }

        public void Dispose()
        {
            // Only disposes the socket; it does not take the lock, clear the field or raise
            // Disconnected.
            if (_socket != null)
                _socket.Dispose();
        }
    }
}
