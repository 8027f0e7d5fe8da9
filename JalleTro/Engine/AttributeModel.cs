using System;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace JalleTro.Engine
{
    /// <summary>
    /// The JSON text comes from the EnumMember values. Changing a Value string breaks stored data,
    /// while renaming a member does not. A member whose name equals another member's Value string
    /// makes Json.NET reject the whole enum, so INTEGER, DECIMAL, STRING, DATE and REFERENCE carry
    /// the Value and their Pascal case names are the aliases.
    /// </summary>
    [JsonConverter(typeof(EnumMemberStringEnumConverter))]
    public enum AttributeType
    {
        [EnumMember(Value = "INTEGER")]
        INTEGER,
        [EnumMember(Value = "DECIMAL")]
        DECIMAL,
        [EnumMember(Value = "STRING")]
        STRING,
        [EnumMember(Value = "DATE_PARTIAL")]
        DatePartial,
        [EnumMember(Value = "DATE")]
        DATE,
        [EnumMember(Value = "REFERENCE")]
        REFERENCE,
        [EnumMember(Value = "BINARY")]
        BINARY,
        [EnumMember(Value = "PARTY")]
        PARTY,
        [EnumMember(Value = "COLLECTION_UUID")]
        COLLECTION_UUID,

        // Other names the engine code uses for the types above. Booleans, multiselects, lookups,
        // classifiers and dictionaries are reference attributes, and a duration is a partial date.
        Integer = INTEGER,
        Whole = INTEGER,
        NUMBER = INTEGER,
        Decimal = DECIMAL,
        Number = DECIMAL,
        Numeric = DECIMAL,
        Float = DECIMAL,
        String = STRING,
        Text = STRING,
        PartialDate = DatePartial,
        PARTIALDATE = DatePartial,
        PARTIAL_DATE = DatePartial,
        Duration = DatePartial,
        Date = DATE,
        Reference = REFERENCE,
        ReferenceId = REFERENCE,
        Boolean = REFERENCE,
        Multiselect = REFERENCE,
        LookupGroup = REFERENCE,
        Classifier = REFERENCE,
        Dictionary = REFERENCE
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
    [JsonConverter(typeof(EnumMemberStringEnumConverter))]
    public enum AttributeRangeType
    {
        [EnumMember(Value = "ABS_INTEGER")]
        ABS_INTEGER,
        [EnumMember(Value = "ABS_DECIMAL")]
        ABS_DECIMAL,
        [EnumMember(Value = "ABS_DATE")]
        ABS_DATE,
        [EnumMember(Value = "REL_DATE")]
        REL_DATE,

        // JsonRulebaseRangeConverter parses the JSON "type" by member name, so the names above stay
        // and the converter's names are aliases.
        Integer = ABS_INTEGER,
        Decimal = ABS_DECIMAL,
        Date = ABS_DATE,
        DateRelative = REL_DATE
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
