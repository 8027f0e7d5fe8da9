/*
 * Lists the form widget kinds and the other names the engine uses for them. There is no EnumMember
 * text or converter attribute here, so each member's number comes from its declared place, from
 * INTEGER_TEXTBOX as 0 to SELECT_MULTIPLE_DELETE as 23.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace JalleTro.Engine
{
    public enum FormElementDataType
    {
        INTEGER_TEXTBOX,
        STRING_TEXTBOX_SINGLE,
        DECIMAL_TEXTBOX,
        MULTISELECT_CHECKBOXES_VERTICAL,
        MULTISELECT_CHECKBOXES_HORIZONTAL,
        DATE,
        DATE_PARTIAL,
        DROPDOWN,
        DROPDOWN_COMBOBOX,
        INTEGER_SPINNER,
        INTEGER_SLIDER,
        STRING_TEXTBOX_MULTI,
        STRING_DICTIONARY,
        DROPDOWN_LABELLED_BUTTONS,
        DROPDOWN_ICONIC_BUTTONS,
				DROPDOWN_RADIO_BUTTONS_HORIZONTAL,
				DROPDOWN_RADIO_BUTTONS_VERTICAL,
        MULTISELECT_LABELLED_BUTTONS,
				MULTISELECT_ICONIC_BUTTONS,
				MULTISELECT_DROPDOWN,
        DATE_TIME,
        TIME,
        SELECT_MULTIPLE,
        /// <summary>
        /// New members go after this one, because inserting one earlier renumbers every member that
        /// follows and changes any stored numeric value.
        /// </summary>
        SELECT_MULTIPLE_DELETE,

        // Names the engine code uses for the widgets above
        Integer = INTEGER_TEXTBOX,
        IntegerAlignVertical = INTEGER_SPINNER,
        IntegerAlignHorizontal = INTEGER_SLIDER,
        Decimal = DECIMAL_TEXTBOX,
        String = STRING_TEXTBOX_SINGLE,
        Text = STRING_TEXTBOX_SINGLE,
        MultilineText = STRING_TEXTBOX_MULTI,
        Date = DATE,
        PartialDate = DATE_PARTIAL,
        DateTime = DATE_TIME,
        Time = TIME,
        Dictionary = STRING_DICTIONARY,
        /// <summary>
        /// Dictionary, Select and InlineClassifier all equal STRING_DICTIONARY, so they cannot
        /// appear together as case labels in one switch.
        /// </summary>
        Select = STRING_DICTIONARY,
        InlineClassifier = STRING_DICTIONARY,
        Dropdown = DROPDOWN,
        DropdownOptions = DROPDOWN,
        DropdownReferenceData = DROPDOWN_COMBOBOX,
        Radio = DROPDOWN_RADIO_BUTTONS_VERTICAL,
        SelectOptions = DROPDOWN_RADIO_BUTTONS_VERTICAL,
        /// <summary>
        /// SelectReferenceData maps to the horizontal radio buttons, while Radio and SelectOptions
        /// map to the vertical ones.
        /// </summary>
        SelectReferenceData = DROPDOWN_RADIO_BUTTONS_HORIZONTAL,
        Checkboxes = MULTISELECT_CHECKBOXES_VERTICAL,
        MultiSelectOptions = MULTISELECT_CHECKBOXES_VERTICAL,
        MultiSelect = MULTISELECT_DROPDOWN,
        MultiSelectReferenceData = MULTISELECT_DROPDOWN,
        LabelAnswerButton = DROPDOWN_LABELLED_BUTTONS,
        LabelAnswerMultipleButton = MULTISELECT_LABELLED_BUTTONS,
        IconAnswerButton = DROPDOWN_ICONIC_BUTTONS,
        IconAnswerMultipleButton = MULTISELECT_ICONIC_BUTTONS,
        SelectMultiple = SELECT_MULTIPLE,
        /// <summary>
        /// A member added after this alias without a value would take 24, the next number after
        /// SELECT_MULTIPLE_DELETE.
        /// </summary>
        SelectMultipleDelete = SELECT_MULTIPLE_DELETE
    }
}
