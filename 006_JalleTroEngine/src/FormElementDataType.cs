using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace JalleTro.Engine
{
    /// <summary>
    /// This enum has no converter attribute, so by default JSON holds its integer value. New
    /// members belong at the end so existing numbers keep their meaning.
    /// </summary>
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
				MULTISELECT_DROPDOWN
    }
}
