/*
 * The exception RenameFileAsync throws, with the target path as its message, when that path
 * already exists.
 */
using System;

namespace SFTP_Manager.Utilities
{
    public class SftpPathAlreadyExistsException : Exception
    {
        public SftpPathAlreadyExistsException(string message)
            : base(message)
        {
        }
    }
}
