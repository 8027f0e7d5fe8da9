/*
 * Evaluates rule primitives against a data model reached only through the injected
 * IDataModelLocator: reading attribute values, comparing them, testing set membership, aggregating
 * lists, doing date arithmetic and building predicates. Eq and ComparisonResult coerce values in
 * the same order: dates through DateUtils first, then decimals, then plain Equals or IComparable.
 * Builders such as EqualsTo, Greater or HasAnyOf return closures that call the matching bool
 * method with the closure input on the left, so AllOf, AnyOf and Compose can combine them before
 * FindEntity applies them. Wrap turns a value into a list for the membership tests, and Unwrap
 * reduces a list to its single element for the ordering guards. InRange writes converted numbers
 * back into a list it is given and stores computed Start/End values on a date-relative range.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using Common.Core;
using Common.Core.Logging;
using JalleTro.Engine.Interface;
using Newtonsoft.Json.Linq;
using JalleTro.Exceptions;

namespace JalleTro.Engine.Evaluator
{
    public class GenericRuleEvaluator : IRuleEvaluator
    {
        /// <summary>
        /// Shared by all instances; Debug and Log both write at debug level through it.
        /// </summary>
        private static readonly ILogger Logger = LogManager.GetLogger<GenericRuleEvaluator>();

        /// <summary>
        /// Every read, lookup, search and reference-data query goes through this locator, which is
        /// stored as given and never replaced.
        /// </summary>
        private readonly IDataModelLocator dataModelReader;

        public IDataModelLocator DataModelLocator
        {
            get { return this.dataModelReader; }
        }

        public GenericRuleEvaluator(IDataModelLocator dataModelReader)
        {
            this.dataModelReader = dataModelReader;
        }

        /// <summary>
        /// A null left gives false, and so does an empty left list, because of the Any() check.
        /// Otherwise every left element must Eq some right element, so duplicates do not matter.
        /// For example, left [1, 2] and right [2, 1, 3] give true. A null right wraps to an empty
        /// list, so a non-empty left gives false.
        /// </summary>
        public bool AllMemberOf(object left, object right)
        {
            if (left == null) return false;
            IList<object> leftList = this.Wrap(left);
            IList<object> rightList = this.Wrap(right);
            return leftList.Any() && leftList.All(leftElement => rightList.Any(rightElement => this.Eq(rightElement, leftElement)));
        }

        /// <summary>
        /// With no predicates this returns true for any input, because LINQ All is true on an empty
        /// sequence.
        /// </summary>
        public Predicate<object> AllOf(params Predicate<object>[] predicates)
        {
            return input => predicates.All(p => p(input));
        }

        /// <summary>
        /// With no predicates this returns false for any input, because LINQ Any is false on an
        /// empty sequence.
        /// </summary>
        public Predicate<object> AnyOf(params Predicate<object>[] predicates)
        {
            return input => predicates.Any(p => p(input));
        }

        public Predicate<object> AlwaysTrue()
        {
            return input => true;
        }

        /// <summary>
        /// There is no explicit null check here: Wrap turns null into an empty list, so a null on
        /// either side gives false.
        /// </summary>
        public bool AnyMemberOf(object left, object right)
        {
            IList<object> leftList = this.Wrap(left);
            IList<object> rightList = this.Wrap(right);
            return leftList.Any(leftElement => rightList.Any(rightElement => this.Eq(rightElement, leftElement)));
        }

        /// <summary>
        /// This always throws NotSupportedException; no calculator name is handled.
        /// </summary>
        public object Calculate(string calculator, object input)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// The function runs first and the predicate sees its result, so Compose(ToAttribute(name),
        /// Greater(5)) tests an entity's attribute rather than the entity itself.
        /// </summary>
        public Predicate<object> Compose(Func<object, object> function, Predicate<object> predicate)
        {
            return input => predicate(function(input));
        }

        public int Count(IList entities)
        {
            return entities.Count;
        }

        /// <summary>
        /// The base date is case.sessionDate. It is used directly when it is a DateTime; otherwise
        /// its string form is parsed, and a failed parse makes .Value throw
        /// InvalidOperationException. Only the date part is offset.
        /// </summary>
        public DateTime DateOffset(int period, string termUnit)
        {
            object dateOfEntry = this.dataModelReader.ReadAttributeValueByLocator("case.sessionDate");
            DateTime dateWithDefaultFormats = (dateOfEntry as DateTime?) ?? DateUtils.ParseDateWithDefaultFormats(dateOfEntry.ToString()).Value;

            DateTime value = DateUtils.GetDateForUnitsAndOffset(dateWithDefaultFormats.Date, termUnit, period);

            // A non-UTC result is not converted to UTC. The same year, month and day are rebuilt
            // at midnight with the kind set to Utc.
            if (value.Kind != DateTimeKind.Utc)
            {
                return new DateTime(value.Year, value.Month, value.Day, 0, 0, 0, DateTimeKind.Utc);
            }

            return value;
        }

        public void Debug(string str)
        {
            Logger.Debug(str);
        }

        /// <summary>
        /// Either side null gives false, so Eq(null, null) is false and NotEq(null, null) is true.
        /// Reference values compare by Uuid as ';'-separated element lists. A JObject contributes
        /// its case-insensitive "uuid" property, while the other side, if it is not a JObject,
        /// contributes its ToString().
        /// </summary>
        public bool Eq(object left, object right)
        {
            if (right == null || left == null)
                return false;

            if (left is ReferenceDataModel && right is ReferenceDataModel)
                return AreEqualReferenceValues(((ReferenceDataModel)left).Uuid, ((ReferenceDataModel)right).Uuid);

            if (left is ReferenceDataModel && right is string)
                return AreEqualReferenceValues(((ReferenceDataModel)left).Uuid, (string)right);

            if (right is ReferenceDataModel && left is string)
                return AreEqualReferenceValues((string)left, ((ReferenceDataModel)right).Uuid);

            if (left is JObject && right is JObject)
                return AreEqualReferenceValues(((JObject)left).ValueIgnoreCase<string>("uuid"), ((JObject)right).ValueIgnoreCase<string>("uuid"));

            if (left is JObject)
                return AreEqualReferenceValues(((JObject)left).ValueIgnoreCase<string>("uuid"), right.ToString());

            if (right is JObject)
                return AreEqualReferenceValues(left.ToString(), ((JObject)right).ValueIgnoreCase<string>("uuid"));

            // Dates are tried before numbers, so a pair that both date parsers accept is compared
            // as dates and never reaches the decimal check.
            DateTime? leftDate = DateUtils.GetDateWithDefaultFormats(left);
            DateTime? rightDate = DateUtils.GetDateWithDefaultFormats(right);
            if (leftDate != null && rightDate != null)
            {
                return leftDate.Value.Equals(rightDate.Value);
            }

            decimal? leftNumber = left.GetDecimal();
            decimal? rightNumber = right.GetDecimal();
            if (leftNumber != null && rightNumber != null)
            {
                return leftNumber.Value.Equals(rightNumber.Value);
            }

            // This is reached only when the pair is neither both dates nor both decimals, so it
            // uses the left value's own Equals.
            return left.Equals(right);
        }

        public Predicate<object> EqualsTo(object value)
        {
            return input => this.Eq(input, value);
        }

        public IList<IDataEntity> FindEntity(string locator, Predicate<object> predicate)
        {
            // This wraps the object predicate in the entity-typed predicate the locator expects,
            // so predicates from the builders can be passed unchanged.
            return this.dataModelReader.FindEntitiesByLocator(locator, new Predicate<IDataEntity>(predicate));
        }

        public ReferenceDataModel FindReferenceData(string type, string code)
        {
            // If no type has this name, or it is not a ReferenceDataTypeModel, the result is null.
            // The code match is case-sensitive, and SingleOrDefault throws when two entries share
            // the code.
            var referenceData = this.dataModelReader.GetReferenceDataByName(type) as ReferenceDataTypeModel;
            return
                referenceData != null ? referenceData.ReferenceData.SingleOrDefault(r => r.Code.Equals(code)) : null;
        }

        public bool Ge(object left, object right)
        {
            // Unwrap returns null for a null left, an empty list or a list with no non-null
            // element, and then the result is false. It throws for a list with two or more
            // non-null elements. The comparison itself receives the original arguments.
            object result = this.Unwrap(left);
            return result != null && this.ComparisonResult(left, right) >= 0;
        }

        public Predicate<object> Greater(object value)
        {
            return input => this.Gt(input, value);
        }

        public Predicate<object> GreaterEquals(object value)
        {
            return input => this.Ge(input, value);
        }

        /// <summary>
        /// This uses the same null guard and Unwrap behaviour as Ge, but needs a strictly positive
        /// comparison.
        /// </summary>
        public bool Gt(object left, object right)
        {
            object result = this.Unwrap(left);
            return result != null && this.ComparisonResult(left, right) > 0;
        }

        public Predicate<object> HasAllOf(object target)
        {
            return input => this.AllMemberOf(input, target);
        }

        public Predicate<object> HasAnyOf(object target)
        {
            return input => this.AnyMemberOf(input, target);
        }

        public bool InRange(object valueList, IAttributeRangeModel range)
        {
            // Numeric list elements are replaced in place by their decimal form, so the caller's
            // list is changed. A numeric scalar is replaced only in this local variable.
            if (valueList is IList)
            {
                IList valueListList = (IList)valueList;
                for (int i = 0; i < valueListList.Count; i++)
                {
                    if (valueListList[i].IsNumber())
                    {
                        valueListList[i] = valueListList[i].GetDecimal();
                    }
                }

                valueList = valueListList;
            }
            else if (valueList.IsNumber())
            {
                valueList = valueList.GetDecimal();
            }

            // For a date-relative range, Start and End are recomputed on each call and stored on
            // the range object itself. A range object shared between calls therefore holds the
            // values from the latest call.
            if (range.Type == AttributeRangeType.DateRelative)
            {
                AttributeDateRelativeRangeModel relativeRange = (AttributeDateRelativeRangeModel)range;

                // The offset attribute must have at most one value, or SingleOrDefault throws. A
                // value that is not a DateTime becomes null, which leaves both Start and End null.
                DateTime? dateFromTransaction = ((IList<object>)this.dataModelReader.ReadAttributeValueListByUuid(relativeRange.OffsetAttribute.Uuid)).SingleOrDefault() as DateTime?;
                relativeRange.Start = (dateFromTransaction != null && relativeRange.StartRelative != null) ? DateUtils.GetDateForUnitsAndOffset(dateFromTransaction.Value, relativeRange.Unit.ToString(), relativeRange.StartRelative.Value) : (DateTime?)null;
                relativeRange.End = (dateFromTransaction != null && relativeRange.EndRelative != null) ? DateUtils.GetDateForUnitsAndOffset(dateFromTransaction.Value, relativeRange.Unit.ToString(), relativeRange.EndRelative.Value) : (DateTime?)null;
            }
            return range.IsInRange(valueList);
        }

        public bool Le(object left, object right)
        {
            object result = this.Unwrap(left);
            // This uses the same guard as Ge and needs a comparison of zero or below.
            return result != null && this.ComparisonResult(left, right) <= 0;
        }

        public Predicate<object> Less(object value)
        {
            return input => this.Lt(input, value);
        }

        public Predicate<object> LessEquals(object value)
        {
            return input => this.Le(input, value);
        }

        public void Log(string str)
        {
            Logger.Debug(str);
        }

        /// <summary>
        /// Passes a null queryFor, so the locator decides the default column.
        /// </summary>
        public object Lookup(string tableName, IList input)
        {
            return Lookup(tableName, input, null);
        }

        public object Lookup(string tableName, IList input, string queryFor)
        {
            return this.dataModelReader.LookupTableValue(tableName, input, queryFor);
        }

        public bool Lt(object left, object right)
        {
            // This uses the same guard as Ge and needs a strictly negative comparison.
            object unwrapped = this.Unwrap(left);
            return unwrapped != null && this.ComparisonResult(left, right) < 0;
        }

        public object Max(IList maxables, Func<object, object> criteria)
        {
            // OfType drops null entries before criteria runs. Criteria results must be
            // IComparable. An empty list gives null, because LINQ Max over a reference-type result
            // does that.
            return maxables.OfType<object>().Max(arg => criteria(arg));
        }

        public object Min(IList minnables, Func<object, object> criteria)
        {
            // Min follows the same rules as Max: null entries are dropped, results must be
            // IComparable and an empty list gives null.
            return minnables.OfType<object>().Min(arg => criteria(arg));
        }

        public bool NotEq(object left, object right)
        {
            return !this.Eq(left, right);
        }

        public Predicate<object> NotEqualsTo(object value)
        {
            return input => this.NotEq(input, value);
        }

        public object Read(string locator)
        {
            return TryRead(locator);
        }

        public object TryRead(string locator)
        {
            return this.dataModelReader.ReadAttributeValueByLocator(locator);
        }

        public object ReadAttributeValue(IDataEntity entity, string attributeName)
        {
            return this.dataModelReader.GetAttributeValueByName(entity, attributeName);
        }

        public object ReadList(string locator)
        {
            return (IList<object>)this.dataModelReader.ReadAttributeValueListByLocator(locator);
        }

        public object ReadReferenceCode(string locator)
        {
            return this.dataModelReader.ReadAttributeReferenceCodeByLocator(locator);
        }

        /// <summary>
        /// Each criteria result is turned into a decimal?, and the nullable Sum skips the nulls. An
        /// empty list, or one where no result converts, sums to 0.
        /// </summary>
        public object Sum(IList summables, Func<object, object> criteria)
        {
            return summables.OfType<object>().Sum(arg => criteria(arg).GetDecimal());
        }

        /// <summary>
        /// Both locators are read, and each value is used directly as a DateTime or parsed from its
        /// string form. If either one fails to parse, error 008 is thrown. Only date parts count,
        /// and the measurement name is matched case-insensitively.
        /// </summary>
        public int TimeBetween(string attributeFromReference, string attributeTillReference, string measurement)
        {
            object attributeFromReferenceValue = this.dataModelReader.ReadAttributeValueByLocator(attributeFromReference);
            object attributeTillReferenceValue = this.dataModelReader.ReadAttributeValueByLocator(attributeTillReference);
            var from = (attributeFromReferenceValue as DateTime?) ?? DateUtils.ParseDateWithDefaultFormats(attributeFromReferenceValue.ToString());
            var till = (attributeTillReferenceValue as DateTime?) ?? DateUtils.ParseDateWithDefaultFormats(attributeTillReferenceValue.ToString());
            if(from != null && till != null)
            {
                TimeSpan timeSpan = till.Value.Date.Subtract(from.Value.Date);
                var dateTimeSpan = DateTimeSpan.CompareDates(from.Value.Date, till.Value.Date);
                if (measurement.EqualsInsensitive("DAYS"))
                {
                    // These are whole days, and the count is negative when till is earlier than
                    // from.
                    return timeSpan.Days;
                }
                if (measurement.EqualsInsensitive("MONTHS"))
                {
                    // The full years are folded into months, so a span of 1 year and 3 months
                    // gives 15.
                    return dateTimeSpan.Months + (dateTimeSpan.Years * 12);
                }
                if (measurement.EqualsInsensitive("YEARS"))
                {
                    return dateTimeSpan.Years;
                }
                // Any measurement other than DAYS, MONTHS or YEARS ends here with error 007.
                throw new MagnumJSCalculationException("007", string.Format("Incorrect measurement for timeBetween: {0}", measurement)){ Parameters = new[] { measurement }};
            }
            throw new MagnumJSCalculationException("008",string.Format("One of attributes were not set for timeBetween: {0} or {1}", attributeFromReference, attributeTillReference)){ Parameters = new[] { attributeFromReference, attributeTillReference }};
        }

        public Func<object, object> ToAttribute(string attributeName)
        {
            // The closure casts its input to IDataEntity, so any other input throws
            // InvalidCastException. It returns null for an entity without the attribute instead of
            // asking the locator for that attribute's value.
            return inputEntity =>
            {
                if (this.dataModelReader.GetAttributeByName((IDataEntity)inputEntity, attributeName) != null)
                {
                    return this.dataModelReader.GetAttributeValueByName((IDataEntity)inputEntity, attributeName);
                }

                return null;
            };
        }

        public PeriodWrapper ToPeriod(long term, object value)
        {
            // Only a ReferenceDataModel is accepted here; any other value throws error 009.
            var referenceData = value as ReferenceDataModel;
            if (referenceData == null)
            {
                throw new MagnumJSCalculationException("009", string.Format("Incorrect parameter passed. Expecting reference data: {0}", value)){ Parameters = new[] { value.ToString() }};
            }
            var termUnits = this.dataModelReader.GetReferenceDataByName("TermUnits") as ReferenceDataTypeModel;
            if (termUnits == null)
            {
                throw new MagnumJSCalculationException("012", string.Format("Reference data is expected in toPeriod parameter: {0}", value)){ Parameters = new[] { value.ToString() }};
            }
            // Matching tries the uuid first and falls back to the code, both case-insensitively.
            // Duplicate matches make SingleOrDefault throw.
            var termUnit = termUnits.ReferenceData.SingleOrDefault(r => r.Uuid.EqualsInsensitive(referenceData.Uuid)) ??
                           termUnits.ReferenceData.SingleOrDefault(r => r.Code.EqualsInsensitive(referenceData.Code));
            
            if (termUnit == null)
            {
                throw new MagnumJSCalculationException("010", string.Format("Units were not found by passed uuid: {0} or code: {1}", referenceData.Uuid, referenceData.Code)){ Parameters = new[] { referenceData.Uuid, referenceData.Code }};
            }
            // Units takes the code of the matched TermUnits entry, not the code passed in, so
            // PeriodWrapper always gets a code from the TermUnits reference data.
            return new PeriodWrapper { Value = term, Units = termUnit.Code };
        }

        public IAttributeRangeModel ToRange(string locator, string rangeName)
        {
            // The result is null when the locator returns something that is not an
            // IAttributeRangeModel.
            return this.dataModelReader.GetRangeByLocator(locator, rangeName) as IAttributeRangeModel;
        }

        public object ToRefData(string code, string uuid)
        {
            // A reference value needs a uuid; a code without one gives null.
            return uuid != null ? new ReferenceDataModel { Uuid = uuid, Code = code } : null;
        }

        public IList<object> ToSet(params object[] objects)
        {
            return new List<object>(objects);
        }

        public bool WithinPeriod(object value, PeriodWrapper period)
        {
            // The value must be a DateTime or a string. Any other type throws an InvalidCastException
            // before the date check.
            DateTime? date = (value as DateTime?) ?? DateUtils.ParseDateWithDefaultFormats((string)value);
            if (date == null)
            {
                throw new MagnumJSCalculationException("011", string.Format("{0} value is not representing date attribute", value)){ Parameters = new[] { value.ToString() }};
            }
            // GetResultDateFromCurrent steps back by the absolute term, so periodDate is normally
            // in the past. The isPast branch still orders start and end correctly in either case.
            var periodDate = period.GetResultDateFromCurrent();

            bool isPast = periodDate < DateTime.Now; 
            DateTime start = isPast ? periodDate : DateTime.Now;
            DateTime end = isPast ? DateTime.Now : periodDate;
            // The window is half-open, from start inclusive to end exclusive, and it uses local
            // time. For example, a three-month period taken on 10 March accepts dates from 10
            // December up to, but not including, now.
            return date >= start && date < end;
        }

        private bool AreEqualReferenceValues(string left, string right)
        {
            // Both values are compared as ';'-separated element lists by
            // HasEqualSeparatedElements.
            return left.HasEqualSeparatedElements(right, ';');
        }

        /// <summary>
        /// Null gives an empty list, and a list gives a new copy with its null entries dropped. Any
        /// other value, including a string, becomes a one-element list.
        /// </summary>
        private IList<object> Wrap(object input)
        {
            if (input != null)
            {
                IList listResult = input as IList;
                return listResult != null ? listResult.OfType<object>().ToList() : new List<object> { input };
            }

            return new List<object>();
        }

        /// <summary>
        /// A list gives its single non-null element, or null if it has none, and throws
        /// InvalidOperationException if it has more than one. A value that is not a list is
        /// returned as is.
        /// </summary>
        private object Unwrap(object input)
        {
            IList inputList = input as IList;
            if (inputList != null)
            {
                return inputList.OfType<object>().SingleOrDefault();
            }

            return input;
        }

        /// <summary>
        /// Dates are compared first, then decimals, as in Eq. For example, Lt(3, 10.5) compares 3
        /// with 10.5 as decimals and gets a negative result, so it returns true. Only the last
        /// fallback unwraps one-element lists and uses IComparable.
        /// </summary>
        private int ComparisonResult(object left, object right)
        {
            DateTime? leftDate = DateUtils.GetDateWithDefaultFormats(left);
            DateTime? rightDate = DateUtils.GetDateWithDefaultFormats(right);
            if (leftDate != null && rightDate != null)
            {
                return leftDate.Value.CompareTo(rightDate.Value);
            }

            decimal? leftNumber = left.GetDecimal();
            decimal? rightNumber = right.GetDecimal();
            if (leftNumber != null && rightNumber != null)
            {
                return leftNumber.Value.CompareTo(rightNumber.Value);
            }

            IComparable leftComparable = this.Unwrap(left) as IComparable;
            IComparable rightComparable = this.Unwrap(right) as IComparable;
            return leftComparable.CompareTo(rightComparable);
        }
    }
}
