using System;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace JalleTro.Engine
{
    /// <summary>
    /// Member names are Pascal case, but the JSON text comes from the EnumMember values. Changing a
    /// Value string breaks stored data, while renaming a member does not.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum AttributeType
    {
        [EnumMember(Value = "INTEGER")]
        Integer,
        [EnumMember(Value = "DECIMAL")]
        Decimal,
        [EnumMember(Value = "STRING")]
        String,
        [EnumMember(Value = "DATE_PARTIAL")]
        DatePartial,
        [EnumMember(Value = "DATE")]
        Date,
        [EnumMember(Value = "REFERENCE")]
        Reference
    }

    /// <summary>
    /// IsInRange takes an untyped input, and the expected kind of value follows Type: integer,
    /// decimal or date string.
    /// </summary>
    public interface IAttributeRangeModel
    {
		AttributeRangeType Type { get; set; }
		string Uuid { get; set; }
		string Label { get; set; }

        /// <summary>
        /// Checks if provided input value is in the range
        /// </summary>
        /// <param name="input"> Value to be checked (integer, decimal, date string)</param>
        bool IsInRange(object input);
    }

    /// <summary>
    /// The ABS_ ranges hold fixed bounds. REL_DATE is a date range taken relative to another value.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum AttributeRangeType
    {
        [EnumMember(Value = "ABS_INTEGER")]
        ABS_INTEGER,
        [EnumMember(Value = "ABS_DECIMAL")]
        ABS_DECIMAL,
        [EnumMember(Value = "ABS_DATE")]
        ABS_DATE,
        [EnumMember(Value = "REL_DATE")]
        REL_DATE
    }

    /// <summary>
    /// This enum has no converter attribute, so by default it serializes as an integer position and
    /// member order must be kept.
    /// </summary>
    public enum BusinessDefinitionType
    {
        PRODUCT,
        PRODUCT_LIFE,
        BENEFIT,
        VULNERABILITY
    }
}
