/*
 * Hosts the shared Xamarin.Forms app on Android. OnCreate sets the tab and toolbar layouts, starts
 * Forms, and loads the app. On Android 6.0 and later, it then asks for storage and internet
 * permissions if any of them is missing.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Support.V4.Content;
using Android.Support.V4.App;
using Android.Support.V7.App;

namespace FTP_Manager.Droid
{
    /// <summary>
    /// Rotating the screen or resizing it does not recreate the activity.
    /// </summary>
    [Activity(Icon = "@drawable/icon", MainLauncher = true,
        Theme = "@style/MainTheme", NoHistory = true,
        ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation)]
    public class MainActivity : Xamarin.Forms.Platform.Android.FormsAppCompatActivity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            // These layouts must be set before base.OnCreate, which uses them.
            TabLayoutResource = Resource.Layout.Tabbar;
            ToolbarResource = Resource.Layout.Toolbar;
            base.OnCreate(savedInstanceState);

            Xamarin.Forms.Forms.Init(this, savedInstanceState);
            LoadApplication(new FTP_Manager.App());

            // Permissions are granted at runtime only from API level M.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.M)
            if ((ContextCompat.CheckSelfPermission(this, Android.Manifest.Permission.ReadExternalStorage) != Permission.Granted) || (ContextCompat.CheckSelfPermission(this, Android.Manifest.Permission.WriteExternalStorage) != Permission.Granted) || (ContextCompat.CheckSelfPermission(this, Android.Manifest.Permission.Internet) != Permission.Granted))
            {
                // All three permissions are requested at once, even if just one is missing.
                ActivityCompat.RequestPermissions(this, new string[] { Android.Manifest.Permission.ReadExternalStorage, Android.Manifest.Permission.WriteExternalStorage, Android.Manifest.Permission.Internet }, 0);
            }
        }
    }
}
