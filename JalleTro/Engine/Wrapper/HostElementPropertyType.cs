/*
 * Each member serializes as EnumMember text worded differently from its name; for example,
 * RelativeDate becomes "DateFormElementProperty". Integer values follow declaration order, so
 * inserting a member shifts later ones.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Runtime.Serialization;

namespace JalleTro.Engine.Wrapper
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum HostElementPropertyType
    {
        [EnumMember(Value = "AbsoluteFormElementProperty")]
        Absolute,

        [EnumMember(Value = "DateFormElementProperty")]
        RelativeDate,

        [EnumMember(Value = "NumericFormElementProperty")]
        RelativeNumeric,

        [EnumMember(Value = "StringFormElementProperty")]
        AbsoluteString,

        [EnumMember(Value = "BoolFormElementProperty")]
        AbsoluteBool

    }
}
