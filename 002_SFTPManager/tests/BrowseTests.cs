/*
 * Checks browsing on a live SFTP server through AppSession. A tapped folder opens, and both
 * appBarButtonBack and back return to its parent. Refresh reconnects to the home folder without
 * adding a connection. In select mode, tapped rows are marked and Select all marks the rest. Each
 * test builds its own remote tree and reads the screen text.
 */
using System.Linq;
using System.Net.NetworkInformation;
using Xunit;

namespace SFTPManager.Tests
{
    public class BrowseTests
    {
        [Fact]
        public void FolderTapOpensItAndBothBacksGoUp()
        {
            using var app = new AppSession();
            AppSession.Make(app.Remote, "sub/", "sub/inner.txt");
            app.Open();

            var screen = app.Do("listView sub");
            Assert.Contains($"entryAddress: \"sftp://127.0.0.1{app.Remote}/sub\"", screen);
            // The 9 is the size of inner.txt, since Make writes each file's own name as its
            // content.
            Assert.Contains("listView:\n  - inner.txt 9\n", screen);

            Assert.Contains($"entryAddress: \"sftp://127.0.0.1{app.Remote}\"", app.Do("appBarButtonBack"));
            app.Do("listView sub");
            Assert.Contains($"entryAddress: \"sftp://127.0.0.1{app.Remote}\"", app.Do("back"));
        }

        [Fact]
        public void RefreshConnectsAgainAndListsTheHomeFolder()
        {
            using var app = new AppSession();
            app.Open();
            AppSession.Make(app.Remote, "new.txt");
            // Counted after Open, so the session's own connection is already included; an equal
            // count after refresh means no second connection was left open.
            var connections = SftpConnections();

            var screen = app.Do("appBarButtonRefresh");

            Assert.Contains($"entryAddress: \"sftp://127.0.0.1{AppSession.Home}\"", screen);
            Assert.Contains("- new.txt 7", app.Do("listView " + app.RemoteName));
            Assert.Equal(connections, SftpConnections());
        }

        /// <summary>
        /// Counts every established connection to a port 22 on the machine, not only the app's, so
        /// only the equality of two counts is meaningful.
        /// </summary>
        static int SftpConnections() => IPGlobalProperties.GetIPGlobalProperties().GetActiveTcpConnections()
            .Count(c => c.RemoteEndPoint.Port == 22 && c.State == TcpState.Established);

        [Fact]
        public void SelectModeMarksTappedRowsAndSelectAllMarksEveryRow()
        {
            using var app = new AppSession();
            AppSession.Make(app.Remote, "a.txt", "b.txt", "c/");
            app.Open();

            var screen = app.Do("appBarButtonSelect", "listView a.txt", "listView c");
            Assert.Contains("listView:\n  - c ✓\n  - a.txt 5 ✓\n  - b.txt 5\n", screen);
            Assert.Contains("toolBarButtonCopy [Copy]\n", screen);
            Assert.Contains("toolBarButtonDownload [Download]\n", screen);

            screen = app.Do("listView a.txt", "appBarButtonSelectAll");
            Assert.Contains("listView:\n  - c ✓\n  - a.txt 5 ✓\n  - b.txt 5 ✓\n", screen);

            screen = app.Do("appBarButtonSelect");
            Assert.Contains("listView:\n  - c\n  - a.txt 5\n  - b.txt 5\n", screen);
            Assert.Contains("toolBarButtonCopy [Copy] (disabled)", screen);
        }
    }
}
