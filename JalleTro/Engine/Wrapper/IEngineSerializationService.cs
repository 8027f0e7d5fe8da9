/*
 * JSON serialization contract built on Newtonsoft.Json types. It offers string and writer or
 * reader forms, plus generic deserializers for form models, data entities, case models and
 * rulebase sync results.
 */
using System.IO;
using JalleTro.Engine;
using Newtonsoft.Json.Linq;

namespace JalleTro.Engine.Wrapper
{
    public interface IEngineSerializationService
    {
        string Serialize(object obj);
        void Serialize(object obj, TextWriter writer);

        T Deserialize<T>(TextReader reader);

        T Deserialize<T>(string json);
        T DeserializeFormModel<T>(string json);
        T DeserializeDataEntities<T>(string json);
        T DeserializeCaseModel<T>(string json);
        /// <summary>
        /// Returns the fixed Interface.IRulebaseSyncResult type, while the other deserializers are
        /// generic in T.
        /// </summary>
        Interface.IRulebaseSyncResult DeserializeSyncResult(TextReader reader);
        T DeserializeSyncResult<T>(string json);
        /// <summary>
        /// Accepts an already parsed JContainer instead of JSON text.
        /// </summary>
        T DeserializeSyncResult<T>(JContainer obj);
        /// <summary>
        /// The class constraint limits T to reference types.
        /// </summary>
        JObject FromObject<T>(T o) where T : class;
    }
}
