/*
 * Event data naming the host and port a NetworkClient was using when its socket was disposed.
 */
using System;

namespace System.Net
{
    public class DisconnectedEventArgs : EventArgs
    {
        public string Host { get; private set; }
        public ushort Port { get; private set; }

        public DisconnectedEventArgs(string host, ushort port)
        {
            Host = host;
            Port = port;
        }
    }
}
