/*
 * Describes the device for error reports and log output, as copied from DeviceInfoEntity; screen
 * width, height and density are doubles, the rest are strings.
 */
namespace JalleTro.Domain
{
    public class DeviceInfo
    {
        public string UniqueId { get; set; }
        public string Model { get; set; }
        public string Manufacturer { get; set; }
        public string Platform { get; set; }
        public string Idiom { get; set; }
        public string DeviceName { get; set; }
        public double ScreenWidth { get; set; }
        public double ScreenHeight { get; set; }
        public double ScreenDensity { get; set; }
    }
}
