// Stand-in for the Android side of Xamarin.Forms, which cannot run here: only the members the
// project calls, and what Application needs to run.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    public static class Forms
    {
        public static void Init(global::Android.Content.Context activity, global::Android.OS.Bundle bundle)
        {
            Device.PlatformServices = new PlatformServices();
            DependencyService.Register<ISystemResourcesProvider, SystemResources>();
            DependencyService.RegisterSingleton<IDeserializer>(new Deserializer(Path.Combine(activity.DataDir.AbsolutePath, "properties.xml")));
        }
    }

    /// <summary>
    /// Runs main-thread work at once on the calling thread, one piece at a time as the one main
    /// thread would; animations end at their final value.
    /// </summary>
    class PlatformServices : IPlatformServices
    {
        private static readonly object MainThread = new object();

        public bool IsInvokeRequired => false;
        public string RuntimePlatform => Device.Android;
        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public void BeginInvokeOnMainThread(Action action)
        {
            // Runs the action before returning in this stub, whereas Xamarin.Forms on Android
            // posts it to the UI thread's queue and returns at once.
            lock (MainThread)
                action();
        }

        public Internals.Ticker CreateTicker() => new Ticker();
        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();
        /// <summary>
        /// Gives 14 for every named size and element type in this stub, whereas Xamarin.Forms on
        /// Android gives a different size for each NamedSize.
        /// </summary>
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => 14;
        /// <summary>
        /// Every color name gives Color.Default in this stub rather than the platform's named
        /// color.
        /// </summary>
        public Color GetNamedColor(string name) => Color.Default;
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest();
        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ => { if (!callback()) timer.Dispose(); }, null, interval, interval);
        }

        public string GetHash(string input) => throw new NotSupportedException();
        public string GetMD5Hash(string input) => throw new NotSupportedException();
        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => throw new NotSupportedException();
        public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException();
        public void OpenUriAction(Uri uri) => throw new NotSupportedException();
        public void QuitApplication() => throw new NotSupportedException();
    }

    class Ticker : Internals.Ticker
    {
        public override bool SystemEnabled => false;
        protected override void EnableTimer() { }
        protected override void DisableTimer() { }
    }

    class SystemResources : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }

    /// <summary>
    /// Keeps Application.Current.Properties in a file in the app's data folder between starts.
    /// </summary>
    class Deserializer : IDeserializer
    {
        private readonly string _file;
        private readonly DataContractSerializer _serializer = new DataContractSerializer(typeof(Dictionary<string, object>));

        public Deserializer(string file)
        {
            _file = file;
        }

        public Task<IDictionary<string, object>> DeserializePropertiesAsync()
        {
            if (!File.Exists(_file))
                return Task.FromResult<IDictionary<string, object>>(new Dictionary<string, object>());

            using (var stream = File.OpenRead(_file))
                return Task.FromResult((IDictionary<string, object>)_serializer.ReadObject(stream));
        }

        public Task SerializePropertiesAsync(IDictionary<string, object> properties)
        {
            using (var stream = File.Create(_file))
                _serializer.WriteObject(stream, new Dictionary<string, object>(properties));
            return Task.CompletedTask;
        }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : global::Android.Support.V7.App.AppCompatActivity
    {
        public static int TabLayoutResource { get; set; }
        public static int ToolbarResource { get; set; }

        /// <summary>
        /// The message of each alert shown, in order. An alert is answered with its cancel button.
        /// </summary>
        public List<string> Alerts { get; } = new List<string>();

        protected void LoadApplication(Application application)
        {
            MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, (page, alert) =>
            {
                Console.WriteLine("Alert: " + alert.Message);
                lock (Alerts)
                    Alerts.Add(alert.Message);
                alert.SetResult(false);
            });

            application.MainPage.IsPlatformEnabled = true;
        }

        protected override void OnDestroy()
        {
            MessagingCenter.Unsubscribe<Page, AlertArguments>(this, Page.AlertSignalName);
            Application.Current.SavePropertiesAsync().Wait();
        }
    }
}
