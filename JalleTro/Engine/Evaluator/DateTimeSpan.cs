using System;

namespace JalleTro.Engine.Evaluator
{
    /// <summary>
    /// The whole calendar years and months from one date to another. A month counts once the day
    /// of the month is reached again (AddMonths, so 31 January to 29 February is one month). The
    /// span is negative when the second date is the earlier one.
    /// </summary>
    public struct DateTimeSpan
    {
        public int Years { get; private set; }
        public int Months { get; private set; }

        public static DateTimeSpan CompareDates(DateTime from, DateTime till)
        {
            int months = (till.Year - from.Year) * 12 + till.Month - from.Month;
            if (months > 0 && from.AddMonths(months) > till)
            {
                months--;
            }
            else if (months < 0 && from.AddMonths(months) < till)
            {
                months++;
            }

            return new DateTimeSpan { Years = months / 12, Months = months % 12 };
        }
    }
}
