using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Runtime.Serialization;

namespace JalleTro.Engine.Wrapper
{
    //These are values returned from LM class CaseStatusType so they must be semantically the same
    [JsonConverter(typeof(StringEnumConverter))]
    public enum CaseStatusType
    {
        [EnumMember(Value = "INCOMPLETE")]
        Incomplete = 0,

        [EnumMember(Value = "COMPLETE")]
        Complete = 1
    }
}
