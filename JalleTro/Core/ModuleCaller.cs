/*
 * Dispatches calls by exported name to the methods of one object through reflection. The
 * constructor keeps only methods marked with ExportAttribute and keys each one by its export name
 * plus parameter count, so methods with different parameter counts can share a name. Two exports
 * with the same name and count make ToDictionary throw. Call turns JSON arguments into the
 * parameter types and invokes the matching method, recording the call with the logging service
 * when one is found.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Common.Core;
using Common.Core.IoC;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace JalleTro.Core
{
    public class ModuleCaller : IModuleCaller
    {
        private readonly Dictionary<string, Func<JToken[], object>> Methods;

        private ILoggingManagementService loggingManagementService;

        public ModuleCaller(MethodInfo[] methodInfoList, object instance)
        {
            Methods = methodInfoList
                .Select(m => new {m, attr = m.GetCustomAttribute<ExportAttribute>(false)})
                .Where(f => f.attr != null)
                .Select(f => new Tuple<string, MethodInfo>(GetKey(f.attr.Name, f.m.GetParameters().Length), f.m))
                .ToDictionary(x => x.Item1, x => CreateInvoker(x.Item2, instance));
        }

        /// <summary>
        /// Example: an export named Save with two parameters gets the key Save-2.
        /// </summary>
        private static string GetKey(string name, int argCount) => $"{name}-{argCount}";

        /// <summary>
        /// Each JSON token is converted with ToObject to the parameter type at the same place; Zip
        /// pairs them in order.
        /// </summary>
        private static Func<JToken[], object> CreateInvoker(MethodInfo method, object instance)
        {
            return array =>
            {
                return method.Invoke(
                    instance,
                    array
                        .Zip(method.GetParameters(), (t, p) => t.ToObject(p.ParameterType))
                        .ToArray()
                );
            };
        }

        /// <summary>
        /// An empty string or the text (null) means no arguments. Any other text becomes a
        /// one-element array holding it as a string, so it reaches a one-parameter method.
        /// </summary>
        public object Call(string name, string json)
        {
            var jsonArray = string.IsNullOrEmpty(json) || "(null)".Equals(json)
                ? new JArray()
                : new JArray(json);

            return this.Call(name, jsonArray);
        }

        public object Call(string name, JArray args)
        {
            var jsonArray = args ?? new JArray();
            this.RegisterApiName(name, jsonArray.ToString());

            // An unknown name or argument count throws KeyNotFoundException from the dictionary
            // lookup.
            return this.Methods[GetKey(name, jsonArray.Count)](jsonArray.ToArray());
        }

        /// <summary>
        /// Looks up the logging service lazily and tries again on every call while the field is
        /// still null. When the lookup gives null, the call is not recorded.
        /// </summary>
        private void RegisterApiName(string methodName, string args)
        {
            if (this.loggingManagementService == null)
            {
                this.loggingManagementService = LocatorService.GetInstanceSilent<ILoggingManagementService>();
            }

            this.loggingManagementService?.RegisterCurrentApi(methodName, args);
        }
    }
}
