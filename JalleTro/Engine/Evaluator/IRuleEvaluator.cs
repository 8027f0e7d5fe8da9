/*
 * Defines the operations a rule can call against the data model: reads, comparisons, set tests,
 * aggregates, date and period arithmetic, and builders that return Predicate<object> or
 * Func<object, object> values for composing searches. GenericRuleEvaluator in this document
 * implements it.
 */
using JalleTro.Engine.Interface;
using System;
using System.Collections;
using System.Collections.Generic;

namespace JalleTro.Engine.Evaluator
{
    public interface IRuleEvaluator
    {
        IDataModelLocator DataModelLocator { get; }
        /// <summary>
        /// In GenericRuleEvaluator, Read and TryRead both return the locator's value with no extra
        /// handling.
        /// </summary>
        object Read(string locator);
        object TryRead(string locator);
        ReferenceDataModel FindReferenceData(string type, string code);
        bool AnyMemberOf(object left, object right);
        bool AllMemberOf(object left, object right);
        bool InRange(object valueList, IAttributeRangeModel range);
        int TimeBetween(string attributeFromReference, string attributeTillReference, string measurement);
        bool WithinPeriod(object value, PeriodWrapper period);
        DateTime DateOffset(int period, string termUnit);
        int Count(IList entities);
        IList<IDataEntity> FindEntity(string locator, Predicate<object> predicate);
        object Sum(IList summables, Func<object, object> criteria);
        object Max(IList maxables, Func<object, object> criteria);
        object Min(IList minnables, Func<object, object> criteria);
        Predicate<object> AlwaysTrue();
        Predicate<object> AnyOf(params Predicate<object>[] predicates);
        Predicate<object> AllOf(params Predicate<object>[] predicates);
        Predicate<object> HasAllOf(object target);
        Predicate<object> HasAnyOf(object target);
        Predicate<object> EqualsTo(object value);
        Predicate<object> NotEqualsTo(object value);
        Predicate<object> Less(object value);
        Predicate<object> LessEquals(object value);
        Predicate<object> Greater(object value);
        Predicate<object> GreaterEquals(object value);
        Predicate<object> Compose(Func<object, object> function, Predicate<object> predicate);
        bool Eq(object left, object right);
        bool NotEq(object left, object right);
        bool Gt(object left, object right);
        bool Ge(object left, object right);
        bool Lt(object left, object right);
        bool Le(object left, object right);
        object Calculate(string calculator, object input);
        object Lookup(string tableName, IList input, string queryFor);
        Func<object, object> ToAttribute(string attributeName);
        PeriodWrapper ToPeriod(long term, object value);
        IAttributeRangeModel ToRange(string locator, string rangeName);
        IList<object> ToSet(params object[] objects);
        object ToRefData(string code, string uuid);
        void Debug(string str);
        void Log(string str);

        /// <summary>
        /// In GenericRuleEvaluator, the two-argument Lookup forwards to the three-argument one with
        /// a null queryFor. ReadAttributeValue reads an attribute without the existence check that
        /// ToAttribute makes.
        /// </summary>
        [Obsolete]
        object ReadList(string locator);

        [Obsolete]
        object ReadReferenceCode(string locator);

        [Obsolete]
        object Lookup(string tableName, IList input);

        [Obsolete]
        object ReadAttributeValue(IDataEntity entity, string attributeName);
    }
}
