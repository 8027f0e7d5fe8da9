/*
 * Classifies a form element property's value as absolute, relative to a date, relative to a
 * number, or a translation; StringEnumConverter maps each member to JSON text identical to its
 * name.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace JalleTro.Engine
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum FormElementPropertyType
    {
        [System.Runtime.Serialization.EnumMember(Value = "ABSOLUTE")]
        ABSOLUTE,
        [System.Runtime.Serialization.EnumMember(Value = "RELATIVE_DATE")]
        RELATIVE_DATE,
        [System.Runtime.Serialization.EnumMember(Value = "RELATIVE_NUMERIC")]
        RELATIVE_NUMERIC,
        [System.Runtime.Serialization.EnumMember(Value = "TRANSLATION")]
        TRANSLATION
    }
}
