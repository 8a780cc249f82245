/*
 * A plain Exception subclass that takes only a message.
 */
using System;

namespace SFTP_Manager.Utilities
{
    public class FileMovedException : Exception
    {
        public FileMovedException(string message)
            : base(message)
        {
        }
    }
}
