/*
 * Navigation element kind, serialized by StringEnumConverter as the EnumMember text, which here
 * matches each member name.
 */
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace JalleTro.Engine.Wrapper
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum NavigationElementModelType
    {
        /// <summary>
        /// Base has the underlying value 0, so an unset field of this type reads as Base.
        /// </summary>
        [EnumMember(Value = "Base")]
        Base,
        [EnumMember(Value = "Drilldown")]
        Drilldown,
        [EnumMember(Value = "DrilldownHeader")]
        DrilldownHeader,
        [EnumMember(Value = "DrilldownFooter")]
        DrilldownFooter
    }
}
