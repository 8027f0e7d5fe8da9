/*
 * Holds one device's identity, model, manufacturer, platform, idiom, name and screen width, height
 * and density as plain settable properties on an Entity, with no logic.
 */
using Common.Core.Repositories;

namespace JalleTro.Domain
{
    public class DeviceInfoEntity : Entity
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
