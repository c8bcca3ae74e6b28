/*
 * Checks transfers between the server's docs folder and the device storage: downloading a
 * selection into Download, uploading picked files and a picked folder, and cancelling a running
 * download. Each test works on a fresh docs session and compares directory trees as strings from
 * AppSession.Tree.
 */
using System.IO;
using System.Linq;
using FTP_Manager.Views;
using Xamarin.Forms;
using Xunit;

namespace FTP_Manager.Tests
{
    public class TransferTests
    {
        [Fact]
        public void DownloadSelectedFileAndFolder()
        {
            using (var app = AppSession.Docs())
            {
                var download = Path.Combine(app.Storage, "Download");
                // The existing file holds "old", so the content check below proves that a download
                // overwrites it.
                File.WriteAllText(Path.Combine(download, "b.txt"), "old");
                app.Select("src", "b.txt");
                app.Act(() => app.Menu("toolBarButtonDownload"), 2);
                // The hidden src/.h is not among the downloaded files.
                Assert.Equal("b.txt src src/sub src/sub/c.txt", AppSession.Tree(download));
                Assert.Equal("b", File.ReadAllText(Path.Combine(download, "b.txt")));
                Assert.Equal("c", File.ReadAllText(Path.Combine(download, "src", "sub", "c.txt")));
                Assert.Empty(app.Activity.Alerts);
            }
        }

        [Fact]
        public void UploadPickedFiles()
        {
            using (var app = AppSession.Docs())
            {
                app.Menu("toolBarButtonUpload");
                // Cancelling the picker must return to the navigation page and upload nothing.
                app.PickerButton("Cancel");
                Assert.Same(app.Find<NavigationPage>("navigationPage"), app.Page.Detail);

                app.Menu("toolBarButtonUpload");
                app.Pick("up1.txt");
                app.Pick("up2.txt");
                app.Act(() => app.PickerButton("Select"), 2);
                Assert.Same(app.Find<NavigationPage>("navigationPage"), app.Page.Detail);
                Assert.Equal("b.txt src src/.h src/sub src/sub/c.txt up1.txt up2.txt", AppSession.Tree(Path.Combine(app.Server, "docs")));
                Assert.Equal("2", File.ReadAllText(Path.Combine(app.Server, "docs", "up2.txt")));
            }
        }

        [Fact]
        public void UploadPickedFolder()
        {
            using (var app = AppSession.Docs())
            {
                app.Menu("toolBarButtonUploadFolder");
                // Pressing Select with nothing picked must leave the server tree unchanged.
                app.Act(() => app.PickerButton("Select"), 2);
                Assert.Equal("b.txt src src/.h src/sub src/sub/c.txt", AppSession.Tree(Path.Combine(app.Server, "docs")));

                app.Menu("toolBarButtonUploadFolder");
                app.Pick("folder");
                app.Act(() => app.PickerButton("Select"), 2);
                Assert.Equal("b.txt folder folder/sub folder/sub/y.txt src src/.h src/sub src/sub/c.txt", AppSession.Tree(Path.Combine(app.Server, "docs")));
                Assert.Contains("folder", app.Listed.Split(' '));
            }
        }

        [Fact]
        public void CancelEndsTransfer()
        {
            using (var app = AppSession.Docs())
            {
                Directory.CreateDirectory(Path.Combine(app.Server, "docs", "many"));
                // Five hundred files make the download last long enough to be cancelled partway
                // through.
                for (var i = 0; i < 500; i++)
                    File.WriteAllText(Path.Combine(app.Server, "docs", "many", i + ".txt"), "x");
                app.Act(() => app.Click("appBarButtonRefresh"));
                app.Select("many");
                app.Act(() =>
                {
                    app.Menu("toolBarButtonDownload");
                    // The loop waits for progress text so that the cancel button is pressed while
                    // the transfer is still running.
                    AppSession.Until(() => !string.IsNullOrEmpty(((LoadingView)app.Content).ProcessingExtraText));
                    AppSession.Click(((LoadingView)app.Content).FindByName<Button>("buttonCancel"));
                }, 2);
                Assert.Equal(new[] { "Operation canceled" }, app.Activity.Alerts);
                Assert.Contains("many", app.Listed.Split(' '));
                // Fewer than 500 files proves the download stopped early. GetFiles would throw if
                // the many folder were missing, so this also requires that the folder was created.
                Assert.True(Directory.GetFiles(Path.Combine(app.Storage, "Download", "many")).Length < 500);
            }
        }
    }
}
