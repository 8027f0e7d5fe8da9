/*
 * Reference data categories that Json.NET's StringEnumConverter reads and writes as their
 * EnumMember texts, so DecisionMaking appears in JSON as "DECISION_MAKING".
 */
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace JalleTro.Engine
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum ReferenceDataTypeCategory
    {
        [EnumMember(Value = "DECISION_MAKING")]
        DecisionMaking,

        [EnumMember(Value = "DICTIONARIES")]
        Dictionaries,

        [EnumMember(Value = "PICK_LISTS")]
        PickLists,

        [EnumMember(Value = "SYSTEM")]
        System
    }
}
