/*
 * Kinds of form element, read and written in JSON by model class names such as
 * "FormQuestionElementModel", so a name not listed here fails to convert.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Runtime.Serialization;

namespace JalleTro.Engine.Wrapper
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum FormElementType
    {
        [EnumMember(Value = "FormSectionElementModel")]
        Section = 0,

        [EnumMember(Value = "FormQuestionElementModel")]
        Question = 1,

        [EnumMember(Value = "FormRepeatableContainerModel")]
        Container = 2,

        [EnumMember(Value = "FormInlineContainerModel")]
        InlineContainer = 3,

        [EnumMember(Value = "FormDataSelectorElementModel")]
        DataSelector = 4
    }
}
