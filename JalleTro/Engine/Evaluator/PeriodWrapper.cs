/*
 * Holds a term length and a unit code; GetResultDateFromCurrent goes back from the current local
 * time by the term's absolute value.
 */
using System;

namespace JalleTro.Engine.Evaluator
{
    public class PeriodWrapper
    {
        public string Units { get; set; }
        public long Value { get; set; }

        public DateTime GetResultDateFromCurrent()
        {
            return JalleTro.Engine.Interface.DateUtils.GetDateForUnitsAndOffset(DateTime.Now, Units, -(int)Math.Abs(Value));
        }
    }
}
