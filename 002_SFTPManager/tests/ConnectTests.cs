using System.IO;
using Xunit;

namespace SFTPManager.Tests
{
    public class ConnectTests
    {
        [Fact]
        public void AddressListsTheHomeFolderFoldersFirstWithoutHiddenFiles()
        {
            using var app = new AppSession();
            AppSession.Make(app.Remote, "a.txt", "b/", ".hidden", ".hid/", "c/");
            app.Do("entryUserName " + AppSession.User, "entryPassword " + AppSession.Password, "buttonOk");

            var screen = app.Do("entryAddress 127.0.0.1", "listView " + app.RemoteName);

            Assert.Contains($"entryAddress: \"sftp://127.0.0.1{app.Remote}\"", screen);
            // b and c come before a.txt although a sorts first, so folders lead.
            Assert.Contains("listView:\n  - b\n  - c\n  - a.txt 5\n", screen);
            Assert.DoesNotContain("hid", screen);
            Assert.DoesNotContain("(disabled)", screen.Substring(0, screen.IndexOf("toolBarButtonCopy")));
        }

        [Fact]
        public void AddressButtonConnectsToo()
        {
            using var app = new AppSession();
            // Open's screen is inside the empty session folder, so its name is absent until the
            // address button lists the home folder again.
            Assert.DoesNotContain("- " + app.RemoteName, app.Open());

            var screen = app.Do("buttonAddress");

            Assert.Contains("- " + app.RemoteName, screen);
        }

        [Theory]
        [InlineData("http://127.0.0.1", "The link is not supported. Use an sftp:// address.")]
        [InlineData("sftp://127.0.0.1:1", "The connection was refused.")]
        [InlineData("sftp://127.0.0.1", "Access denied.")]
        public void MistakesShowTheirMessage(string address, string message)
        {
            using var app = new AppSession();
            // The wrong password is stored first, so the bare sftp address ends in Access denied,
            // while port 1 has no server to answer.
            app.Do("entryUserName " + AppSession.User, "entryPassword wrong", "buttonOk");

            Assert.Contains("labelMessage: " + message, app.Do("entryAddress " + address));
        }

        [Fact]
        public void EmptyAddressConnectsNothing()
        {
            using var app = new AppSession();
            app.Do("buttonCancel");

            var screen = app.Do("entryAddress");

            // Create folder stays disabled and no message or working mark appears, so no
            // connection was tried.
            Assert.Contains("toolBarButtonCreateFolder [Create folder] (disabled)", screen);
            Assert.DoesNotContain("labelMessage", screen);
            Assert.DoesNotContain("(working)", screen);
        }
    }
}
