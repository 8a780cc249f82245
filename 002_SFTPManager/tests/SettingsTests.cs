/*
 * Checks that the settings switches are saved in the properties file and return in a later
 * session. It also checks that showing hidden files lists dot entries, and that anonymous login
 * drops the stored user, so the server refuses access.
 */
using Xunit;

namespace SFTPManager.Tests
{
    public class SettingsTests
    {
        [Fact]
        public void SettingsAreKeptAcrossStartsAndHiddenFilesShowWhenOn()
        {
            string properties;
            using (var app = new AppSession())
            {
                app.Do("buttonCancel");
                Assert.Contains("== Settings", app.Do("listViewMenu Settings"));
                var screen = app.Do("switchIsShowHiddenFile", "switchAnnonymousLogin");
                Assert.Contains("switchIsShowHiddenFile [on]", screen);
                Assert.Contains("switchAnnonymousLogin [on]", screen);
                properties = app.Properties;
            }

            using var again = new AppSession(properties);
            AppSession.Make(again.Remote, ".hidden", ".dir/", "shown");
            again.Do("buttonCancel");
            Assert.Contains("switchIsShowHiddenFile [on]", again.Do("listViewMenu Settings"));
            // Anonymous login is turned off again and the login page is opened, so Open enters the
            // SFTP user before connecting.
            again.Do("switchAnnonymousLogin", "listViewMenu Sftp", "appBarButtonLogin");
            // .dir and .hidden now show, with the folder still first.
            Assert.Contains("listView:\n  - .dir\n  - .hidden 7\n  - shown 5\n", again.Open());
        }

        [Fact]
        public void AnonymousLoginReplacesTheStoredCredential()
        {
            using var app = new AppSession();
            app.Do("entryUserName " + AppSession.User, "entryPassword " + AppSession.Password, "buttonOk");
            app.Do("listViewMenu Settings", "switchAnnonymousLogin", "listViewMenu Sftp");

            // Access denied shows that the stored user was not sent.
            Assert.Contains("labelMessage: Access denied.", app.Do("entryAddress sftp://127.0.0.1"));
        }
    }
}
