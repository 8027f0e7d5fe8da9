using System.Reflection;

namespace Android.Content.PM
{
    /// <summary>
    /// Stands in for Android.Content.PM.PackageManager (Mono.Android): the package information of the
    /// running app, the host program, whose version is its assembly version.
    /// </summary>
    public class PackageManager
    {
        public PackageInfo GetPackageInfo(string packageName, int flags)
        {
            return new PackageInfo { VersionName = Assembly.GetEntryAssembly().GetName().Version.ToString() };
        }
    }

    /// <summary>
    /// Stands in for Android.Content.PM.PackageInfo (Mono.Android).
    /// </summary>
    public class PackageInfo
    {
        public string VersionName { get; set; }
    }
}
