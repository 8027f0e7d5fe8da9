/*
 * Names the configurable properties of a form element, from focus and sizing settings to instance
 * counts, value limits, styling and button icons and labels. IFormElementPropertyModel pairs one
 * of these names with a FormElementPropertyType. Many of these texts also appear as the tail of
 * RulebasePropertyTypeName members, as HEIGHT in DROPDOWN_HEIGHT, but the two enums are separate
 * types with their own numbering.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace JalleTro.Engine
{
    /// <summary>
    /// JSON reading and writing go through TolerantStringToEnumConverter, not StringEnumConverter,
    /// so the handling of each text is decided by that converter.
    /// </summary>
    [JsonConverter(typeof(TolerantStringToEnumConverter))]
    public enum FormElementPropertyName
    {
        [System.Runtime.Serialization.EnumMember(Value = "INITIAL_FOCUS")]
        INITIAL_FOCUS,
        [System.Runtime.Serialization.EnumMember(Value = "INITIAL_FOCUS_REF")]
        INITIAL_FOCUS_REF,
        [System.Runtime.Serialization.EnumMember(Value = "STEP")]
        STEP,
        [System.Runtime.Serialization.EnumMember(Value = "HEIGHT")]
        HEIGHT,
        [System.Runtime.Serialization.EnumMember(Value = "INITIAL_FOCUS_")]
        INITIAL_FOCUS_OFFSET,
        [System.Runtime.Serialization.EnumMember(Value = "INITIAL_FOCUS_UNITS")]
        INITIAL_FOCUS_UNITS,
        [System.Runtime.Serialization.EnumMember(Value = "INPUT_FORMAT")]
        INPUT_FORMAT,
        [System.Runtime.Serialization.EnumMember(Value = "DISPLAY_INPUT_MASK")]
        DISPLAY_INPUT_MASK,
        [System.Runtime.Serialization.EnumMember(Value = "MAX_LENGTH")]
        MAX_LENGTH,
        [System.Runtime.Serialization.EnumMember(Value = "PRECISION")]
        PRECISION,
        [System.Runtime.Serialization.EnumMember(Value = "AUTO_EXPANDABLE")]
        AUTO_EXPANDABLE,
        [System.Runtime.Serialization.EnumMember(Value = "NO_VALUE_ITEM")]
        NO_VALUE_ITEM,
        [System.Runtime.Serialization.EnumMember(Value = "LAYOUT_TYPE")]
        LAYOUT_TYPE,
        [System.Runtime.Serialization.EnumMember(Value = "FIRST_COLUMN_WIDTH")]
        FIRST_COLUMN_WIDTH,
        [System.Runtime.Serialization.EnumMember(Value = "MIN_INSTANCES")]
        MIN_INSTANCES,
        [System.Runtime.Serialization.EnumMember(Value = "MAX_INSTANCES")]
        MAX_INSTANCES,
        [System.Runtime.Serialization.EnumMember(Value = "MAX_VALUE")]
        MAX_VALUE,
        [System.Runtime.Serialization.EnumMember(Value = "MIN_VALUE")]
        MIN_VALUE,
        [System.Runtime.Serialization.EnumMember(Value = "MIN_MAX_RANGE_TYPE")]
        MIN_MAX_RANGE_TYPE,
        [System.Runtime.Serialization.EnumMember(Value = "CSS_STYLE")]
        CSS_STYLE,
        [System.Runtime.Serialization.EnumMember(Value = "ADD_BUTTON_ICON")]
        ADD_BUTTON_ICON,
        [System.Runtime.Serialization.EnumMember(Value = "REMOVE_BUTTON_ICON")]
        REMOVE_BUTTON_ICON,
        [System.Runtime.Serialization.EnumMember(Value = "DECIMAL_SYMBOL")]
        DECIMAL_SYMBOL,
        /// <summary>
        /// Members are numbered implicitly by position, so UNRECOGNIZED is 23 and ADD_BUTTON_LABEL,
        /// declared after it, is 24; inserting a member above either one shifts these numbers and
        /// changes the meaning of any value stored as a number.
        /// </summary>
        [System.Runtime.Serialization.EnumMember(Value = "UNRECOGNIZED")]
        UNRECOGNIZED,
        [System.Runtime.Serialization.EnumMember(Value = "ADD_BUTTON_LABEL")]
        ADD_BUTTON_LABEL
    }
}
