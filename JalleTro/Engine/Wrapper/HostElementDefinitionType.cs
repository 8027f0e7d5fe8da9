/*
 * Kinds of host element definition, exchanged in JSON by EnumMember text; without explicit
 * numbers, integer values follow declaration order from zero.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Runtime.Serialization;

namespace JalleTro.Engine.Wrapper
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum HostElementDefinitionType
    {
        [EnumMember(Value = "SectionDefinition")]
        Section,

        [EnumMember(Value = "QuestionDefinition")]
        Question,

        [EnumMember(Value = "FormDefinition")]
        Form,

        [EnumMember(Value = "DataSelectorDefinition")]
        DataSelector
    }
}
