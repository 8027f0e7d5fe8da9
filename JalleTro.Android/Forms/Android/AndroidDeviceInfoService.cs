/*
 * Reports device facts through IDeviceInfoService. The database size comes from the path given at
 * construction. App version and hardware details come from the CrossDeviceInfo plugin, plus the
 * application context's display metrics, configuration and window manager. A device id is kept in
 * a hidden file on external storage. When the context has no resources or window manager, screen
 * sizes and density fall back to 0, and orientation and rotation fall back to "Unknown".
 */
using System;
using JalleTro.Engine;
using System.IO;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Content.Res;
using Android.Content;
using System.Linq;
using Common.Core.Logging;
using System.Xml.Serialization;
using Android.Telephony;
using Plugin.DeviceInfo;
using Android.App;
using Common.Core.Extensions;

namespace JalleTro.Forms.Android
{
    public class AndroidDeviceInfoService : IDeviceInfoService
    {
        private readonly string path;

        public AndroidDeviceInfoService(string path)
        {
            this.path = path;
        }
        /// <summary>
        /// FileInfo.Length throws if the database file does not exist yet.
        /// </summary>
        public long GetDBSize()
        {
            var fileInfo = new FileInfo(path);
            return fileInfo.Length;
        }

        public AppInfo GetAppInfo()
        {
            return new AppInfo
            {
                AppVersion = CrossDeviceInfo.Current.AppVersion,
            };
        }
        public HardwareInfo GetHardwareInfo()
        {
            var dMetrics = Application.Context.Resources?.DisplayMetrics;
            return new HardwareInfo
            {
                Model = CrossDeviceInfo.Current.Model,
                Manufacturer = CrossDeviceInfo.Current.Manufacturer,
                Platform = CrossDeviceInfo.Current.Platform.ToString(),
                Idiom = CrossDeviceInfo.Current.Idiom.ToString(),
                DeviceName = CrossDeviceInfo.Current.DeviceName,
                ScreenWidth = dMetrics?.WidthPixels ?? 0,
                ScreenHeight = dMetrics?.HeightPixels ?? 0,
                ScreenDensity = dMetrics?.Density ?? 0,
                OSVersion = CrossDeviceInfo.Current.Version,
                ScreenOrientation = CalculateOrientation(),
                ScreenRotation = CalculateRotation()
            };
        }
        /// <summary>
        /// Each call rereads or recreates the id file, so the result is stable only while that file
        /// stays readable.
        /// </summary>
        public string GetDeviceUniqueId() => TryResolveDeviceId().ToString();
        
        /// <summary>
        /// An existing file holding a valid GUID is reused. A missing file, or one with unparsable
        /// text, is overwritten with a new GUID. Any exception, such as no access to external
        /// storage, returns a fresh GUID that is not saved, so the id then changes on every call.
        /// </summary>
        static Guid TryResolveDeviceId()
        {
            try
            {
                var extFileName = Path.Combine(global::Android.OS.Environment.ExternalStorageDirectory.Path, ".magnumDeviceId");
                // Shared by both fallback branches so that a newly generated id is always
                // persisted before it is returned.
                Func<Guid> newResolveId = () =>
                {
                    var newId = Guid.NewGuid();
                    File.WriteAllText(extFileName, newId.ToString());
                    return newId;
                };

                if (File.Exists(extFileName))
                {
                    if (Guid.TryParse(File.ReadAllText(extFileName), out Guid resolvedId))
                        return resolvedId;
                    else
                        return newResolveId();
                }
                else
                    return newResolveId();
            }
            catch (System.Exception)
            {
                return Guid.NewGuid();
            }
        }

        private static string CalculateOrientation()
        {
            var configuration = Application.Context.Resources?.Configuration;

            // Gives the Orientation enum name, for example "Portrait".
            return configuration?.Orientation.ToString() ?? "Unknown";
        }

        private static string CalculateRotation()
        {
            var windowManager = Application.Context.GetSystemService(Context.WindowService)?.JavaCast<IWindowManager>();
            var orientation = windowManager?.DefaultDisplay;
            if (orientation != null)
                return ResolveRotation(orientation.Rotation);
            else
                return "Unknown";
        }

        /// <summary>
        /// Splitting on "Rotation" and keeping the last piece turns Rotation90 into "90" and
        /// Rotation0 into "0".
        /// </summary>
        private static string ResolveRotation(SurfaceOrientation rotation)
        {
            return rotation.ToString().Split(new[] { "Rotation" }, System.StringSplitOptions.RemoveEmptyEntries).Last();
         }
    }
}
