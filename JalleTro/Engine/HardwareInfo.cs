/*
 * Plain data holders for a device's model, maker, platform, OS and screen details, plus the
 * application version, as returned by the device info service's hardware and app info calls.
 */
namespace JalleTro.Engine
{
    public class HardwareInfo
    {
        public string Model { get; set; }
        public string Manufacturer { get; set; }
        public string Platform { get; set; }
        public string Idiom { get; set; }
        public string OSVersion { get; set; }
        public string DeviceName { get; set; }
        public double ScreenWidth { get; set; }
        public double ScreenHeight { get; set; }
        public double ScreenDensity { get; set; }
        public string ScreenOrientation { get; set; }
        public string ScreenRotation { get; set; }
    }

    public class AppInfo
    {
        public string AppVersion { get; set; }
    }
}
