/*
 * Event data naming the encryption protocol now in use, or "None" after a plain connect.
 */
using System;

namespace System.Net
{
    public class EncryptedEventArgs : EventArgs
    {
        public string Protocol { get; private set; }

        public EncryptedEventArgs(string protocol)
        {
            Protocol = protocol;
        }
    }
}
