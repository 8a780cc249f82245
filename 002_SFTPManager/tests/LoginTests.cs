/*
 * Checks that a credential saved with OK survives into a new session using the same properties
 * file. It also checks that the login page shows the saved credential with the password masked,
 * and that Cancel keeps the saved one.
 */
using Xunit;

namespace SFTPManager.Tests
{
    public class LoginTests
    {
        [Fact]
        public void OkKeepsTheCredentialForLaterStartsAndCancelKeepsTheOldOne()
        {
            string properties;
            using (var app = new AppSession())
            {
                app.Do("entryUserName nobody", "entryPassword wrong", "buttonOk");
                var screen = app.Do("appBarButtonLogin");
                Assert.Contains("entryUserName: \"nobody\"", screen);
                // Five stars for the five letters of wrong.
                Assert.Contains("entryPassword: \"*****\"", screen);
                app.Do("entryUserName " + AppSession.User, "entryPassword " + AppSession.Password, "buttonOk");
                app.Do("appBarButtonLogin", "entryUserName other", "buttonCancel");
                properties = app.Properties;
            }

            using var again = new AppSession(properties);
            Assert.DoesNotContain("entryUserName", again.Do());
            Assert.Contains("- " + again.RemoteName, again.Do("entryAddress sftp://127.0.0.1"));
        }
    }
}
