using Android.Content;

namespace Android.App
{
    /// <summary>
    /// Stands in for Android.App.Application (Mono.Android). The host creates it with the data folder that
    /// plays the app's storage: databases/ (GetDatabasePath), assets/ (Assets) and external/ (external
    /// storage). As on Xamarin, the static Context is the private field _context, which Module.SetApplication
    /// sets by reflection.
    /// </summary>
    public class Application : Context
    {
        static Context _context;

        public Application(string dataFolder) : base(dataFolder)
        {
        }

        public static Context Context => _context;
    }
}
