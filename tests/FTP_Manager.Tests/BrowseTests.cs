using System.IO;
using FTP_Manager.Pages;
using FTP_Manager.Utilities;
using FTP_Manager.Views;
using Xamarin.Forms;
using Xunit;

namespace FTP_Manager.Tests
{
    public class BrowseTests
    {
        /// <summary>
        /// Builds the served tree right after the server starts and before any connect. Mode is
        /// passed on to AppSession.Serve, so "tls" and "implicit" give FTPS servers.
        /// </summary>
        private static AppSession Serve(string mode = "plain")
        {
            var app = new AppSession();
            app.Serve(mode);
            Directory.CreateDirectory(Path.Combine(app.Server, "docs", "sub"));
            File.WriteAllText(Path.Combine(app.Server, ".hidden"), "h");
            File.WriteAllText(Path.Combine(app.Server, "a.txt"), "a");
            File.WriteAllText(Path.Combine(app.Server, "docs", "b.txt"), "b");
            return app;
        }

        [Fact]
        public void SideMenuShowsSettingsAndBackReturnsToFtp()
        {
            using (var app = new AppSession())
            {
                // Setting taps the second row of the side menu, so this call alone switches the
                // content to the settings view.
                app.Setting<Switch>("switchIsAutoConnect");
                Assert.Equal("Settings", app.Find<ContentPage>("contentPage").Title);
                Assert.False(app.Find<Grid>("gridAddress").IsVisible);
                Assert.False(app.Find<Grid>("gridToolBar").IsVisible);

                Assert.True(app.Back());
                Assert.IsType<FtpView>(app.Content);
                Assert.True(app.Find<Grid>("gridAddress").IsVisible && app.Find<Grid>("gridToolBar").IsVisible);
            }
        }

        [Fact]
        public void ConnectListsFoldersBeforeFilesAndHiddenFilesPerSetting()
        {
            using (var app = Serve())
            {
                app.Connect("127.0.0.1");
                Assert.Equal("docs a.txt", app.Listed);
                Assert.Equal("ftp://127.0.0.1/", app.Find<Entry>("entryAddress").Text);

                app.Act(() => app.Click("buttonAddress"));
                Assert.Equal("docs a.txt", app.Listed);

                app.Connect("ftp://127.0.0.1/docs");
                Assert.Equal("sub b.txt", app.Listed);
                Assert.Equal("ftp://127.0.0.1/docs", app.Find<Entry>("entryAddress").Text);

                // Back leaves Settings before the reconnect, because Listed is null unless the
                // content is an FtpView.
                app.Setting<Switch>("switchIsShowHiddenFile").IsToggled = true;
                app.Back();
                app.Connect("127.0.0.1/");
                Assert.Equal("docs .hidden a.txt", app.Listed);

                // Waits on the message with Until rather than Act, so this step doesn't depend on
                // the refresh button being enabled again.
                AppSession.Type(app.Find<Entry>("entryAddress"), "http://127.0.0.1/");
                AppSession.Until(() => app.Message == "Protocol not supported");
            }
        }

        [Fact]
        public void NoServerOrWrongPasswordIsUnableToLoad()
        {
            using (var app = new AppSession())
            {
                // No server is running yet, so this connect must end with a message instead of a
                // listing.
                app.Connect("127.0.0.1");
                Assert.Equal("Unable to load", app.Message);

                app.Serve();
                app.Click("appBarButtonLogin");
                var login = (LoginPage)app.Page.Detail;
                login.FindByName<Entry>("entryPassword").Text = "wrong";
                AppSession.Click(login.FindByName<Button>("buttonOk"));
                // Clicking OK stores the password at once, and LoginPage.Load reads it back before
                // any connect. The next connect with that password must fail.
                Assert.Equal("wrong", LoginPage.Load().Password);
                app.Connect("127.0.0.1");
                Assert.Equal("Unable to load", app.Message);
            }
        }

        [Fact]
        public void TapOpensFolderAndBackGoesUpToRoot()
        {
            using (var app = Serve())
            {
                app.Connect("127.0.0.1");
                // A tap on a folder row loads that folder, so the tap goes through Act to wait for
                // the listing.
                app.Act(() => app.Tap("docs"));
                Assert.Equal("ftp://127.0.0.1/docs", app.Find<Entry>("entryAddress").Text);
                app.Act(() => app.Tap("sub"));
                // An empty folder gives the empty string, because Listed joins no names.
                Assert.Equal("", app.Listed);

                app.Act(() => app.Click("appBarButtonBack"));
                Assert.Equal("sub b.txt", app.Listed);
                // Android back inside a folder goes up one level, the same as the app bar back
                // button.
                app.Act(() => app.Back());
                Assert.Equal("docs a.txt", app.Listed);

                Assert.True(app.Back());
                // Not wrapped in Act, because at the root the address and the listing are expected
                // to stay as they are.
                app.Click("appBarButtonBack");
                Assert.Equal("ftp://127.0.0.1/", app.Find<Entry>("entryAddress").Text);
                Assert.Equal("docs a.txt", app.Listed);
            }
        }

