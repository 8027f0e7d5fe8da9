using System;
using System.Collections;
using System.Linq;
using Common.Core;
using JalleTro.Engine.Interface;

namespace JalleTro.Engine
{
    /// <summary>
    /// A range of dates; a missing bound leaves that side open and the bounds belong to the range.
    /// A list of values is in the range when it holds values and all of them are.
    /// </summary>
    public class AttributeDateRangeModel : IAttributeRangeModel
    {
        public AttributeRangeType Type { get; set; }
        public string Uuid { get; set; }
        public string Label { get; set; }
        public DateTime? Start { get; set; }
        public DateTime? End { get; set; }

        public bool IsInRange(object input)
        {
            if (input is IList list)
            {
                return list.Count > 0 && list.Cast<object>().All(IsInRange);
            }

            DateTime? date = input.GetDateWithDefaultFormats();
            return date != null
                   && (Start == null || date.Value.Date >= Start.Value.Date)
                   && (End == null || date.Value.Date <= End.Value.Date);
        }
    }

    /// <summary>
    /// A date range taken relative to the date of the offset attribute: StartRelative and
    /// EndRelative count Units from it. The evaluator works Start and End out from them before it
    /// checks a value.
    /// </summary>
    public class AttributeDateRelativeRangeModel : AttributeDateRangeModel
    {
        public int? StartRelative { get; set; }
        public int? EndRelative { get; set; }
        public TermUnit Unit { get; set; }
        public IdentifiableModel OffsetAttribute { get; set; }
    }

    /// <summary>
    /// A range of integer or decimal numbers; a missing bound leaves that side open and the bounds
    /// belong to the range. A list of values is in the range when it holds values and all of them
    /// are.
    /// </summary>
    public class AttributeValueRangeModel : IAttributeRangeModel
    {
        public AttributeRangeType Type { get; set; }
        public string Uuid { get; set; }
        public string Label { get; set; }
        public decimal? Start { get; set; }
        public decimal? End { get; set; }

        public bool IsInRange(object input)
        {
            if (input is IList list)
            {
                return list.Count > 0 && list.Cast<object>().All(IsInRange);
            }

            decimal? number = input.GetDecimal();
            return number != null
                   && (Start == null || number.Value >= Start.Value)
                   && (End == null || number.Value <= End.Value);
        }
    }
}
