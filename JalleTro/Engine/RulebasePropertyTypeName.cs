/*
 * Lists the rulebase property type names, each tagged with its EnumMember JSON text. They are read
 * through TolerantStringToEnumConverter, so a name missing here loads as UNRECOGNIZED and does not
 * throw. Most members pair a widget kind with a setting, such as a spinner's initial focus or a
 * text box's maximum length. The aliases at the end share the values of the upper case members.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Runtime.Serialization;

namespace JalleTro.Engine
{
    [JsonConverter(typeof(TolerantStringToEnumConverter))]
    public enum RulebasePropertyTypeName
	{
		[EnumMember(Value = "INTEGER_SPINNER_INITIAL_FOCUS")]
        INTEGER_SPINNER_INITIAL_FOCUS,
        [EnumMember(Value = "INTEGER_SLIDER_INITIAL_FOCUS")]
        INTEGER_SLIDER_INITIAL_FOCUS,
        [EnumMember(Value = "INTEGER_SPINNER_DELTA")]
        INTEGER_SPINNER_DELTA,
        [EnumMember(Value = "INTEGER_SLIDER_DELTA")]
        INTEGER_SLIDER_DELTA,
        [EnumMember(Value = "DROPDOWN_HEIGHT")]
        DROPDOWN_HEIGHT,
        [EnumMember(Value = "DATE_INITIAL_FOCUS_OFFSET")]
        DATE_INITIAL_FOCUS_OFFSET,
        [EnumMember(Value = "DATE_INITIAL_FOCUS_UNITS")]
        DATE_INITIAL_FOCUS_UNITS,
        [EnumMember(Value = "DATE_INPUT_FORMAT")]
        DATE_INPUT_FORMAT,
        [EnumMember(Value = "DATE_PARTIAL_INPUT_FORMAT")]
        DATE_PARTIAL_INPUT_FORMAT,
        [EnumMember(Value = "STRING_TEXTBOX_SINGLE_MAX_LENGTH")]
        STRING_TEXTBOX_SINGLE_MAX_LENGTH,
        [EnumMember(Value = "INTEGER_TEXTBOX_MAX_LENGTH")]
        INTEGER_TEXTBOX_MAX_LENGTH,
        [EnumMember(Value = "DECIMAL_TEXTBOX_MAX_LENGTH")]
        DECIMAL_TEXTBOX_MAX_LENGTH,
        [EnumMember(Value = "DECIMAL_TEXTBOX_PRECISION")]
        DECIMAL_TEXTBOX_PRECISION,
        [EnumMember(Value = "TYPE_AHEAD_SUGGESTIONS_AMOUNT")]
        TYPE_AHEAD_SUGGESTIONS_AMOUNT,
        [EnumMember(Value = "SECTION_MIN_INSTANCES")]
        SECTION_MIN_INSTANCES,
        /// <summary>
        /// This DECIMAL_SYMBOL is 15, but FormElementPropertyName.DECIMAL_SYMBOL is 22. Casting one
        /// enum to the other gives MAX_INSTANCES, so map between them by name or by JSON text.
        /// </summary>
        [EnumMember(Value = "DECIMAL_SYMBOL")]
        DECIMAL_SYMBOL,
        [EnumMember(Value = "MULTISELECT_CHECKBOXES_VERTICAL_HEIGHT")]
        MULTISELECT_CHECKBOXES_VERTICAL_HEIGHT,
        [EnumMember(Value = "MULTISELECT_DROPDOWN_HEIGHT")]
        MULTISELECT_DROPDOWN_HEIGHT,
        [EnumMember(Value = "DATE_DISPLAY_INPUT_MASK")]
        DATE_DISPLAY_INPUT_MASK,
        [EnumMember(Value = "STRING_TEXTBOX_MULTI_AUTO_EXPANDABLE")]
        STRING_TEXTBOX_MULTI_AUTO_EXPANDABLE,
        [EnumMember(Value = "STRING_TEXTBOX_MULTI_HEIGHT")]
        STRING_TEXTBOX_MULTI_HEIGHT,
        [EnumMember(Value = "STRING_TEXTBOX_MULTI_MAX_LENGTH")]
        STRING_TEXTBOX_MULTI_MAX_LENGTH,
		[EnumMember(Value = "DROPDOWN_RADIO_BUTTONS_VERTICAL_HEIGHT")]
		DROPDOWN_RADIO_BUTTONS_VERTICAL_HEIGHT,
        [EnumMember(Value = "DROPDOWN_COMBOBOX_INITIAL_FOCUS")]
        DROPDOWN_COMBOBOX_INITIAL_FOCUS,
        [EnumMember(Value = "DROPDOWN_COMBOBOX_HEIGHT")]
        DROPDOWN_COMBOBOX_HEIGHT,
		[EnumMember(Value = "FORM_LAYOUT_TYPE")]
		FORM_LAYOUT_TYPE,
		[EnumMember(Value = "FORM_FIRST_COLUMN_WIDTH")]
        FORM_FIRST_COLUMN_WIDTH,
        /// <summary>
        /// UNRECOGNIZED is 27, and the four members after it take 28 to 31, so inserting anything
        /// earlier renumbers them.
        /// </summary>
        [EnumMember(Value = "UNRECOGNIZED")]
        UNRECOGNIZED,
        /// <summary>
        /// These four members have Pascal case names with upper case JSON texts, so their JSON form
        /// differs from their names.
        /// </summary>
        [EnumMember(Value = "DATE_MAX_LENGTH")]
        DateMaxLength,
        [EnumMember(Value = "DATE_TIME_MAX_LENGTH")]
        DateTimeMaxLength,
        [EnumMember(Value = "TIME_MAX_LENGTH")]
        TimeMaxLength,
        [EnumMember(Value = "STRING_DICTIONARY_HEIGHT")]
        DictionaryHeight,

        // Names the engine code uses for the properties above. Vertical integers are spinners and
        // horizontal ones sliders.
        IntegerVerticalInitialFocus = INTEGER_SPINNER_INITIAL_FOCUS,
        IntegerHorizontalInitialFocus = INTEGER_SLIDER_INITIAL_FOCUS,
        IntegerVerticalStep = INTEGER_SPINNER_DELTA,
        IntegerHorizontalStep = INTEGER_SLIDER_DELTA,
        DropdownHeight = DROPDOWN_HEIGHT,
        DateInitialDateOffset = DATE_INITIAL_FOCUS_OFFSET,
        DateInitialDateUnit = DATE_INITIAL_FOCUS_UNITS,
        /// <summary>
        /// DateFormat and DateDefaultInputFormat share DATE_INPUT_FORMAT's value, and PartialFormat
        /// and PartialDateDefaultInputFormat share the partial date one, so neither pair can be two
        /// case labels in one switch.
        /// </summary>
        DateFormat = DATE_INPUT_FORMAT,
        DateDefaultInputFormat = DATE_INPUT_FORMAT,
        PartialFormat = DATE_PARTIAL_INPUT_FORMAT,
        PartialDateDefaultInputFormat = DATE_PARTIAL_INPUT_FORMAT,
        /// <summary>
        /// Only INTEGER_TEXTBOX_MAX_LENGTH has a max length alias, so the string, decimal and date
        /// max length members are reached by their own names.
        /// </summary>
        IntegerMaxLength = INTEGER_TEXTBOX_MAX_LENGTH,
        DoublePrecision = DECIMAL_TEXTBOX_PRECISION,
        SectionMinimumInstancesDefault = SECTION_MIN_INSTANCES,
        DecimalSymbol = DECIMAL_SYMBOL,
        MultilineTextAutoExpand = STRING_TEXTBOX_MULTI_AUTO_EXPANDABLE
    }
}
