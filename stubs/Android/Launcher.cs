// Stand-in for Android's launcher: does Android's part in starting and stopping the app.
using System;
using System.Linq;
using System.Reflection;

namespace Android.App
{
    public static class Launcher
    {
        /// <summary>
        /// Creates the activity marked MainLauncher in the app and calls its OnCreate.
        /// </summary>
        public static Activity Start(Assembly app)
        {
            var type = app.GetTypes().Single(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
            var activity = (Activity)Activator.CreateInstance(type);

            activity.PerformCreate(null);
            Console.WriteLine("Displayed " + type.FullName + " with " + Xamarin.Forms.Application.Current?.MainPage?.GetType().FullName);
            return activity;
        }

        public static void Stop(Activity activity)
        {
            activity.PerformDestroy();
            Console.WriteLine("Stopped " + activity.GetType().FullName);
        }

        /// <summary>
        /// Starts the app and keeps it running until standard input ends.
        /// </summary>
        public static void Run(Assembly app)
        {
            var activity = Start(app);
            Console.In.ReadToEnd();
            Stop(activity);
        }
    }
}
