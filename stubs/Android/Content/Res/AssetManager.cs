using System.IO;

namespace Android.Content.Res
{
    /// <summary>
    /// Stands in for Android.Content.Res.AssetManager (Mono.Android): the app's assets are the files under
    /// the assets folder; a missing one throws Java.IO.IOException as on Android.
    /// </summary>
    public class AssetManager
    {
        private readonly string folder;

        internal AssetManager(string folder)
        {
            this.folder = folder;
        }

        public Stream Open(string fileName)
        {
            var path = Path.Combine(folder, fileName);
            if (!File.Exists(path))
                throw new Java.IO.IOException(fileName);

            return File.OpenRead(path);
        }
    }
}
