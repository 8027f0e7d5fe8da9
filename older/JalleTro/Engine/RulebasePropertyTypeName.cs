/*
 * Names rulebase property types. Most of them join a FormElementDataType name to a
 * FormElementPropertyName text: DROPDOWN plus HEIGHT gives DROPDOWN_HEIGHT, and DATE plus
 * INPUT_FORMAT gives DATE_INPUT_FORMAT. Some start with SECTION or FORM, which are
 * FormElementDefinitionType members. Others use words that no FormElementPropertyName member has,
 * such as DELTA and TYPE_AHEAD_SUGGESTIONS_AMOUNT. Every EnumMember value repeats its member name
 * exactly. DECIMAL_SYMBOL has the same JSON text here as in FormElementPropertyName, yet its
 * number is 15 here and 22 there.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;


namespace JalleTro.Engine
{
    /// <summary>
    /// As with FormElementPropertyName, JSON reading and writing go through
    /// TolerantStringToEnumConverter rather than StringEnumConverter.
    /// </summary>
    [JsonConverter(typeof(TolerantStringToEnumConverter))]
    public enum RulebasePropertyTypeName
    {
        [System.Runtime.Serialization.EnumMember(Value = "INTEGER_SPINNER_INITIAL_FOCUS")]
        INTEGER_SPINNER_INITIAL_FOCUS,
        [System.Runtime.Serialization.EnumMember(Value = "INTEGER_SLIDER_INITIAL_FOCUS")]
        INTEGER_SLIDER_INITIAL_FOCUS,
        [System.Runtime.Serialization.EnumMember(Value = "INTEGER_SPINNER_DELTA")]
        INTEGER_SPINNER_DELTA,
        [System.Runtime.Serialization.EnumMember(Value = "INTEGER_SLIDER_DELTA")]
        INTEGER_SLIDER_DELTA,
        [System.Runtime.Serialization.EnumMember(Value = "DROPDOWN_HEIGHT")]
        DROPDOWN_HEIGHT,
        [System.Runtime.Serialization.EnumMember(Value = "DATE_INITIAL_FOCUS_OFFSET")]
        DATE_INITIAL_FOCUS_OFFSET,
        [System.Runtime.Serialization.EnumMember(Value = "DATE_INITIAL_FOCUS_UNITS")]
        DATE_INITIAL_FOCUS_UNITS,
        [System.Runtime.Serialization.EnumMember(Value = "DATE_INPUT_FORMAT")]
        DATE_INPUT_FORMAT,
        [System.Runtime.Serialization.EnumMember(Value = "DATE_PARTIAL_INPUT_FORMAT")]
        DATE_PARTIAL_INPUT_FORMAT,
        [System.Runtime.Serialization.EnumMember(Value = "STRING_TEXTBOX_SINGLE_MAX_LENGTH")]
        STRING_TEXTBOX_SINGLE_MAX_LENGTH,
        [System.Runtime.Serialization.EnumMember(Value = "INTEGER_TEXTBOX_MAX_LENGTH")]
        INTEGER_TEXTBOX_MAX_LENGTH,
        [System.Runtime.Serialization.EnumMember(Value = "DECIMAL_TEXTBOX_MAX_LENGTH")]
        DECIMAL_TEXTBOX_MAX_LENGTH,
        [System.Runtime.Serialization.EnumMember(Value = "DECIMAL_TEXTBOX_PRECISION")]
        DECIMAL_TEXTBOX_PRECISION,
        [System.Runtime.Serialization.EnumMember(Value = "TYPE_AHEAD_SUGGESTIONS_AMOUNT")]
        TYPE_AHEAD_SUGGESTIONS_AMOUNT,
        [System.Runtime.Serialization.EnumMember(Value = "SECTION_MIN_INSTANCES")]
        SECTION_MIN_INSTANCES,
        [System.Runtime.Serialization.EnumMember(Value = "DECIMAL_SYMBOL")]
        DECIMAL_SYMBOL,
        [System.Runtime.Serialization.EnumMember(Value = "MULTISELECT_CHECKBOXES_VERTICAL_HEIGHT")]
        MULTISELECT_CHECKBOXES_VERTICAL_HEIGHT,
        [System.Runtime.Serialization.EnumMember(Value = "MULTISELECT_DROPDOWN_HEIGHT")]
        MULTISELECT_DROPDOWN_HEIGHT,
        [System.Runtime.Serialization.EnumMember(Value = "DATE_DISPLAY_INPUT_MASK")]
        DATE_DISPLAY_INPUT_MASK,
        [System.Runtime.Serialization.EnumMember(Value = "STRING_TEXTBOX_MULTI_AUTO_EXPANDABLE")]
        STRING_TEXTBOX_MULTI_AUTO_EXPANDABLE,
        [System.Runtime.Serialization.EnumMember(Value = "STRING_TEXTBOX_MULTI_HEIGHT")]
        STRING_TEXTBOX_MULTI_HEIGHT,
        [System.Runtime.Serialization.EnumMember(Value = "STRING_TEXTBOX_MULTI_MAX_LENGTH")]
        STRING_TEXTBOX_MULTI_MAX_LENGTH,
        [System.Runtime.Serialization.EnumMember(Value = "DROPDOWN_RADIO_BUTTONS_VERTICAL_HEIGHT")]
        DROPDOWN_RADIO_BUTTONS_VERTICAL_HEIGHT,
        [System.Runtime.Serialization.EnumMember(Value = "DROPDOWN_COMBOBOX_INITIAL_FOCUS")]
        DROPDOWN_COMBOBOX_INITIAL_FOCUS,
        [System.Runtime.Serialization.EnumMember(Value = "DROPDOWN_COMBOBOX_HEIGHT")]
        DROPDOWN_COMBOBOX_HEIGHT,
        [System.Runtime.Serialization.EnumMember(Value = "FORM_LAYOUT_TYPE")]
        FORM_LAYOUT_TYPE,
        [System.Runtime.Serialization.EnumMember(Value = "FORM_FIRST_COLUMN_WIDTH")]
        FORM_FIRST_COLUMN_WIDTH,
        /// <summary>
        /// UNRECOGNIZED is declared last and so is numbered 27; adding a member anywhere before it
        /// changes that number for any code that stores or compares it as an integer.
        /// </summary>
        [System.Runtime.Serialization.EnumMember(Value = "UNRECOGNIZED")]
        UNRECOGNIZED
    }
}
