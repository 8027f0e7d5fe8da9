/*
 * Kinds of form answer, from a whole form down to one question; JSON carries the upper-case
 * EnumMember text, such as "QUESTION".
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Runtime.Serialization;

namespace JalleTro.Engine.Wrapper
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum FormAnswerType
    {
        [EnumMember(Value = "FORM")]
        Form = 0,

        [EnumMember(Value = "SECTION")]
        Section = 1,

        [EnumMember(Value = "CONTAINER")]
        Container = 2,

        [EnumMember(Value = "QUESTION")]
        Question = 3
    }
}
