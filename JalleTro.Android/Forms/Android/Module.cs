/*
 * Supplies the Android side of BaseModule: logging, app version, database erase, container setup,
 * rulebase loading and a jailbreak check. Rulebase loading tries four sources in order. First the
 * path as a file, then the path under external storage, then an APK asset, and finally a file or
 * content URI. Each route enforces a size limit and returns an MD5 hash together with a reader
 * over the same bytes.
 */
using System;
using System.IO;
using Android.OS;
using JalleTro.Core;
using Common.Core.Logging;
using System.Reflection;
using Android.App;
using Android.Widget;
using Android.Content;
using JalleTro.Services;
using Common.Core.Extensions;
using Common.Core;
using Cryoprison;
using JalleTro.Engine.Interface;

namespace JalleTro.Forms.Android
{
	public class Module : BaseModule<Module>
	{
		protected static readonly ILogger Logger = LogManager.GetLogger<Module>();

		/// <summary>
		/// Writes app into Application's private static "_context" field by reflection, so
		/// Application.Context returns it. This must run before anything reads Application.Context,
		/// including Bootstraper and GetApplicationVersion.
		/// </summary>
		public static void SetApplication(Application app)
		{
			var appField = typeof(Application).GetField(
				"_context", BindingFlags.Static | BindingFlags.NonPublic);
			appField.SetValue(null, app);
		}

		protected override void WriteToLog(string logText)
		{
			Logger.Debug(logText);
		}

		protected override string GetApplicationVersion()
		{
			Context context = Application.Context;

			string fileVersion = "";
			// Reads the whole version.txt asset. Its text is returned as is, with any trailing
			// whitespace kept. Assets.Open throws if the asset is absent.
			using (StreamReader reader = new StreamReader(context.Assets.Open("version.txt")))
			{
				fileVersion = reader.ReadToEnd();
			}

			return fileVersion ?? context.PackageManager.GetPackageInfo(context.PackageName, 0).VersionName;
		}

        protected override void EraseDatabase()
        {
            // Resolves through the locator, so Bootstraper.Initialize must have run first.
            Common.Core.IoC.LocatorService.Instance<IDbManager>().Erase();
        }
        
        protected override void InitializeWithOptions(StartupOptions startupOptions)
        {
           Bootstraper.Initialize(startupOptions);
        }

        protected override (string Hash, TextReader Reader) GetTextReaderForPath(string path)
        {
            var validPath = GetValidatedPath(path);
            if (!string.IsNullOrEmpty(validPath))
            {
                // The file's byte length is checked before it is hashed or opened.
                InputLimitValidator.CheckInputLength(new FileInfo(validPath).Length, InputLimitationCostants.RULEBASE_FILE_LENGTH_BYTES_MAX, "Rulebase");

                var fileHash = validPath.GetMD5HashFromFile();
                return (fileHash, new StreamReader(validPath));
            }

            // Asset paths are relative, so leading slashes are removed; "/Rulebases/x.rulebase"
            // becomes "Rulebases/x.rulebase".
            var strippedPath = path.TrimStart("/".ToCharArray());
            // first check if the path is valid, for example: "Rulebases/Generic/Generic.rulebase"
            var stream = GetAsset(strippedPath);
            if (stream != null)
            {
                // The stream is buffered in memory so the same bytes can be hashed and then read.
                // The position is rewound after the copy and again after hashing.
                var memoryStream = new MemoryStream();
                using (stream) stream.CopyTo(memoryStream);
                memoryStream.Position = 0;
                var streamHash = memoryStream.GetMD5HashFromStream();
                memoryStream.Position = 0;

                var streamReader = new StreamReader(memoryStream);
                // For streams the limit is checked through the reader, not a file length.
                InputLimitValidator.CheckInputLength(streamReader, InputLimitationCostants.RULEBASE_STREAM_LENGTH_MAX, "Rulebase");
                return (streamHash, streamReader);
            }

            //if this fails, it might be a "file://" or "content://" path
            var uri = global::Android.Net.Uri.Parse(path);

            if (uri != null)
            {
                var resolver = global::Android.App.Application.Context.ApplicationContext.ContentResolver;
                // A URI that cannot be opened throws here, so the FileNotFoundException below is
                // reached only if Parse returns null.
                var streams = resolver.OpenInputStream(uri);
                var memoryStream = new MemoryStream();
                using (streams) streams.CopyTo(memoryStream);
                memoryStream.Position = 0;
                var streamHash = memoryStream.GetMD5HashFromStream();
                memoryStream.Position = 0;
                var streamReader = new StreamReader(memoryStream);
                InputLimitValidator.CheckInputLength(streamReader, InputLimitationCostants.RULEBASE_STREAM_LENGTH_MAX, "Rulebase");
                return (streamHash, streamReader);
            }

            throw new FileNotFoundException($"Not found rulebase at path: {path}");
        }

        /// <summary>
        /// Returns null when neither the given path nor its external-storage form exists.
        /// </summary>
        private string GetValidatedPath(string path)
        {
            //check if this is a pure path (ex: C:\Documents\myfile.txt)
            if (File.Exists(path))
                return path;

            //if not, we assume it's an accesible path (file on the device)
            var strippedPath = path.TrimStart("/".ToCharArray());

            // For example, "/Rulebases/x.rulebase" becomes "Rulebases/x.rulebase" under the
            // external storage root.
            var sdPath = Path.Combine(global::Android.OS.Environment.ExternalStorageDirectory.AbsolutePath, strippedPath);
            if (File.Exists(sdPath))
                return sdPath;

            return null;
        }

        /// <summary>
        /// Both managed and Java IOExceptions map to null, so a missing asset falls through to the
        /// URI branch.
        /// </summary>
        private System.IO.Stream GetAsset(string path)
        {
            try
            {
                return global::Android.App.Application.Context.Assets.Open(path);
            }
            catch (IOException)
            {
                return null;
            }
            catch (Java.IO.IOException)
            {
                return null;
            }
        }

        protected override bool IsJailbroken()
        {
            bool isSupported = Factory.IsSupported;

            if (isSupported)
            {
                var env = Factory.CreateEnvironment();
                // False: not simulator-friendly, so an emulator is checked like a device.
                bool bothLevels = false;
                return Factory.CreateJailbreakDetector(env, bothLevels)
                    .IsJailbroken;
            }

            // Platforms without detector support are reported as not jailbroken.
            return false;
        }
    }
}
