/*
 * Lists the question input styles a host form can show, from text and numeric fields through
 * dates, pick lists, buttons and selection controls. Every EnumMember text equals its member name,
 * so JSON carries the names as written, and a style not listed here fails to convert.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Runtime.Serialization;

namespace JalleTro.Engine.Wrapper
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum HostQuestionDefinitionType
    {
        [EnumMember(Value = "TextMultiline")]
        TextMultiline,

        [EnumMember(Value = "Text")]
        Text,

        [EnumMember(Value = "Integer")]
        Integer,

        [EnumMember(Value = "IntegerVertical")]
        IntegerVertical,

        [EnumMember(Value = "IntegerHorizontal")]
        IntegerHorizontal,

        [EnumMember(Value = "Float")]
        Float,

        [EnumMember(Value = "Date")]
        Date,

        [EnumMember(Value = "DatePartial")]
        DatePartial,

        /// <summary>
        /// Several controls come in single and multiple-choice pairs, such as PickListSingle and
        /// PickListMultiple, or LabelButtons and LabelButtonsMultiple.
        /// </summary>
        [EnumMember(Value = "PickListSingle")]
        PickListSingle,

        [EnumMember(Value = "PickListMultiple")]
        PickListMultiple,

        [EnumMember(Value = "Dropdown")]
        Dropdown,

        [EnumMember(Value = "LabelButtons")]
        LabelButtons,

        [EnumMember(Value = "LabelButtonsMultiple")]
        LabelButtonsMultiple,

        [EnumMember(Value = "IconButtons")]
        IconButtons,

        [EnumMember(Value = "IconButtonsMultiple")]
        IconButtonsMultiple,

        [EnumMember(Value = "Dictionary")]
        Dictionary,

        [EnumMember(Value = "Select")]
        Select,

        [EnumMember(Value = "SelectMultiple")]
        SelectMultiple,

        [EnumMember(Value = "Radio")]
        Radio,

        [EnumMember(Value = "Checkbox")]
        Checkbox,

        [EnumMember(Value = "Toggle")]
        Toggle,

        /// <summary>
        /// Implicit numbering runs from zero in declaration order, so TriState is 21, and
        /// reordering members changes their integer values.
        /// </summary>
        [EnumMember(Value = "TriState")]
        TriState,

        [EnumMember(Value = "Typeahead")]
        Typeahead,

        [EnumMember(Value = "Autocomplete")]
        Autocomplete
    }
}
