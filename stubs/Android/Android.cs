// Stand-in for the Android device (no Android runtime here): only the members the project calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Icon { get; set; }
        public string Theme { get; set; }
        public bool NoHistory { get; set; }
        public bool MainLauncher { get; set; }
        public Content.PM.ConfigChanges ConfigurationChanges { get; set; }
    }

    public class Activity : Content.Context
    {
        protected virtual void OnCreate(OS.Bundle savedInstanceState)
        {
        }

        protected virtual void OnDestroy()
        {
        }

        internal void PerformCreate(OS.Bundle savedInstanceState)
        {
            OnCreate(savedInstanceState);
        }

        internal void PerformDestroy()
        {
            OnDestroy();
        }
    }
}

namespace Android.Content
{
    /// <summary>
    /// The app's context: its data folder and the runtime permissions granted to it, which are
    /// kept in that folder between starts as Android keeps them.
    /// </summary>
    public class Context
    {
        public Java.IO.File DataDir { get; }

        private string PermissionsFile => Path.Combine(DataDir.AbsolutePath, "permissions");

        public Context()
        {
            var root = System.Environment.GetEnvironmentVariable("ANDROID_DATA")
                ?? System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData);
            DataDir = new Java.IO.File(Path.Combine(root, "data", GetType().Assembly.GetName().Name.ToLowerInvariant()));
            Directory.CreateDirectory(DataDir.AbsolutePath);
        }

        internal PM.Permission CheckSelfPermission(string permission)
        {
            return File.Exists(PermissionsFile) && File.ReadAllLines(PermissionsFile).Contains(permission)
                ? PM.Permission.Granted : PM.Permission.Denied;
        }

        internal void Grant(IEnumerable<string> permissions)
        {
            var granted = File.Exists(PermissionsFile) ? File.ReadAllLines(PermissionsFile) : new string[0];
            File.WriteAllLines(PermissionsFile, granted.Union(permissions));
        }
    }
}

namespace Android.Content.PM
{
    [Flags]
    public enum ConfigChanges
    {
        Orientation = 0x80,
        ScreenSize = 0x400
    }

    public enum Permission
    {
        Denied = -1,
        Granted = 0
    }
}

namespace Android
{
    public static class Manifest
    {
        public static class Permission
        {
            public const string Internet = "android.permission.INTERNET";
            public const string ReadExternalStorage = "android.permission.READ_EXTERNAL_STORAGE";
            public const string WriteExternalStorage = "android.permission.WRITE_EXTERNAL_STORAGE";
        }
    }
}

namespace Android.OS
{
    public class Bundle
    {
    }

    public enum BuildVersionCodes
    {
        M = 23
    }

    public static class Build
    {
        public static class VERSION
        {
            /// <summary>
            /// Always reports API level 23 (M) in this stub, whereas Android reports the device's
            /// own level.
            /// </summary>
            public static BuildVersionCodes SdkInt => BuildVersionCodes.M;
        }
    }

    /// <summary>
    /// External storage is the folder that the EXTERNAL_STORAGE variable names, as on Android.
    /// </summary>
    public static class Environment
    {
        public const string DirectoryDownloads = "Download";

        public static Java.IO.File ExternalStorageDirectory =>
            new Java.IO.File(System.Environment.GetEnvironmentVariable("EXTERNAL_STORAGE") ?? "/sdcard");

        public static Java.IO.File GetExternalStoragePublicDirectory(string type)
        {
            return new Java.IO.File(Path.Combine(ExternalStorageDirectory.AbsolutePath, type));
        }
    }
}

namespace Android.Support.V4.Content
{
    public static class ContextCompat
    {
        public static Android.Content.PM.Permission CheckSelfPermission(Android.Content.Context context, string permission)
        {
            return context.CheckSelfPermission(permission);
        }
    }
}

namespace Android.Support.V4.App
{
    public static class ActivityCompat
    {
        /// <summary>
        /// Prints what is asked and grants it, as a user tapping Allow would.
        /// </summary>
        public static void RequestPermissions(Android.App.Activity activity, string[] permissions, int requestCode)
        {
            Console.WriteLine("Permissions requested (" + requestCode + "): " + string.Join(", ", permissions));
            // Grants every requested permission at once, with no dialog and no result callback,
            // unlike Android, which asks the user and reports the answer through
            // OnRequestPermissionsResult.
            activity.Grant(permissions);
        }
    }
}

namespace Android.Support.V7.App
{
    public class AppCompatActivity : Android.App.Activity
    {
    }
}

namespace Java.IO
{
    public class File
    {
        public string AbsolutePath { get; }

        public File(string path)
        {
            AbsolutePath = System.IO.Path.GetFullPath(path);
        }
    }
}
