namespace Android.Net
{
    /// <summary>
    /// Stands in for Android.Net.Uri (Mono.Android). As on Android, Parse accepts any text; the scheme
    /// is the part before the first ':' when no '/', '?' or '#' comes before it.
    /// </summary>
    public class Uri
    {
        private readonly string uriString;

        private Uri(string uriString)
        {
            this.uriString = uriString;
        }

        public static Uri Parse(string uriString) => new Uri(uriString);

        public string Scheme
        {
            get
            {
                var end = uriString.IndexOfAny(new[] { ':', '/', '?', '#' });
                return end > 0 && uriString[end] == ':' ? uriString.Substring(0, end) : null;
            }
        }

        /// <summary>
        /// The decoded path of a hierarchical URI, e.g. "/a b" for "file:///a%20b".
        /// </summary>
        public string Path => System.Uri.UnescapeDataString(new System.Uri(uriString).AbsolutePath);

        public override string ToString() => uriString;
    }
}
