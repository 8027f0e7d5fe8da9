using System;
using System.Globalization;
using System.IO;
using Android.App;
using JalleTro.Api.Android;
using JalleTro.Forms.Android;
using Newtonsoft.Json.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace JalleTro.Tests
{
    /// <summary>
    /// The module as the Android app joins it: one data folder for the run, the application and
    /// resource ids set as the Java side sets them, and DirectModuleCaller.call for every call.
    /// The module and its container are process-wide, so every test that calls it shares this one.
    /// </summary>
    public class ModuleFixture
    {
        public const string StartupJson = "{\"DbEncryptionKey\":\"k1\",\"UiVersion\":\"1.0\"}";

        public string DataFolder { get; }
        public DirectModuleCaller Caller { get; }

        public ModuleFixture()
        {
            DataFolder = Path.Combine(Path.GetTempPath(), "jalletro-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(DataFolder, "databases"));
            Directory.CreateDirectory(Path.Combine(DataFolder, "external"));
            Directory.CreateDirectory(Path.Combine(DataFolder, "assets"));
            File.Copy(Path.Combine(AppContext.BaseDirectory, "Assets", "version.txt"), Path.Combine(DataFolder, "assets", "version.txt"));
            Module.SetApplication(new Application(DataFolder));
            __embeddinator__.Resource.UpdateIdValues();
            Caller = new DirectModuleCaller();
        }

        /// <summary>Calls the module by name with the given arguments and parses the ApiResult.</summary>
        public JObject Call(string name, params object[] args)
        {
            var json = new JObject { ["args"] = JArray.FromObject(args) }.ToString();
            return JObject.Parse(Caller.Call(name, json));
        }

        /// <summary>
        /// Starts the module (a repeated startup changes nothing) and syncs the test rulebase, after
        /// the given change to it.
        /// </summary>
        public void StartWithRulebase(Action<JObject> change = null)
        {
            Assert.True((bool)Call("startup", StartupJson)["Success"]);
            var rulebase = JObject.Parse(Data("rulebase.json"));
            change?.Invoke(rulebase);
            Assert.True((bool)Call("syncJson", rulebase.ToString())["Success"]);
        }

        /// <summary>
        /// Runs the action under a culture that writes dates with dots and numbers with a decimal
        /// comma, as many devices do.
        /// </summary>
        public static T InCommaCulture<T>(Func<T> action)
        {
            var culture = (CultureInfo)CultureInfo.InvariantCulture.Clone();
            culture.DateTimeFormat.DateSeparator = ".";
            culture.NumberFormat.NumberDecimalSeparator = ",";
            culture.NumberFormat.NumberGroupSeparator = ".";
            var previous = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = culture;
            try
            {
                return action();
            }
            finally
            {
                CultureInfo.CurrentCulture = previous;
            }
        }

        public static string Data(string file) => File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Data", file));
    }

    [CollectionDefinition("module")]
    public class ModuleCollection : ICollectionFixture<ModuleFixture>
    {
    }
}
