/*
 * Marks a form element definition as a form, a section or a question, written to JSON under those
 * same names.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace JalleTro.Engine
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum FormElementDefinitionType
    {
        [System.Runtime.Serialization.EnumMember(Value = "FORM")]
        FORM,
        [System.Runtime.Serialization.EnumMember(Value = "SECTION")]
        SECTION,
        [System.Runtime.Serialization.EnumMember(Value = "QUESTION")]
        QUESTION
    }
}