        [Fact]
        public void RefreshListsWhatChanged()
        {
            using (var app = Serve())
            {
                app.Connect("127.0.0.1/docs");
                // The file is written into the served folder after the listing was loaded, so only
                // the refresh can show it.
                File.WriteAllText(Path.Combine(app.Server, "docs", "c.txt"), "c");
                app.Act(() => app.Click("appBarButtonRefresh"));
                Assert.Equal("sub b.txt c.txt", app.Listed);
            }
        }

        [Fact]
        public void LoginSaveKeepsCredentialsAndCancelKeepsOldOnes()
        {
            using (var app = Serve())
            {
                app.Click("appBarButtonLogin");
                var login = (LoginPage)app.Page.Detail;
                Assert.Equal("ftp", login.FindByName<Entry>("entryLogin").Text);
                login.FindByName<Entry>("entryPassword").Text = "other";
                AppSession.Click(login.FindByName<Button>("buttonCancel"));
                Assert.Same(app.Find<NavigationPage>("navigationPage"), app.Page.Detail);
                Assert.Equal("ftp@ftp.com", LoginPage.Load().Password);

                app.Click("appBarButtonLogin");
                login = (LoginPage)app.Page.Detail;
                login.FindByName<Entry>("entryLogin").Text = "ftp";
                // Type also sends Completed, which saves the login the way OK does. Restart stops
                // and starts the activity, so the checks that follow read values that were saved
                // on stop and loaded again.
                AppSession.Type(login.FindByName<Entry>("entryPassword"), "ftp@ftp.com");
                app.Restart();
                Assert.Equal("ftp", LoginPage.Load().UserName);
                Assert.True(Application.Current.Properties.ContainsKey("Password"));
                app.Connect("127.0.0.1");
                Assert.Equal("docs a.txt", app.Listed);
            }
        }

        [Fact]
        public void SettingsChooseProtocolAndPersist()
        {
            using (var app = Serve())
            {
                app.Setting<Switch>("switchIsAutoConnect").IsToggled = false;
                app.Back();
                app.Connect("127.0.0.1");
                Assert.Equal("Unable to load", app.Message);

                app.Restart();
                Assert.False(app.Setting<Switch>("switchIsAutoConnect").IsToggled);
                Assert.True(app.Setting<Switch>("switchIsSslTlsEnabled").IsToggled);
                app.Setting<Switch>("switchIsSslTlsEnabled").IsToggled = false;
                // Index 1 of the FTPS mode picker is Implicit, as the check after the next restart
                // shows.
                app.Setting<Picker>("pickerFtpsMode").SelectedIndex = 1;
                app.Restart();
                Assert.False(app.Setting<Switch>("switchIsSslTlsEnabled").IsToggled);
                Assert.Equal("Implicit", app.Setting<Picker>("pickerFtpsMode").SelectedItem);
            }
        }

        /// <summary>
        /// Pairs each server mode with a picker index: tls with 0, and implicit, served on port
        /// 990, with 1.
        /// </summary>
        [Theory]
        [InlineData("tls", 0)]
        [InlineData("implicit", 1)]
        public void TlsServerListsOverFtps(string mode, int pickerIndex)
        {
            using (var app = Serve(mode))
            {
                app.Setting<Switch>("switchIsAutoConnect").IsToggled = false;
                app.Setting<Picker>("pickerFtpsMode").SelectedIndex = pickerIndex;
                app.Back();
                app.Connect("127.0.0.1");
                Assert.Equal("ftps://127.0.0.1/", app.Find<Entry>("entryAddress").Text);
                Assert.Equal("docs a.txt", app.Listed);

                // The certificate names 127.0.0.1, so it is rejected for localhost: Auto connect doesn't fall back to plain ftp.
                app.Setting<Switch>("switchIsAutoConnect").IsToggled = true;
                app.Back();
                app.Connect("localhost");
                Assert.Equal("Unable to load", app.Message);
            }
        }

        [Fact]
        public void PathHelpers()
        {
            // BackPath trims a trailing slash before it cuts. For example, "/a/b/" gives "/a", and
            // "/a" gives "/" because its only slash is at index 0.
            Assert.Equal("/", NetworkResource.BackPath("/"));
            Assert.Equal("/", NetworkResource.BackPath("/a"));
            Assert.Equal("/a", NetworkResource.BackPath("/a/b/"));
            // GetFullPath trims the folder's trailing slash first, so "/" and "/a/" don't give a
            // double slash.
            Assert.Equal("/x", NetworkResource.GetFullPath("/", "x"));
            Assert.Equal("/a/x", NetworkResource.GetFullPath("/a/", "x"));
            Assert.Equal("b", NetworkResource.GetName("/a/b/"));
            Assert.Equal("c.txt", NetworkResource.GetName("/tmp/c.txt"));
            Assert.Equal("/a", NetworkResource.GetDir("/a/c.txt"));
            // Only a leading match is swapped: "/a/src" is cut from "/a/src/x", and "/b/src" is
            // put before the rest, "/x".
            Assert.Equal("/b/src/x", NetworkResource.ReplacePathSegment("/a/src/x", "/a/src", "/b/src"));
        }
    }
}
