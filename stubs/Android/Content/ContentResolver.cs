using System.IO;

namespace Android.Content
{
    /// <summary>
    /// Stands in for Android.Content.ContentResolver (Mono.Android). It knows the file scheme and one
    /// content provider that shares files by their path: content://AUTHORITY/PATH opens the file PATH.
    /// </summary>
    public class ContentResolver
    {
        public Stream OpenInputStream(Android.Net.Uri uri)
        {
            if (uri.Scheme == "file" || uri.Scheme == "content")
                return File.OpenRead(uri.Path);

            throw new Java.IO.IOException($"No content provider: {uri}");
        }
    }
}
