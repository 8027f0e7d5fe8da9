/*
 * Serves as the base for Json.NET converters that choose a concrete subtype from a name found in
 * the JSON. Subclasses supply GetTypeName, and ReadJson matches that name against the types
 * registered through Add, creates an instance of the match and populates it. IEnumerable is
 * implemented only so converters can be built with collection-initializer syntax. Writing is not
 * supported, so output falls back to default serialization.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Common.Core;
using Common.Core.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace JalleTro.Engine.Wrapper
{
    public abstract class JsonBaseConverter : JsonConverter, IEnumerable
    {
        private static readonly ILogger Logger = LogManager.GetLogger<JsonBaseConverter>();

        protected readonly Type baseType;
        protected readonly List<Type> knownTypes = new List<Type>();

        protected JsonBaseConverter(Type baseType)
        {
            this.baseType = baseType;
        }

        public void Add(Type type)
        {
            this.knownTypes.Add(type);
        }

        public IEnumerable<Type> KnownTypes
        {
            get { return this.knownTypes; }
        }

        public override bool CanConvert(Type objectType)
        {
            // Claims the base type and every type assignable to it, including the registered
            // subtypes themselves.
            return this.baseType.IsAssignableFrom(objectType);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            try
            {
                // Loading the whole object first lets the type name be read before any property is
                // applied; a token that is not an object makes Load throw and ends in the catch.
                var token = JObject.Load(reader);
                var targetType = this.TryToGetTypeFromRegisteredOnes(token) ?? objectType;

                var typeContract = serializer.ContractResolver.ResolveContract(targetType);
                object target = typeContract.DefaultCreator();

                // Populating through the serializer keeps its converters and settings in effect
                // for nested members.
                serializer.Populate(token.CreateReader(), target);
                return target;
            }
            catch (Exception ex)
            {
                // Any failure is logged and yields null instead of propagating, so the enclosing
                // deserialization carries on with a null value.
                Logger.Error(string.Format("Cannot deserialize object: {0}, type : {1}, path : {2}; Exception: {3}", reader, objectType, reader.Path, ex.Message));
                return null;
            }
        }

        protected virtual Type TryToGetTypeFromRegisteredOnes(JObject json)
        {
            var typeName = this.GetTypeName(json);

            // Matching is a case-insensitive substring test on the class name, e.g. "question"
            // matches QuestionDefinitionModel; SingleOrDefault throws when two registered names
            // contain the value, which ReadJson turns into null.
            return typeName == null ?
                null :
                this.knownTypes.SingleOrDefault(x => x.Name.Contains(typeName, StringComparison.OrdinalIgnoreCase));
        }

        public override bool CanWrite
        {
            get { return false; }
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            throw new NotSupportedException();
        }

        protected abstract string GetTypeName(JObject json);

        IEnumerator IEnumerable.GetEnumerator()
        {
            // Only the collection-initializer syntax needs this interface; enumerating the
            // converter throws.
            throw new NotSupportedException();
        }
    }
}
