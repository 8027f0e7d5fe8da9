/*
 * Extension methods that turn loose values into dates and shift dates by years, months or days.
 * Parsing tries a fixed list of exact formats in order under the invariant culture, then an
 * optional culture-dependent fallback. The start and end offset helpers wrap the plain unit shift,
 * moving one unit less and one day more to land on period edges.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using static JalleTro.Engine.Interface.RulebaseDateConstants;

namespace JalleTro.Engine.Interface
{
    public static class DateUtils
    {
        public static DateTime? GetDateWithDefaultFormats(this object input)
        {
            // DateTime input passes through; other values are parsed from their string form with
            // the fixed formats only, and null yields null.
            if (input is DateTime) {
                return (DateTime) input;
            }

            return input?.ToString().ParseDateWithDefaultFormats(false);
        }
        public static DateTime? ParseDateWithDefaultFormats(this string date, bool allowsOtherFormats = true)
        {
            // The first matching format wins, so "dd/M/yyyy" is tried before the host "dd/MM/yyyy"
            // form.
            var formatList = new List<string> {
                "dd/M/yyyy",
                RulebaseFormatConstants.HOST_DATE_FORMAT,
                "yyyy-MM-ddTHH:mm:ssZ",
                RulebaseFormatConstants.DATE_FORMAT
            };
            if (date is null) {
                return null;
            }

            return date.ParseDateWithFormats(formatList, allowsOtherFormats);
        }

        /**
         * Parse a date using C# format style strings
         */
        public static DateTime? ParseDateWithFormats(this string date, IList<string> formatList, bool allowsOtherFormats = true)
        {
            foreach (var format in formatList) {
                if (DateTime.TryParseExact(date, format, CultureInfo.InvariantCulture, DateTimeStyles.None,
                    out var newDate)) {
                    return newDate;
                }
            }

            // The fallback uses the current culture, so its results can vary by machine.
            if (allowsOtherFormats && DateTime.TryParse(date, out var plainDate)) {
                return plainDate;
            }

            return null;
        }

        public static DateTime GetDateForUnitsAndOffset(this DateTime initialDate, string units, int focusOffset)
        {
            // Units match case-insensitively via ToUpper and must not be null.
            switch (units.ToUpper()) {
                case YEARS:
                    return initialDate.AddYears(focusOffset);
                case MONTHS:
                    return initialDate.AddMonths(focusOffset);
                case DAYS:
                    return initialDate.AddDays(focusOffset);
                default:
                    // IGNORE UNKNOWN UNITS
                    return initialDate;
            }
        }

        public static DateTime GetDateForRelativeOffsetStart(this DateTime initialDate, string units, int focusOffset)
        {
            if (focusOffset > 0 && string.Equals(units, YEARS, StringComparison.OrdinalIgnoreCase)) {
                // Example: 2020-01-10 with 2 YEARS gives 2021-01-10 from AddYears(1), then
                // 2021-01-11.
                return initialDate.AddYears(focusOffset - 1).AddDays(1);
            }
            if (focusOffset > 0 && string.Equals(units, MONTHS, StringComparison.OrdinalIgnoreCase)) {
                return initialDate.AddMonths(focusOffset - 1).AddDays(1);
            }

            return initialDate.GetDateForUnitsAndOffset(units, focusOffset);
        }

        public static DateTime GetDateForRelativeOffsetEnd(this DateTime initialDate, string units, int focusOffset)
        {
            if (focusOffset < 0 && string.Equals(units, YEARS, StringComparison.OrdinalIgnoreCase)) {
                // Example: 2020-01-10 with -2 YEARS gives 2019-01-10, then 2019-01-09; zero or
                // positive offsets use the plain shift.
                return initialDate.AddYears(focusOffset + 1).AddDays(-1);
            }
            if (focusOffset < 0 && string.Equals(units, MONTHS, StringComparison.OrdinalIgnoreCase)) {
                return initialDate.AddMonths(focusOffset + 1).AddDays(-1);
            }

            return initialDate.GetDateForUnitsAndOffset(units, focusOffset);
        }
    }
}
