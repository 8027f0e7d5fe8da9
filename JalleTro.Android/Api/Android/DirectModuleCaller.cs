/*
 * Exposes the Module singleton's public instance methods to Java under a registered class name.
 * The constructor collects those methods by reflection and wraps them, with the instance, in a
 * ModuleCaller. Java invokes the exported "call" with a method name and a JSON payload. Only the
 * payload's "args" array is passed on, and the method is chosen by the name parameter.
 */
using Android.Runtime;
using Java.Interop;
using Common.Core.Logging;
using Common.Core.Android;
using System.Reflection;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using JalleTro.Core;

namespace JalleTro.Api.Android
{
    [Register("lhmagnumforms.DirectModuleCaller")]
    public class DirectModuleCaller : JavaObject
    {
        ModuleCaller caller;

        public DirectModuleCaller()
        {
            var flags = BindingFlags.Public | BindingFlags.Instance | BindingFlags.FlattenHierarchy;
            var methods = typeof(Forms.Android.Module).GetMethods(flags);

            caller = new ModuleCaller(methods, Forms.Android.Module.Instance());
        }
        
        [Java.Interop.Export("call")]
        public string Call(string name, string json)
        {
            var info = CallInfo.Parse(json);
            // The cast requires the invoked method to return a string or null. Any other result
            // type throws InvalidCastException back to the Java caller.
            return (string)caller.Call(name, info.Args);
        }

        private static ILogger Logger = LogManager.GetLogger<DirectModuleCaller>();
    }
    public class CallInfo
    {
        public string Name { get; set; }
        public JArray Args { get; set; }

        /// <summary>
        /// Malformed JSON makes JObject.Parse throw. A missing "name" or "args" field leaves that
        /// property null.
        /// </summary>
        public static CallInfo Parse(string json)
        {
            JObject o = JObject.Parse(json);
            return new CallInfo
            {
                Name = o.Value<string>("name"),
                Args = o.Value<JArray>("args")
            };
        }
    }
}
