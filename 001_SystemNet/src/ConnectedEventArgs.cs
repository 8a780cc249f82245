/*
 * Event data naming the host and port that a NetworkClient has just connected to.
 */
using System;

namespace System.Net
{
    public class ConnectedEventArgs : EventArgs
    {
        public string Host { get; private set; }
        public ushort Port { get; private set; }

        public ConnectedEventArgs(string host, ushort port)
        {
            Host = host;
            Port = port;
        }
    }
}
