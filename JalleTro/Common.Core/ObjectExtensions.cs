using System;
using System.Globalization;
using Newtonsoft.Json.Linq;

namespace Common.Core
{
    public static class ObjectExtensions
    {
        /// <summary>
        /// The value as a decimal: numbers are converted, text is parsed with the invariant
        /// culture ("5", "5.00", "1e3"), a JSON value by what it holds. Null when the value is
        /// null, not numeric, or out of decimal's range (NaN, infinity).
        /// </summary>
        public static decimal? GetDecimal(this object value)
        {
            if (value is JValue jValue)
            {
                value = jValue.Value;
            }

            if (value is string text)
            {
                return decimal.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out var parsed)
                    ? parsed
                    : (decimal?)null;
            }

            if (!IsNumber(value))
            {
                return null;
            }

            try
            {
                return Convert.ToDecimal(value, CultureInfo.InvariantCulture);
            }
            catch (OverflowException)
            {
                return null;
            }
        }

        /// <summary>
        /// True for a value of a numeric type, or a JSON value holding one; text is not a number
        /// here, even when it could be parsed as one.
        /// </summary>
        public static bool IsNumber(this object value)
        {
            if (value is JValue jValue)
            {
                value = jValue.Value;
            }

            return value is sbyte || value is byte || value is short || value is ushort ||
                   value is int || value is uint || value is long || value is ulong ||
                   value is float || value is double || value is decimal;
        }
    }
}
