using System;
using System.Diagnostics;
using System.IO;
using Host;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SFTPManager.Tests
{
    /// <summary>
    /// The real App on the stand-in host, driven through its screen, against the local sshd
    /// (../sftp-server.sh). Each session has its own properties file unless it is handed one, its
    /// own device storage, and a folder of its own in the SFTP user's home.
    /// </summary>
    public sealed class AppSession : IDisposable
    {
        public const string User = "sftpuser";
        public const string Password = "sftppass";
        public const string Home = "/home/" + User;

        public AppSession(string properties = null)
        {
            Properties = properties ?? Path.GetTempFileName() + ".xml";
            Storage = Directory.CreateTempSubdirectory().FullName;
            Remote = Path.Combine(Home, "t-" + Guid.NewGuid().ToString("N").Substring(0, 8));
            Make(Remote);
            Environment.SetEnvironmentVariable("SFTP_MANAGER_PROPERTIES", Properties);
            Environment.SetEnvironmentVariable("EXTERNAL_STORAGE", Storage);
            Screen.Start(() => new SFTP_Manager.App());
        }

        public string Properties { get; }
        public string Storage { get; }
        public string Remote { get; }
        public string RemoteName => Path.GetFileName(Remote);

        /// <summary>Enters each line, waits until the app is done, and returns the screen.</summary>
        public string Do(params string[] lines)
        {
            foreach (var line in lines)
            {
                Screen.Enter(line);
                Screen.WaitIdle();
            }
            return Screen.Show();
        }

        /// <summary>Waits until the screen shows the given text, and returns it.</summary>
        public string WaitFor(string text)
        {
            var screen = Host.Screen.Show();
            for (var i = 0; i < 200 && !screen.Contains(text); i++)
            {
                System.Threading.Thread.Sleep(50);
                screen = Host.Screen.Show();
            }
            return screen;
        }

        /// <summary>Logs in with the SFTP user and opens this session's remote folder.</summary>
        public string Open()
        {
            if (Screen.Show().Contains("entryUserName"))
                Do("entryUserName " + User, "entryPassword " + Password, "buttonOk");
            return Do("entryAddress sftp://127.0.0.1", "listView " + RemoteName);
        }

        /// <summary>Makes a root with files (content: their name) and folders (ending in /), owned by the SFTP user.</summary>
        public static void Make(string root, params string[] entries)
        {
            Directory.CreateDirectory(root);
            foreach (var entry in entries)
            {
                var path = Path.Combine(root, entry);
                if (entry.EndsWith("/"))
                    Directory.CreateDirectory(path);
                else
                    File.WriteAllText(path, Path.GetFileName(entry));
            }
            Process.Start("chown", $"-R {User}:{User} {root}").WaitForExit();
        }

        public void Dispose()
        {
            Screen.WaitIdle();
            Screen.Sleep();
            Directory.Delete(Remote, true);
            Directory.Delete(Storage, true);
        }
    }
}
