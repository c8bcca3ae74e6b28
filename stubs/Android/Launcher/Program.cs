// Stand-in for Android's launcher: starts the app's MainLauncher activity and keeps the app
// running until standard input ends.
class Program
{
    static void Main()
    {
        Android.App.Launcher.Run(System.Reflection.Assembly.Load("FTP_Manager"));
    }
}
