/*
 * Gives tests a one-shot server and a UTF-8 byte helper. Start returns a free loopback port
 * together with the task that accepts and handles a single connection, which the test can wait on.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace SystemNet.Tests
{
    /// <summary>
    /// A TCP server on 127.0.0.1 that hands its first accepted socket to the test.
    /// </summary>
    static class Server
    {
        public static (ushort port, Task task) Start(Action<Socket> handle)
        {
            // Port 0 lets the system choose a free port, which is read back from LocalEndpoint
            // after Start.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var task = Task.Run(() =>
            {
                using var socket = listener.AcceptSocket();
                // The listener stops after the first accept, so any later connect is refused. The
                // socket is disposed when handle returns.
                listener.Stop();
                handle(socket);
            });
            return ((ushort)((IPEndPoint)listener.LocalEndpoint).Port, task);
        }

        public static byte[] Bytes(string text) => System.Text.Encoding.UTF8.GetBytes(text);
    }
}
