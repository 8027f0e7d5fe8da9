namespace Android.Util
{
    /// <summary>
    /// Stands in for Android.Util.DisplayMetrics (Mono.Android), with the values of Android's
    /// DisplayMetrics.setToDefaults: no pixels, density 1 (160 dpi).
    /// </summary>
    public class DisplayMetrics
    {
        public int WidthPixels => 0;

        public int HeightPixels => 0;

        public float Density => 1f;
    }
}
