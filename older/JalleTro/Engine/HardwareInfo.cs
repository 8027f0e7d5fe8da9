/*
 * Plain container of device details: model, maker, platform, idiom, OS version and device name as
 * strings, screen width, height and density as doubles, and orientation and rotation as strings.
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
}
