using System;
using System.IO;
using Android.App;
using Plugin.DeviceInfo.Abstractions;

namespace Plugin.DeviceInfo
{
    /// <summary>
    /// Stands in for CrossDeviceInfo of Xam.Plugin.DeviceInfo: the device is this machine.
    /// </summary>
    public static class CrossDeviceInfo
    {
        static readonly Lazy<IDeviceInfo> implementation = new Lazy<IDeviceInfo>(() => new DeviceInfoImplementation());

        public static IDeviceInfo Current => implementation.Value;
    }

    /// <summary>
    /// Model and manufacturer come from the machine's firmware tables where it has them, otherwise they
    /// are "unknown", as Android's Build values are when a device does not set them. A console machine
    /// is none of the plugin's platforms and is used as a desktop.
    /// </summary>
    class DeviceInfoImplementation : IDeviceInfo
    {
        const string Unknown = "unknown";

        public string AppVersion => Application.Context.PackageManager.GetPackageInfo(Application.Context.PackageName, 0).VersionName;

        public string Model { get; } = ReadFirmwareValue("product_name");

        public string Manufacturer { get; } = ReadFirmwareValue("sys_vendor");

        public Platform Platform => Platform.Unknown;

        public Idiom Idiom => Idiom.Desktop;

        public string DeviceName => System.Environment.MachineName;

        public string Version => System.Environment.OSVersion.Version.ToString();

        static string ReadFirmwareValue(string name)
        {
            var path = Path.Combine("/sys/devices/virtual/dmi/id", name);
            return File.Exists(path) ? File.ReadAllText(path).Trim() : Unknown;
        }
    }
}

namespace Plugin.DeviceInfo.Abstractions
{
    /// <summary>
    /// Stands in for IDeviceInfo, Platform and Idiom of Xam.Plugin.DeviceInfo.
    /// </summary>
    public interface IDeviceInfo
    {
        string AppVersion { get; }

        string Model { get; }

        string Manufacturer { get; }

        Platform Platform { get; }

        Idiom Idiom { get; }

        string DeviceName { get; }

        string Version { get; }
    }

    public enum Platform
    {
        Unknown,
    }

    public enum Idiom
    {
        Desktop,
    }
}
