/*
 * Checks the start. With no stored login, the login page opens, and Cancel leads to the Sftp page
 * with Sftp marked current in the menu. A later start with the same properties file reconnects to
 * the saved address and lists the home folder.
 */
using System.IO;
using Xunit;

namespace SFTPManager.Tests
{
    public class StartTests
    {
        [Fact]
        public void StartWithoutLoginOpensTheLoginPageThenTheMenu()
        {
            using var app = new AppSession();

            Assert.Contains("entryUserName", app.Do());
            var screen = app.Do("buttonCancel");

            Assert.Contains("== Sftp", screen);
            // The > marks the current page.
            Assert.Contains("listViewMenu:\n  > Sftp\n  - Settings", screen);
        }

        [Fact]
        public void SavedAddressReconnectsOnTheNextStart()
        {
            string properties;
            using (var app = new AppSession())
            {
                app.Open();
                properties = app.Properties;
            }

            using var again = new AppSession(properties);
            var screen = again.Do();

            Assert.DoesNotContain("entryUserName", screen);
            Assert.Contains($"entryAddress: \"sftp://127.0.0.1{AppSession.Home}\"", screen);
            Assert.Contains("- " + again.RemoteName, screen);
        }
    }
}
