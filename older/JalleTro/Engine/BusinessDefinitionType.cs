/*
 * Defines the business definition kinds and the single or multiple choice for duplicates. Only
 * DuplicatesDecisionType has a string converter, so it is written as "SINGLE" or "MULTIPLE".
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace JalleTro.Engine
{
    public enum BusinessDefinitionType
    {
        PRODUCT,
        PRODUCT_LIFE,
        BENEFIT,
        VULNERABILITY
    }

    [JsonConverter(typeof(StringEnumConverter))]
    public enum DuplicatesDecisionType
    {
        [System.Runtime.Serialization.EnumMember(Value = "MULTIPLE")]
        MULTIPLE,

        [System.Runtime.Serialization.EnumMember(Value = "SINGLE")]
        SINGLE
    }
}
