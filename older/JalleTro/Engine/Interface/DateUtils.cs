/*
 * Extension helpers that turn loose values into dates and shift dates by a unit and an offset.
 * GetDateWithDefaultFormats returns a DateTime unchanged and otherwise parses the value's text
 * through ParseDateWithDefaultFormats. That method passes a fixed format list to
 * ParseDateWithFormats, which tries each exact format in order, then a culture-based parse, and
 * returns null when all of them fail. GetDateForUnitsAndOffset matches unit names from
 * RulebaseDateConstants.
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
            DateTime? date = input is DateTime ? (DateTime?)(DateTime)input : null;

            if (date != null)
            {
                return date;
            }

            // Input must be non-null here, since ToString is called on it.
            return ParseDateWithDefaultFormats(input.ToString());
        }

        public static DateTime? ParseDateWithDefaultFormats(this string date)
        {
            List<string> formatList = new List<string>();
            formatList.Add("dd/M/yyyy");
            formatList.Add(RulebaseFormatConstants.HOST_DATE_FORMAT);
            // T and Z are not format specifiers, so they must appear literally in the text.
            formatList.Add("yyyy-MM-ddTHH:mm:ssZ");
            formatList.Add(RulebaseFormatConstants.DATE_FORMAT);

            if (date == null)
            {
                return null;
            }

            return ParseDateWithFormats(date, formatList);
        }

        public static DateTime? ParseDateWithFormats(this string date, IList<string> formatList)
        {
            DateTime parsedDate;
            foreach (var format in formatList)
            {
                if (DateTime.TryParseExact(date, format, CultureInfo.InvariantCulture, DateTimeStyles.None,
                    out parsedDate))
                {
                    return parsedDate;
                }
            }

            // This fallback uses the current culture, so results can vary with device settings; an
            // empty string fails every attempt and yields null.
            if (DateTime.TryParse(date, out parsedDate))
            {
                return parsedDate;
            }

            return null;
        }

        public static DateTime GetDateForUnitsAndOffset(this DateTime initialDate, string units, int focusOffset)
        {
            switch (units.ToUpper())
            {
                case YEARS:
                    return initialDate.AddYears(focusOffset);
                case MONTHS:
                    // AddMonths clamps to the end of the month: 31 Jan 2020 plus 1 gives 29 Feb
                    // 2020.
                    return initialDate.AddMonths(focusOffset);
                case DAYS:
                    return initialDate.AddDays(focusOffset);
                // Unknown units, including ABSOLUTE and RELATIVE, return the date unchanged; null
                // units throw in ToUpper.
                default:
                    return initialDate;
            }
        }
    }
}
