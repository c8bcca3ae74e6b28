/*
 * Captures console output while an app session starts and restarts, then checks the logged lines.
 * The original writer is restored in finally, so later tests still write to the real console even
 * if an assertion fails. Permissions must be requested exactly once across both starts, while the
 * main activity must be displayed twice.
 */
using Xamarin.Forms;
using Xunit;

namespace FTP_Manager.Tests
{
    public class StartTests
    {
        [Fact]
        public void StartShowsFtpScreenAndAsksPermissionsOnce()
        {
            var output = new System.IO.StringWriter();
            var console = System.Console.Out;
            // Output is redirected before the session is created, so the lines written at startup
            // are captured too.
            System.Console.SetOut(output);
            try
            {
                using (var app = new AppSession())
                {
                    Assert.IsType<FTP_Manager.Views.FtpView>(app.Content);
                    Assert.Equal("Ftp", app.Find<ContentPage>("contentPage").Title);
                    app.Restart();
                    Assert.IsType<MainPage>(app.Page);
                }
            }
            finally
            {
                System.Console.SetOut(console);
            }
            var lines = output.ToString().Split('\n');
            Assert.Single(lines, l => l.StartsWith("Permissions requested (0): android.permission.READ_EXTERNAL_STORAGE, android.permission.WRITE_EXTERNAL_STORAGE, android.permission.INTERNET"));
            // The two display lines come from the first start and from Restart.
            Assert.Equal(2, System.Array.FindAll(lines, l => l.StartsWith("Displayed FTP_Manager.Droid.MainActivity with FTP_Manager.MainPage")).Length);
        }
    }
}
