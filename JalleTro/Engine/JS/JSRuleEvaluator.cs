/*
 * Exposes an IRuleEvaluator to JavaScript through lower-case methods that each forward to the
 * matching evaluator call. Comparisons, reads and aggregates return their values straight to the
 * script. Predicate and function builders return small wrapper objects. The script holds these as
 * opaque values and passes them back into allOf, anyOf, compose, findEntity, max, min or sum,
 * where they are unwrapped. A script can therefore nest calls such as context.findEntity(loc,
 * context.allOf(context.equalsTo(1), context.greater(0))). The only state is the evaluator given
 * to the constructor.
 */
using JalleTro.Engine.Evaluator;
using JalleTro.Engine.Interface;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace JalleTro.Engine.JS
{
    public class JSRuleEvaluator
    {
        /// <summary>
        /// Every method forwards here, so results depend entirely on this evaluator.
        /// </summary>
        private IRuleEvaluator ruleEvaluator;

        public JSRuleEvaluator(IRuleEvaluator ruleEvaluator)
        {
            this.ruleEvaluator = ruleEvaluator;
        }

        /// <summary>
        /// Holds a Func delegate so a script can carry it between calls; toAttribute is the only
        /// member that creates one.
        /// </summary>
        public class JSFuncWrapper
        {
            public Func<Object, Object> Function { get; set; }
        }

        /// <summary>
        /// Holds a Predicate produced by builders such as equalsTo, greater, hasAnyOf or
        /// alwaysTrue, for later consumption by other members.
        /// </summary>
        public class JSPredicateWrapper
        {
            public Predicate<Object> Predicate { get; set; }
        }

        /// <summary>
        /// Boolean checks like this one evaluate immediately and return a script boolean, unlike
        /// the predicate builders, which defer evaluation.
        /// </summary>
        public bool allMemberOf(Object left, Object right)
        {
            return ruleEvaluator.AllMemberOf(left, right);
        }

        /// <summary>
        /// Each wrapper is unwrapped in order; a null element throws in the Select before AllOf is
        /// reached, and calling with no arguments passes an empty array.
        /// </summary>
        public JSPredicateWrapper allOf(params JSPredicateWrapper[] predicates)
        {
            var toRules = predicates.Select(p => p.Predicate).ToArray();

            return new JSPredicateWrapper() { Predicate = ruleEvaluator.AllOf(toRules) };
        }

        /// <summary>
        /// Unwraps the wrappers the same way as allOf, then combines them with AnyOf instead.
        /// </summary>
        public JSPredicateWrapper anyOf(params JSPredicateWrapper[] predicates)
        {
            var toRules = predicates.Select(p => p.Predicate).ToArray();

            return new JSPredicateWrapper() { Predicate = ruleEvaluator.AnyOf(toRules) };
        }

        public JSPredicateWrapper alwaysTrue()
        {
            return new JSPredicateWrapper() { Predicate = ruleEvaluator.AlwaysTrue() };
        }

        public bool anyMemberOf(Object left, Object right)
        {
            return ruleEvaluator.AnyMemberOf(left, right);
        }

        public Object calculate(string calculator, Object input)
        {
            return ruleEvaluator.Calculate(calculator, input);
        }

        public JSPredicateWrapper compose(JSFuncWrapper function, JSPredicateWrapper predicate)
        {
            // Both wrappers are dereferenced here, so a null argument throws
            // NullReferenceException before the evaluator is called.
            return new JSPredicateWrapper() { Predicate = ruleEvaluator.Compose(function.Function, predicate.Predicate) };
        }

        public int count(IList entities)
        {
            return ruleEvaluator.Count(entities);
        }

        public DateTime dateOffset(int period, string termUnit)
        {
            return ruleEvaluator.DateOffset(period, termUnit);
        }

        public void debug(string str)
        {
            ruleEvaluator.Debug(str);
        }

        /// <summary>
        /// Compares two values now, whereas equalsTo returns a predicate to apply later.
        /// </summary>
        public bool eq(Object left, Object right)
        {
            return ruleEvaluator.Eq(left, right);
        }

        public JSPredicateWrapper equalsTo(Object value)
        {
            return new JSPredicateWrapper() { Predicate = ruleEvaluator.EqualsTo(value) };
        }

        public IList<IDataEntity> findEntity(string locator, JSPredicateWrapper predicate)
        {
            // The script passes a wrapper, and only its inner Predicate reaches FindEntity.
            return ruleEvaluator.FindEntity(locator, predicate.Predicate);
        }

        public ReferenceDataModel findReferenceData(string type, string code)
        {
            return ruleEvaluator.FindReferenceData(type, code);
        }

        public bool ge(Object left, Object right)
        {
            return ruleEvaluator.Ge(left, right);
        }

        public JSPredicateWrapper greater(Object value)
        {
            return new JSPredicateWrapper() { Predicate = ruleEvaluator.Greater(value) };
        }

        public JSPredicateWrapper greaterEquals(Object value)
        {
            return new JSPredicateWrapper() { Predicate = ruleEvaluator.GreaterEquals(value) };
        }

        public bool gt(Object left, Object right)
        {
            return ruleEvaluator.Gt(left, right);
        }

        public JSPredicateWrapper hasAllOf(Object target)
        {
            return new JSPredicateWrapper() { Predicate = ruleEvaluator.HasAllOf(target) };
        }

        public JSPredicateWrapper hasAnyOf(Object target)
        {
            return new JSPredicateWrapper() { Predicate = ruleEvaluator.HasAnyOf(target) };
        }

        public bool inRange(Object valueList, IAttributeRangeModel range)
        {
            return ruleEvaluator.InRange(valueList, range);
        }

        public bool le(Object left, Object right)
        {
            return ruleEvaluator.Le(left, right);
        }

        public JSPredicateWrapper less(Object value)
        {
            return new JSPredicateWrapper() { Predicate = ruleEvaluator.Less(value) };
        }

        public JSPredicateWrapper lessEquals(Object value)
        {
            return new JSPredicateWrapper() { Predicate = ruleEvaluator.LessEquals(value) };
        }

        public void log(string str)
        {
            ruleEvaluator.Log(str);
        }

        public bool lt(Object left, Object right)
        {
            return ruleEvaluator.Lt(left, right);
        }

        public Object max(IList maxables, JSFuncWrapper criteria)
        {
            // The criteria wrapper, typically from toAttribute, is unwrapped to its Func before
            // the list is handed on; min and sum follow the same pattern.
            return ruleEvaluator.Max(maxables, criteria.Function);
        }

        public Object min(IList minnables, JSFuncWrapper criteria)
        {
            return ruleEvaluator.Min(minnables, criteria.Function);
        }

        public bool notEq(Object left, Object right)
        {
            return ruleEvaluator.NotEq(left, right);
        }

        public JSPredicateWrapper notEqualsTo(Object value)
        {
            return new JSPredicateWrapper() { Predicate = ruleEvaluator.NotEqualsTo(value) };
        }

        public Object read(string locator)
        {
            return ruleEvaluator.Read(locator);
        }

        public Object tryRead(string locator)
        {
            return ruleEvaluator.TryRead(locator);
        }

        public Object sum(IList summables, JSFuncWrapper criteria)
        {
            return ruleEvaluator.Sum(summables, criteria.Function);
        }

        public int timeBetween(string attributeFromReference, string attributeTillReference, string measurement)
        {
            return ruleEvaluator.TimeBetween(attributeFromReference, attributeTillReference, measurement);
        }

        public JSFuncWrapper toAttribute(string attributeName)
        {
            // Wraps the evaluator's attribute accessor so scripts can pass it to compose, max, min
            // or sum.
            return new JSFuncWrapper() { Function = ruleEvaluator.ToAttribute(attributeName) };
        }

        public PeriodWrapper toPeriod(long term, Object value)
        {
            // The returned PeriodWrapper is meant to be passed back into withinPeriod.
            return ruleEvaluator.ToPeriod(term, value);
        }

        public IAttributeRangeModel toRange(string locator, string rangeName)
        {
            // Produces the range object that inRange takes as its second argument.
            return ruleEvaluator.ToRange(locator, rangeName);
        }

        public object toRefData(string code, string uuid)
        {
            return ruleEvaluator.ToRefData(code, uuid);
        }

        public IList<object> toSet(params Object[] objects)
        {
            // With params, scripts can write toSet(a, b, c) and receive one list.
            return ruleEvaluator.ToSet(objects);
        }

        public bool withinPeriod(Object value, PeriodWrapper period)
        {
            return ruleEvaluator.WithinPeriod(value, period);
        }

        public object readAttributeValue(IDataEntity entity, string attributeName)
        {
            return ruleEvaluator.ReadAttributeValue(entity, attributeName);
        }

        public object readList(string locator)
        {
            return ruleEvaluator.ReadList(locator);
        }

        public object readReferenceCode(string locator)
        {
            return ruleEvaluator.ReadReferenceCode(locator);
        }
    }
}
