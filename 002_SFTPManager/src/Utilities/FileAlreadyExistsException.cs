/*
 * A plain Exception subclass that takes only a message.
 */
using System;

namespace SFTP_Manager.Utilities
{
    public class FileAlreadyExistsException : Exception
    {
        public FileAlreadyExistsException(string message)
            : base(message)
        {
        }
    }
}
