/*
 * Tests NetworkClient against real loopback sockets. They cover a plain TCP exchange with an
 * accepted socket wrapped in a second NetworkClient, a refused connect, a UDP round trip, and a
 * TLS upgrade through Encrypt with a throwaway self-signed certificate. The TCP tests that start a
 * Server wait on its task before ending, so an exception thrown in the handler fails the test.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Xunit;

namespace SystemNet.Tests
{
    public class NetworkClientTests
    {
        [Fact]
        public void TcpClientTalksToAWrappedAcceptedSocket()
        {
            NetworkClient peer = null;
            // The handler echoes one line with "!" appended, and keeps peer so the test can check
            // the Host that the wrapped socket reports.
            var (port, server) = Server.Start(socket =>
            {
                peer = new NetworkClient(socket);
                peer.Output.WriteLine(peer.Input.ReadLine().TrimEnd() + "!");
            });
            var events = new List<string>();
            using var client = new NetworkClient();
            client.Connected += (s, e) => events.Add($"connected {e.Host}:{e.Port}");
            client.Encrypted += (s, e) => events.Add("encrypted " + e.Protocol);
            client.Disconnected += (s, e) => events.Add($"disconnected {e.Host}:{e.Port}");

            // Connect raises Connected and then Encrypted with protocol None for the plain stream,
            // as the expected event list below shows.
            client.Connect("127.0.0.1", port);
            client.Output.WriteLine("hi");
            // ReadLine keeps the line ending, so the echo of "hi" arrives as "hi!\r\n".
            Assert.Equal("hi!\r\n", client.Input.ReadLine());
            // Waiting here ensures the handler has assigned peer before it is read.
            server.Wait();
            Assert.Equal("127.0.0.1", peer.Host);
            client.Disconnect();

            Assert.False(client.IsConnected);
            Assert.Equal(new[] { $"connected 127.0.0.1:{port}", "encrypted None", $"disconnected 127.0.0.1:{port}" }, events);
        }

        [Fact]
        public void RefusedConnectThrowsConnectException()
        {
            // Binding to port 0 and then stopping the listener yields a loopback port with nothing
            // listening on it, so the connect is refused.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = (ushort)((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            var error = Assert.Throws<ConnectException>(() => new NetworkClient().Connect("127.0.0.1", port));
            // ConnectException wraps the SocketException as its inner exception.
            Assert.IsType<SocketException>(error.InnerException);
        }

        [Fact]
        public void UdpClientSendsAndReceivesDatagrams()
        {
            using var server = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
            // In Udp mode each write is one datagram. The UdpClient learns the client's endpoint
            // from the first datagram it receives and replies to it.
            using var client = new NetworkClient(NetworkClient.Type.Udp);
            client.Connect("127.0.0.1", (ushort)((IPEndPoint)server.Client.LocalEndPoint).Port);

            client.Output.Write(Server.Bytes("ping"));
            IPEndPoint from = null;
            Assert.Equal(Server.Bytes("ping"), server.Receive(ref from));
            server.Send(Server.Bytes("pong"), 4, from);
            var buffer = new byte[16];
            Assert.Equal(4, client.Input.ReadBlock(buffer, 0, buffer.Length));
        }

        /// <summary>
        /// Builds a self-signed localhost certificate valid from one day ago to one day ahead.
        /// Reloading it from the exported PFX bytes yields an independent copy that still carries
        /// the private key, after the original is disposed.
        /// </summary>
        static X509Certificate2 MakeCertificate()
        {
            using var rsa = RSA.Create(2048);
            var request = new CertificateRequest("CN=localhost", rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            using var certificate = request.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddDays(1));
            return X509CertificateLoader.LoadPkcs12(certificate.Export(X509ContentType.Pfx), null);
        }

        /// <summary>
        /// The TLS server authenticates with that certificate and echoes one line with "!". If the
        /// client abandons the handshake, the IO or authentication error is swallowed so that
        /// server.Wait does not throw.
        /// </summary>
        static (ushort port, System.Threading.Tasks.Task task) StartTlsServer() => Server.Start(socket =>
        {
            using var ssl = new SslStream(new NetworkStream(socket));
            try
            {
                ssl.AuthenticateAsServer(MakeCertificate());
                new NetworkWriter(ssl).WriteLine(new NetworkReader(ssl).ReadLine().TrimEnd() + "!");
            }
            catch (Exception e) when (e is IOException || e is AuthenticationException)
            {
                // The client refused the certificate.
            }
        });

        [Fact]
        public void EncryptUpgradesTheStreamWhenCertificateErrorsAreAllowed()
        {
            var (port, server) = StartTlsServer();
            // Setting IsEncryptErrors to false is what lets Encrypt accept the untrusted
            // self-signed certificate.
            using var client = new NetworkClient { IsEncryptErrors = false };
            var protocols = new List<string>();
            client.Encrypted += (s, e) => protocols.Add(e.Protocol);
            client.Connect("127.0.0.1", port);

            client.Encrypt("localhost");
            client.Output.WriteLine("secret");

            Assert.Equal("secret!\r\n", client.Input.ReadLine());
            Assert.True(client.IsEncrypt);
            // The first Encrypted event comes from Connect with None, and the second comes from
            // the TLS upgrade and names a Tls protocol.
            Assert.Equal("None", protocols[0]);
            Assert.StartsWith("Tls", protocols[1]);
            server.Wait();
        }

        [Fact]
        public void EncryptRejectsAnUntrustedCertificate()
        {
            var (port, server) = StartTlsServer();
            using var client = new NetworkClient();
            client.Connect("127.0.0.1", port);

            // With IsEncryptErrors left at its default, the self-signed certificate makes Encrypt
            // throw, and the client stays unencrypted.
            Assert.Throws<EncryptException>(() => client.Encrypt());
            Assert.False(client.IsEncrypt);
            client.Disconnect();
            server.Wait();
        }

        [Fact]
        public void EncryptWithoutConnectionThrowsConnectException()
        {
            // Calling Encrypt before Connect fails with ConnectException rather than an encryption
            // error.
            Assert.Throws<ConnectException>(() => new NetworkClient().Encrypt("localhost"));
        }
    }
}
