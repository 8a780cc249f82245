// Stand-in for the device's storage on Android: Android.OS.Environment.ExternalStorageDirectory is
// the folder that the environment variable EXTERNAL_STORAGE names, else the user's home.
namespace Android.OS
{
    public static class Environment
    {
        public static Java.IO.File ExternalStorageDirectory =>
            new Java.IO.File(System.Environment.GetEnvironmentVariable("EXTERNAL_STORAGE") ??
                             System.Environment.GetFolderPath(System.Environment.SpecialFolder.UserProfile));
    }
}

namespace Java.IO
{
    public class File
    {
        public File(string path)
        {
            AbsolutePath = System.IO.Path.GetFullPath(path);
        }

        public string AbsolutePath { get; }
    }
}
