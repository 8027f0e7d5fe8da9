/*
 * Provides a contract resolver that adds a read-only "_type" property holding the class's short
 * name to the contract of each type in its known-types array. Every other type gets the default
 * contract.
 */
using System;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace JalleTro.Engine.Wrapper
{
    public class JsonTypeResolver : DefaultContractResolver
    {
        public const string TypeFieldName = "_type";
        private readonly Type[] knownTypes;

        /// <summary>
        /// Returns the same value for every target; the property is not marked Writable, so reading
        /// JSON never reaches SetValue.
        /// </summary>
        private class StaticValueProvider : IValueProvider
        {
            private readonly object staticValue;

            public StaticValueProvider(object staticValue)
            {
                this.staticValue = staticValue;
            }

            public void SetValue(object target, object value)
            {
                throw new NotSupportedException();
            }

            public object GetValue(object target)
            {
                return this.staticValue;
            }
        }

        public JsonTypeResolver(Type[] knownTypes)
        {
            this.knownTypes = knownTypes;
        }

        protected override JsonObjectContract CreateObjectContract(Type objectType)
        {
            var contract = base.CreateObjectContract(objectType);

            // Contains on the array tests exact type equality, so subclasses of a known type do
            // not receive the field.
            if (this.knownTypes.Contains(objectType))
            {
                // Under the rulebase settings, for example, a QuestionDefinitionModel is written
                // with "_type": "QuestionDefinitionModel".
                contract.Properties.Add(new JsonProperty
                {
                    Readable = true,
                    ShouldSerialize = value => true,
                    PropertyName = TypeFieldName,
                    PropertyType = typeof(string),
                    Converter = this.ResolveContractConverter(typeof(string)),
                    ValueProvider = new StaticValueProvider(objectType.Name)
                });
            }

            return contract;
        }
    }
}
