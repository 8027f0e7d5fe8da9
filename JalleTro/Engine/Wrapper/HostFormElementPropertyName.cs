/*
 * Names the settings a host form element can carry, such as length, numeric range and precision,
 * repeat instance limits, button icons and labels, and styling. In JSON each setting travels as
 * its upper-case, underscore-separated EnumMember text, never as the member name.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Runtime.Serialization;

namespace JalleTro.Engine.Wrapper
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum HostFormElementPropertyName
    {
        [EnumMember(Value = "MAX_LENGTH")]
        MaxLength,

        [EnumMember(Value = "INITIAL_FOCUS")]
        InitialFocus,

        [EnumMember(Value = "PRECISION")]
        Precision,

        [EnumMember(Value = "STEP")]
        Step,

        [EnumMember(Value = "HEIGHT")]
        Height,

        /// <summary>
        /// Members have implicit numbers by position, so adding one here renumbers MinInstances and
        /// every member after it.
        /// </summary>
        [EnumMember(Value = "MIN_INSTANCES")]
        MinInstances,

        [EnumMember(Value = "MAX_INSTANCES")]
        MaxInstances,

        [EnumMember(Value = "INPUT_FORMAT")]
        InputFormat,

        [EnumMember(Value = "DECIMAL_SYMBOL")]
        DecimalSymbol,

        [EnumMember(Value = "MIN_VALUE")]
        MinValue,

        [EnumMember(Value = "MAX_VALUE")]
        MaxValue,

        [EnumMember(Value = "NO_VALUE_ITEM")]
        NoValueItem,

        [EnumMember(Value = "CSS_STYLE")]
        CssStyle,

        [EnumMember(Value = "ADD_BUTTON_ICON")]
        AddButtonIcon,

        [EnumMember(Value = "REMOVE_BUTTON_ICON")]
        RemoveButtonIcon,

        [EnumMember(Value = "ADD_BUTTON_LABEL")]
        AddButtonLabel,

        [EnumMember(Value = "AUTO_EXPANDABLE")]
        AutoExapndable
    }
}
