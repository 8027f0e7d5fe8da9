using System.IO;
using System.Reflection;
using Android.Content.PM;
using Android.Content.Res;
using Android.Views;

namespace Android.Content
{
    /// <summary>
    /// Stands in for Android.Content.Context (Mono.Android): the one context of the stand-in, the
    /// application, with its storage in the data folder given to Application.
    /// </summary>
    public abstract class Context : Java.Lang.Object
    {
        public const string WindowService = "window";

        internal readonly string DataFolder;
        private readonly WindowManager windowManager = new WindowManager();

        protected Context(string dataFolder)
        {
            DataFolder = dataFolder;
            Assets = new AssetManager(Path.Combine(dataFolder, "assets"));
        }

        public AssetManager Assets { get; }

        public Resources Resources { get; } = new Resources();

        public Context ApplicationContext => this;

        public ContentResolver ContentResolver { get; } = new ContentResolver();

        public PackageManager PackageManager { get; } = new PackageManager();

        /// <summary>
        /// The package of the running app: the host program.
        /// </summary>
        public string PackageName => Assembly.GetEntryAssembly().GetName().Name;

        public Java.IO.File GetDatabasePath(string name) => new Java.IO.File(Path.Combine(DataFolder, "databases", name));

        /// <summary>
        /// As on Android, a service name the context does not know gives null.
        /// </summary>
        public Java.Lang.Object GetSystemService(string name) => name == WindowService ? windowManager : null;
    }
}
