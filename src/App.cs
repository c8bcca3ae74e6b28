/*
 * Sets a new MainPage as the Xamarin.Forms application's root page.
 */
using Xamarin.Forms;

namespace FTP_Manager
{
    public class App : Application
    {
        public App()
        {
            MainPage = new MainPage();
        }
    }
}
