using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using Android.App;
using FTP_Manager.Views;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace FTP_Manager.Tests
{
    /// <summary>
    /// The app started through the launcher with fresh data and external storage folders, an FTP
    /// server on 127.0.0.1 when a test asks for one, and the user's actions on the screen.
    /// </summary>
    public sealed class AppSession : IDisposable
    {
        public readonly string Root = Directory.CreateTempSubdirectory().FullName;
        public string Server => Path.Combine(Root, "server");
        public string Storage => Path.Combine(Root, "storage");
        public FormsAppCompatActivity Activity { get; private set; }
        public MainPage Page => (MainPage)Application.Current.MainPage;
        private Process _server;
        private int _unlocks;

        public AppSession()
        {
            Directory.CreateDirectory(Server);
            Directory.CreateDirectory(Path.Combine(Storage, "Download"));
            System.Environment.SetEnvironmentVariable("ANDROID_DATA", Path.Combine(Root, "android"));
            System.Environment.SetEnvironmentVariable("EXTERNAL_STORAGE", Storage);
            Start();
        }

        public void Start()
        {
            Activity = (FormsAppCompatActivity)Launcher.Start(typeof(App).Assembly);
            Find<Button>("appBarButtonRefresh").PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == nameof(Button.IsEnabled) && ((Button)s).IsEnabled)
                    Interlocked.Increment(ref _unlocks);
            };
        }

        /// <summary>
        /// Acts, then waits until the screen has been unlocked that many times.
        /// </summary>
        public void Act(Action action, int unlocks = 1)
        {
            var target = _unlocks + unlocks;
            action();
            Until(() => _unlocks >= target);
        }

        public void Restart()
        {
            Launcher.Stop(Activity);
            Start();
        }

        /// <summary>
        /// Serves Server over plain FTP, explicit FTPS ("tls") or implicit FTPS on port 990 ("implicit").
        /// </summary>
        public void Serve(string mode = "plain")
        {
            var port = 21;
            var start = new ProcessStartInfo("/usr/bin/python3", $"ftp_server.py {Server} {mode}");

            if (mode == "implicit")
            {
                port = 990;
                Directory.CreateDirectory("/var/run/vsftpd/empty");
                File.WriteAllText(Path.Combine(Root, "vsftpd.conf"), string.Join("\n", "listen=YES", "listen_address=127.0.0.1",
                    "listen_port=990", "background=NO", "anonymous_enable=YES", "anon_root=" + Server,
                    "ssl_enable=YES", "implicit_ssl=YES", "allow_anon_ssl=YES", "force_anon_logins_ssl=YES", "force_anon_data_ssl=YES",
                    "rsa_cert_file=" + Path.GetFullPath("server.pem"), "seccomp_sandbox=NO", "ssl_ciphers=HIGH", "require_ssl_reuse=NO", ""));
                start = new ProcessStartInfo("/usr/sbin/vsftpd", Path.Combine(Root, "vsftpd.conf"));
            }

            _server = Process.Start(start);
            Until(() => { using (new TcpClient("127.0.0.1", port)) return true; });
        }

        /// <summary>
        /// The app connected to a served "docs" folder (b.txt, src/.h, src/sub/c.txt) beside an
        /// empty "dst", with up1.txt, up2.txt and folder/sub/y.txt on external storage.
        /// </summary>
        public static AppSession Docs()
        {
            var app = new AppSession();
            app.Serve();
            Directory.CreateDirectory(Path.Combine(app.Server, "docs", "src", "sub"));
            Directory.CreateDirectory(Path.Combine(app.Server, "dst"));
            File.WriteAllText(Path.Combine(app.Server, "docs", "b.txt"), "b");
            File.WriteAllText(Path.Combine(app.Server, "docs", "src", ".h"), "h");
            File.WriteAllText(Path.Combine(app.Server, "docs", "src", "sub", "c.txt"), "c");
            Directory.CreateDirectory(Path.Combine(app.Storage, "folder", "sub"));
            File.WriteAllText(Path.Combine(app.Storage, "up1.txt"), "1");
            File.WriteAllText(Path.Combine(app.Storage, "up2.txt"), "2");
            File.WriteAllText(Path.Combine(app.Storage, "folder", "sub", "y.txt"), "y");
            app.Connect("127.0.0.1/docs");
            return app;
        }

        public T Find<T>(string name) => Page.FindByName<T>(name);

        /// <summary>
        /// Chooses Settings in the side menu and returns the named control of the settings view.
        /// </summary>
        public T Setting<T>(string name)
        {
            if (!(Content is SettingsView))
                Tap(Find<ListView>("listViewMenu"), 1);
            return ((SettingsView)Content).FindByName<T>(name);
        }

        /// <summary>
        /// Runs the user's action on the main thread, as Android delivers input.
        /// </summary>
        public static void OnMainThread(Action action) => Device.BeginInvokeOnMainThread(action);

        public static void Click(Button button) => OnMainThread(() => ((IButtonController)button).SendClicked());

        public void Click(string name) => Click(Find<Button>(name));

        public void Menu(string name) => OnMainThread(() => ((IMenuItemController)Find<MenuItem>(name)).Activate());

        public static void Type(Entry entry, string text) => OnMainThread(() =>
        {
            entry.Text = text;
            entry.SendCompleted();
        });

        /// <summary>
        /// Presses Android back; true when the app handled it.
        /// </summary>
        public bool Back()
        {
            var handled = false;
            OnMainThread(() => handled = Page.SendBackButtonPressed());
            return handled;
        }

        public object Content => Find<Frame>("frameContent").Content;

        public FileSystemView List => ((FtpView)Content).FileSystemView;

        public string Listed => Content is FtpView ? string.Join(" ", List.Items.Select(i => i.Name)) : null;

        public string Message => (Content as MessageView)?.Message;

        /// <summary>
        /// Types the address and waits until the folder list or a message shows.
        /// </summary>
        public void Connect(string address) => Act(() => Type(Find<Entry>("entryAddress"), address));

        public static void Tap(ListView listView, int index)
        {
            OnMainThread(() => listView.NotifyRowTapped(index, ((ITemplatedItemsView<Cell>)listView).TemplatedItems[index]));
        }

        /// <summary>
        /// Taps the row of the named item in the folder list.
        /// </summary>
        public void Tap(string name) => Tap(List, name);

        public static void Tap(FileSystemView view, string name) => Tap((ListView)view.Content, view.Items.IndexOf(view.Items.Single(i => i.Name == name)));

        private Layout<View> PickerLayout => (Layout<View>)((ContentPage)Page.Detail).Content;

        /// <summary>
        /// Taps the named row of the file or folder picker shown.
        /// </summary>
        public void Pick(string name) => Tap((FileSystemView)PickerLayout.Children[0], name);

        public void PickerButton(string text) => Click(((Layout<View>)PickerLayout.Children[1]).Children.Cast<Button>().Single(b => b.Text == text));

        /// <summary>
        /// Chooses an action of the named row's context menu.
        /// </summary>
        public void ContextAction(string name, string action)
        {
            var cell = ((ITemplatedItemsView<Cell>)List.Content).TemplatedItems[List.Items.IndexOf(List.Items.Single(i => i.Name == name))];
            OnMainThread(() => ((IMenuItemController)cell.ContextActions.Single(m => m.Text == action)).Activate());
        }

        /// <summary>
        /// Types into the named entry of the dialog page shown and sends Completed.
        /// </summary>
        public void Answer(string entry, string text) => Type(Page.Detail.FindByName<Entry>(entry), text);

        /// <summary>
        /// Turns select mode on and taps the named rows.
        /// </summary>
        public void Select(params string[] names)
        {
            Click("appBarButtonSelect");
            foreach (var name in names)
                Tap(name);
        }

        /// <summary>
        /// Waits until the condition holds, retrying while it throws, for at most 30 seconds.
        /// </summary>
        public static void Until(Func<bool> condition)
        {
            var watch = Stopwatch.StartNew();
            while (true)
            {
                try
                {
                    var done = false;
                    OnMainThread(() => done = condition());
                    if (done)
                        return;
                }
                catch (Exception) when (watch.Elapsed.TotalSeconds < 30)
                {
                }
                Assert.True(watch.Elapsed.TotalSeconds < 30, "timed out");
                Thread.Sleep(50);
            }
        }

        /// <summary>
        /// The files and folders below a local folder, relative to it and sorted.
        /// </summary>
        public static string Tree(string folder) => string.Join(" ", Directory.EnumerateFileSystemEntries(folder, "*", SearchOption.AllDirectories)
            .Select(p => Path.GetRelativePath(folder, p)).OrderBy(p => p, StringComparer.Ordinal));

        public void Dispose()
        {
            Launcher.Stop(Activity);
            _server?.Kill();
            _server?.WaitForExit();
            Directory.Delete(Root, true);
        }
    }
}
