using Renci.SshNet;
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace SFTP_Manager.Utilities
{
    public static class NetUtilities
    {
        private const int DefaultPort = 22;

        /// <summary>
        /// Connects to the address's host, on port 22 when the address names none. A socket error
        /// comes back as a NetworkException that carries its SocketError.
        /// </summary>
        public static async Task<SftpClient> ConnectAsync(Uri address, NetworkCredential credential)
        {
            var client = new SftpClient(address.Host, address.Port < 0 ? DefaultPort : address.Port, credential.UserName, credential.Password);
            try
            {
                await Task.Run(() => client.Connect()).ConfigureAwait(false);
            }
            catch (SocketException ex)
            {
                client.Dispose();
                throw new NetworkException(ex.Message, ex.SocketErrorCode, ex);
            }
            return client;
        }
    }
}
