/*
 * Groups reference data types into decision-making, dictionary, pick-list and system categories,
 * each written to JSON as its upper-case EnumMember text, such as "PICK_LISTS" for PickLists.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace JalleTro.Engine
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum ReferenceDataTypeCategory
    {
        [System.Runtime.Serialization.EnumMember(Value = "DECISION_MAKING")]
        DecisionMaking,
        [System.Runtime.Serialization.EnumMember(Value = "DICTIONARIES")]
        Dictionaries,
        [System.Runtime.Serialization.EnumMember(Value = "PICK_LISTS")]
        PickLists,
        [System.Runtime.Serialization.EnumMember(Value = "SYSTEM")]
        System
    }
}
