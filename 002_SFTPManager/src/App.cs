/*
 * Makes MainPage the root page, has it load its state when the app starts, and has it save that
 * state when the app goes to sleep.
 */
using Xamarin.Forms;

namespace SFTP_Manager
{
    public class App : Application
    {
        public App()
        {
            MainPage = new MainPage();
        }

        protected override async void OnStart()
        {
            await ((MainPage)MainPage).LoadStateAsync().ConfigureAwait(false);
        }

        protected override async void OnSleep()
        {
            await ((MainPage)MainPage).SaveStateAsync().ConfigureAwait(false);
        }
    }
}
