/*
 * Holds the ANY and ALL operators for a condition group, written to JSON under those same texts.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace JalleTro.Engine
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum ConditionGroupOperator
    {
        [System.Runtime.Serialization.EnumMember(Value = "ANY")]
        ANY,
        [System.Runtime.Serialization.EnumMember(Value = "ALL")]
        ALL
    }
}
