/*
 * Reads a form element property's loosely typed Value as a bool, long, float or DateTime. Each
 * reader accepts either an already-typed boxed value or a string to parse. GetLongValue and
 * GetDateValue build on GetNullableLongValue. The two nullable readers also accept a null property
 * and return null for it.
 */
namespace JalleTro.Engine.Wrapper
{
    using System;

    using Common.Core;

    using JalleTro.Engine.Interface;

    public static class PropertyExtensions
    {
        public static bool? GetBoolValue(this FormElementAbsolutePropertyModel property)
        {
            if (property.Value is bool)
            {
                return (bool)property.Value;
            }

            bool tempValue;
            // A value that is not a boxed bool is parsed from its string form, so text such as
            // "True" or "false" gives a bool; bool.TryParse ignores case. A null value or any
            // other text gives null.
            if (bool.TryParse(property.Value?.ToString(), out tempValue))
            {
                return tempValue;
            }

            return null;
        }

        public static long GetLongValue(this FormElementAbsolutePropertyModel property)
        {
            // Null, unparsable and unsupported values all collapse to 0, so a caller cannot tell a
            // real zero from a missing value.
            return property.GetNullableLongValue() ?? 0L;
        }

        public static DateTime GetDateValue(this FormElementAbsolutePropertyModel property)
        {
            // Numbers are treated as milliseconds since 1970-01-01 UTC; for example
            // 86400000 gives 1970-01-02 00:00.
            if (property.Value.IsNumber())
            {
                // The millisecond count comes from GetLongValue, which reads only int, long or
                // integer strings; any other numeric value counts as 0 and gives the epoch itself.
                var milliSeconds = TimeSpan.FromMilliseconds(property.GetLongValue());
                return new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).Add(milliSeconds);
            }

            // Non-numeric values go through the default date formats. If the parser returns null,
            // reading .Value throws InvalidOperationException instead of returning a default date.
            DateTime? date = DateUtils.ParseDateWithDefaultFormats(property.Value.ToString());
            return date.Value;
        }

        /// <summary>
        /// Gets the value of the property as a nullable long. 
        /// If the value is null or cannot be cast to a long then NULL is returned.
        /// </summary>
        public static long? GetNullableLongValue(this FormElementAbsolutePropertyModel property)
        {
            if (property == null)
            {
                return null;
            }

            // Only boxed int, boxed long and strings are accepted; other numeric types such as
            // double or decimal return null rather than being converted.
            if (property.Value is int)
            {
                return (int)property.Value;
            }

            if (property.Value is long)
            {
                return (long?)property.Value;
            }

            long parsedValue;
            // The string must parse as a whole integer, so "12" gives 12 while "12.5" or "1e3"
            // gives null.
            if (property.Value is string && long.TryParse((string)property.Value, out parsedValue))
            {
                return parsedValue;
            }

            return null;
        }

        /// <summary>
        ///  <see cref="GetNullableLongValue"/> for description. Same as that method, but for floats.
        /// </summary>
        public static float? GetNullableFloatValue(this FormElementAbsolutePropertyModel property)
        {
            if (property == null)
            {
                return null;
            }

            if (property.Value is float)
            {
                return (float?)property.Value;
            }

            if (property.Value is double)
            {
                // A double is narrowed to float, so digits beyond float's roughly seven
                // significant digits are lost.
                return (float)(double)property.Value;
            }

            if (property.Value is int)
            {
                return (float)(int)property.Value;
            }

            if (property.Value is long)
            {
                return (float)(long)property.Value;
            }

            float parsedValue;
            // float.TryParse follows the current culture, so the decimal and thousands separators
            // it accepts depend on that culture.
            if (property.Value is string && float.TryParse((string)property.Value, out parsedValue))
            {
                return parsedValue;
            }

            return null;
        }
    }
}
