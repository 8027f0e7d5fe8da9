/*
 * Case life status that Newtonsoft.Json's StringEnumConverter reads and writes as the EnumMember
 * text INCOMPLETE or COMPLETE; Incomplete is 0 and so is the default.
 */
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace JalleTro.Engine.Wrapper
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum LifeStatusType
    {
        [EnumMember(Value = "INCOMPLETE")]
        Incomplete,
        [EnumMember(Value = "COMPLETE")]
        Complete
    }
}
