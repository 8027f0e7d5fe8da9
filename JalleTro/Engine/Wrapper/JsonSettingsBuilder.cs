/*
 * Collects converters into one JsonSerializerSettings through collection-initializer Add calls,
 * gathering the known types of each JsonBaseConverter. GetSettings then installs a
 * JsonTypeResolver over a copy of those types, so it must come after the last Add.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace JalleTro.Engine.Wrapper
{
    public class JsonSettingsBuilder : IEnumerable
    {
        private readonly ISet<Type> knownTypes = new HashSet<Type>();

        private readonly JsonSerializerSettings settings = new JsonSerializerSettings();

        public JsonSettingsBuilder Add(JsonBaseConverter converter)
        {
            this.knownTypes.UnionWith(converter.KnownTypes);
            this.settings.Converters.Add(converter);

            // Adding any JsonBaseConverter switches loop handling to Ignore, while plain
            // JsonConverters leave it unchanged.
            this.settings.ReferenceLoopHandling = ReferenceLoopHandling.Ignore;

            return this;
        }

        public JsonSettingsBuilder Add(JsonConverter converter)
        {
            this.settings.Converters.Add(converter);

            return this;
        }

        public JsonSerializerSettings GetSettings()
        {
            // Each call creates a new resolver but returns the same settings object.
            this.settings.ContractResolver = new JsonTypeResolver(this.knownTypes.ToArray());
            return this.settings;
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            throw new NotSupportedException();
        }
    }
}
