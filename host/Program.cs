using System;
using System.IO;
using Android.App;
using JalleTro.Api.Android;
using JalleTro.Core;
using JalleTro.Forms.Android;

namespace JalleTro.Host
{
    /// <summary>
    /// Does what the Android app does for the module: gives the Android stand-in its data folder (the
    /// first argument, else the setting JALLETRO_DATA, else "data" in the current folder), sets the
    /// application and the resource ids as the Java side does, creates DirectModuleCaller, and for each
    /// line "NAME JSON" on standard input prints what call returns, one line each.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            var dataFolder = Path.GetFullPath(args.Length > 0 ? args[0] : Environment.GetEnvironmentVariable("JALLETRO_DATA") ?? "data");
            Directory.CreateDirectory(Path.Combine(dataFolder, "databases"));
            Directory.CreateDirectory(Path.Combine(dataFolder, "external"));
            var assets = Path.Combine(dataFolder, "assets");
            Directory.CreateDirectory(assets);
            // The assets packaged with the app (version.txt) are installed, as with each new version.
            File.Copy(Path.Combine(AppContext.BaseDirectory, "Assets", "version.txt"), Path.Combine(assets, "version.txt"), true);

            Module.SetApplication(new Application(dataFolder));
            __embeddinator__.Resource.UpdateIdValues();
            var caller = new DirectModuleCaller();

            string line;
            while ((line = Console.ReadLine()) != null)
            {
                var nameAndJson = line.Split(' ', 2);
                try
                {
                    Console.WriteLine(caller.Call(nameAndJson[0], nameAndJson.Length > 1 ? nameAndJson[1] : null));
                }
                catch (Exception ex)
                {
                    // The module answers its own failures; what escapes it (an unknown name, a wrong
                    // argument count, JSON that does not parse) is answered in the same form.
                    Console.WriteLine((string)CommunicationProtocol.Error(ex));
                }
            }
        }
    }
}
