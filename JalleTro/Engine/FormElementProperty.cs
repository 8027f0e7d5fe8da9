/*
 * Models form element properties, each with a name and a value type that are read from JSON
 * through converters. Property types use EnumMemberStringEnumConverter. Property names use
 * TolerantStringToEnumConverter, so an unknown name reads as FormElementPropertyName.UNRECOGNIZED
 * instead of failing. The Pascal case aliases share the values of the upper case members, and the
 * element definition types cover forms, sections, questions and data selectors.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using System.Runtime.Serialization;

namespace JalleTro.Engine
{
    /// <summary>
    /// This is a data model of a generic Form Element property.
    /// Each element may have a collection of multiple properties.
    /// This class is intentonally declared as interface
    /// to allow multiple implementations of Form Element properties
    /// such as Initial Focus, Add Button Icon class and so on.
    /// </summary>
    public interface IFormElementPropertyModel
    {
        /// <summary>
        /// This is read through TolerantStringToEnumConverter, so an implementer may hold
        /// UNRECOGNIZED after loading JSON whose name this enum lacks.
        /// </summary>
        FormElementPropertyName Name { get; set; }
        FormElementPropertyType Type { get; set; }
    }

    /// <summary>
    /// The standard StringEnumConverter reading is used here, so an unknown type string makes
    /// deserialization throw. It does not fall back to a default value.
    /// </summary>
    [JsonConverter(typeof(EnumMemberStringEnumConverter))]
    public enum FormElementPropertyType
    {
        [EnumMember(Value = "ABSOLUTE")]
        ABSOLUTE,
        [EnumMember(Value = "RELATIVE_DATE")]
        RELATIVE_DATE,
        [EnumMember(Value = "RELATIVE_NUMERIC")]
        RELATIVE_NUMERIC,
        [EnumMember(Value = "TRANSLATION")]
        TRANSLATION,
        /// <summary>
        /// Absolute has ABSOLUTE's value and is not a separate property type.
        /// </summary>
        Absolute = ABSOLUTE
    }

    /// <summary>
    /// When the base reader throws for any reason, this converter returns UNRECOGNIZED for this
    /// enum and does not pass the exception on.
    /// </summary>
    [JsonConverter(typeof(TolerantStringToEnumConverter))]
    public enum FormElementPropertyName
    {
        [EnumMember(Value = "INITIAL_FOCUS")]
        INITIAL_FOCUS,
        [EnumMember(Value = "INITIAL_FOCUS_REF")]
        INITIAL_FOCUS_REF,
        [EnumMember(Value = "STEP")]
        STEP,
        [EnumMember(Value = "HEIGHT")]
        HEIGHT,
        [EnumMember(Value = "INITIAL_FOCUS_")]
        INITIAL_FOCUS_OFFSET,
		[EnumMember(Value = "INITIAL_FOCUS_UNITS")]
        INITIAL_FOCUS_UNITS,
		[EnumMember(Value = "INPUT_FORMAT")]
        INPUT_FORMAT,
        [EnumMember(Value = "DISPLAY_INPUT_MASK")]
        DISPLAY_INPUT_MASK,
        [EnumMember(Value = "MAX_LENGTH")]
        MAX_LENGTH,
        [EnumMember(Value = "PRECISION")]
        PRECISION,
        [EnumMember(Value = "AUTO_EXPANDABLE")]
        AUTO_EXPANDABLE,
        [EnumMember(Value = "NO_VALUE_ITEM")]
        NO_VALUE_ITEM,
        [EnumMember(Value = "LAYOUT_TYPE")]
        LAYOUT_TYPE,
        [EnumMember(Value = "FIRST_COLUMN_WIDTH")]
        FIRST_COLUMN_WIDTH,
        [EnumMember(Value = "MIN_INSTANCES")]
        MIN_INSTANCES,
        [EnumMember(Value = "MAX_INSTANCES")]
        MAX_INSTANCES,
        [EnumMember(Value = "MAX_VALUE")]
        MAX_VALUE,
        [EnumMember(Value = "MIN_VALUE")]
        MIN_VALUE,
        [EnumMember(Value = "MIN_MAX_RANGE_TYPE")]
        MIN_MAX_RANGE_TYPE,
        [EnumMember(Value = "CSS_STYLE")]
        CSS_STYLE,
        [EnumMember(Value = "ADD_BUTTON_ICON")]
        ADD_BUTTON_ICON,
        [EnumMember(Value = "REMOVE_BUTTON_ICON")]
        REMOVE_BUTTON_ICON,
        [EnumMember(Value = "DECIMAL_SYMBOL")]
        DECIMAL_SYMBOL,
        /// <summary>
        /// UNRECOGNIZED is 23 and ADD_BUTTON_LABEL is 24, and a new member placed before this one
        /// would renumber both.
        /// </summary>
        [EnumMember(Value = "UNRECOGNIZED")]
		UNRECOGNIZED,
		[EnumMember(Value = "ADD_BUTTON_LABEL")]
		ADD_BUTTON_LABEL,

        // Names the engine code uses for the properties above
        InitialFocus = INITIAL_FOCUS,
        InitialFocusRef = INITIAL_FOCUS_REF,
        InitialFocusOffset = INITIAL_FOCUS_OFFSET,
        InitialFocusUnits = INITIAL_FOCUS_UNITS,
        Step = STEP,
        Height = HEIGHT,
        Format = INPUT_FORMAT,
        /// <summary>
        /// Format, ParsingFormat and PostProcessor all equal INPUT_FORMAT, so only one of them may
        /// be a case label in a switch.
        /// </summary>
        ParsingFormat = INPUT_FORMAT,
        PostProcessor = INPUT_FORMAT,
        DisplayFormat = DISPLAY_INPUT_MASK,
        MaxLength = MAX_LENGTH,
        MaximumLength = MAX_LENGTH,
        Precision = PRECISION,
        DecimalPrecision = PRECISION,
        AutoExpandable = AUTO_EXPANDABLE,
        NoItemValue = NO_VALUE_ITEM,
        MinInstances = MIN_INSTANCES,
        MinimumInstancesCount = MIN_INSTANCES,
        MaxInstances = MAX_INSTANCES,
        MaximumInstancesCount = MAX_INSTANCES,
        MinValue = MIN_VALUE,
        RangeMinimumValue = MIN_VALUE,
        MaxValue = MAX_VALUE,
        RangeMaximumValue = MAX_VALUE,
        /// <summary>
        /// MinValueReltype has MIN_MAX_RANGE_TYPE's value, and no alias names that value for the
        /// maximum.
        /// </summary>
        MinValueReltype = MIN_MAX_RANGE_TYPE,
        View = CSS_STYLE,
        EntryIcon = ADD_BUTTON_ICON,
        ExitIcon = REMOVE_BUTTON_ICON,
        EntryLabel = ADD_BUTTON_LABEL,
        DecimalSymbol = DECIMAL_SYMBOL
    }

    /// <summary>
    /// Declares only the attribute definition uuid and does not extend IFormElementPropertyModel,
    /// so a class that needs both must implement both.
    /// </summary>
    public interface IFormElementRelativePropertyModel
    {
        string AttributeDefinitionUuid { get; set; }
    }

    [JsonConverter(typeof(EnumMemberStringEnumConverter))]
    public enum FormElementDefinitionType
    {
        [EnumMember(Value = "FORM")]
        FORM,
        [EnumMember(Value = "SECTION")]
        SECTION,
        [EnumMember(Value = "QUESTION")]
        QUESTION,
        [EnumMember(Value = "DATA_SELECTOR")]
        DATA_SELECTOR,
        /// <summary>
        /// Section and Question share the values of SECTION and QUESTION, while FORM and
        /// DATA_SELECTOR have no alias.
        /// </summary>
        Section = SECTION,
        Question = QUESTION
    }
}
