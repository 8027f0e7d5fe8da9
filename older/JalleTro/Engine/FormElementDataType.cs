/*
 * Lists the input control kinds for a form element, by value type and widget. It has no JSON
 * converter attribute of its own, so it follows the serializer's default enum handling.
 */
namespace JalleTro.Engine
{
    public enum FormElementDataType
    {
        INTEGER_TEXTBOX,
        STRING_TEXTBOX_SINGLE,
        DECIMAL_TEXTBOX,
        MULTISELECT_CHECKBOXES_VERTICAL,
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
        MULTISELECT_DROPDOWN
    }
}
