/*
 * Declares the JSON-facing enums for attribute value types, rule types and uniqueness check modes.
 * Where StringEnumConverter is attached, JSON holds the EnumMember text rather than the C# name,
 * so AttributeType.DatePartial is written as "DATE_PARTIAL"; changing an EnumMember value changes
 * the JSON format.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace JalleTro.Engine
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum AttributeType
    {
        [System.Runtime.Serialization.EnumMember(Value = "INTEGER")]
        Integer,
        [System.Runtime.Serialization.EnumMember(Value = "DECIMAL")]
        Decimal,
        [System.Runtime.Serialization.EnumMember(Value = "STRING")]
        String,
        [System.Runtime.Serialization.EnumMember(Value = "DATE_PARTIAL")]
        DatePartial,
        [System.Runtime.Serialization.EnumMember(Value = "DATE")]
        Date,
        [System.Runtime.Serialization.EnumMember(Value = "REFERENCE")]
        Reference
    }


    /// <summary>
    /// RuleType has no converter attribute of its own, so under Json.NET's default enum handling it
    /// is written as its number, DECISION as 0 and CALCULATION as 1.
    /// </summary>
    public enum RuleType
    {
        DECISION,
        CALCULATION
    }

    [JsonConverter(typeof(StringEnumConverter))]
    public enum UniquenessCheckType
    {
        [System.Runtime.Serialization.EnumMember(Value = "CLASSIFIER_AND_PHRASE")]
        CLASSIFIER_AND_PHRASE,
        [System.Runtime.Serialization.EnumMember(Value = "CLASSIFIER")]
        CLASSIFIER
    }
}
