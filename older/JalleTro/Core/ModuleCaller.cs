/*
 * Dispatches calls by exported name: the constructor keeps each method carrying ExportAttribute
 * under the key "name-argCount", bound to one instance, so one name can export overloads that
 * differ in parameter count. A call converts each JSON token to the matching parameter type in
 * order and invokes the method by reflection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json.Linq;

namespace JalleTro.Core
{
    public class ModuleCaller : IModuleCaller
    {
        private readonly Dictionary<string, Func<JToken[], object>> Methods;
        public ModuleCaller(MethodInfo[] methodInfoList, object instance)
        {
            Methods = methodInfoList.Select(m => new { m, attr = m.GetCustomAttribute<ExportAttribute>(false) })
                .Where(f => f.attr != null)
                .Select(f => new { Key = GetKey(f.attr.Name, f.m.GetParameters().Length), Method = f.m })
                .ToDictionary(
                    x => x.Key,
                    x => CreateInvoker(x.Method, instance)
                );
        }

        private static string GetKey(string name, int argCount)
        {
            return $"{name}-{argCount}";
        }

        private static Func<JToken[], object> CreateInvoker(MethodInfo method, object instance)
        {
            return (array) =>
            {
                var args = array
                    .Zip(method.GetParameters(), (t, p) => t.ToObject(p.ParameterType))
                    .ToArray();
                return method.Invoke(instance, args);
            };
        }

        public object Call(string name, string json)
        {
            // Null, empty or "(null)" means no arguments; any other text becomes the single
            // element of the array, so getCaseStatus with "abc" resolves the key getCaseStatus-1.
            var args = string.IsNullOrEmpty(json) || string.Equals("(null)", json) ? new JArray() : new JArray(json);
            return Call(name, args);
        }

        public object Call(string name, JArray args)
        {
            var final = args ?? new JArray();
            var method = Methods[GetKey(name, final.Count)];
            return method(final.ToArray());
        }
    }
}
