using System.IO;

namespace Android.OS
{
    /// <summary>
    /// Stands in for Android.OS.Environment (Mono.Android): external storage is the folder external/ in
    /// the data folder of the application.
    /// </summary>
    public class Environment
    {
        public static Java.IO.File ExternalStorageDirectory =>
            new Java.IO.File(Path.Combine(global::Android.App.Application.Context.DataFolder, "external"));
    }
}
