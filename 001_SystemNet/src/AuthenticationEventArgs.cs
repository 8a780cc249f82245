/*
 * Event data carrying one network credential, set at construction and read-only afterwards.
 */
using System;

namespace System.Net
{
    public class AuthenticationEventArgs : EventArgs
    {
        public NetworkCredential Credential { get; private set; }

        public AuthenticationEventArgs(NetworkCredential credential)
        {
            Credential = credential;
        }
    }
}
