/*
 * Carries the application's version string as a single settable property.
 */
namespace JalleTro.Engine
{
    public class AppInfo
    {
        public string AppVersion { get; set; }
    }
}
