using Android.Util;

namespace Android.Content.Res
{
    /// <summary>
    /// Stands in for Android.Content.Res.Resources, Configuration and Orientation (Mono.Android). The
    /// host is a console without a screen: the display has no pixels, Android's default density, and an
    /// undefined orientation.
    /// </summary>
    public class Resources
    {
        public DisplayMetrics DisplayMetrics { get; } = new DisplayMetrics();

        public Configuration Configuration { get; } = new Configuration();
    }

    public class Configuration
    {
        public Orientation Orientation => Orientation.Undefined;
    }

    public enum Orientation
    {
        Undefined = 0,
    }
}
