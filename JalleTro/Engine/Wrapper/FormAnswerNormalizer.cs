/*
 * Cleans user-typed answers before they are stored or parsed. Dictionary answers marked as
 * unrecognized get the rulebase's unrecognized reference UUID, numeric answers lose leading zeros,
 * and partial dates in slash or ISO form are expanded to a full date. Both date entry points put
 * the components in day, month, year order and hand them to one shared helper. That helper fills
 * missing parts with rulebase default days and months, or with dates derived from now when the
 * typed year, or month and year, is the current one. A malformed or out-of-range date returns the
 * input unchanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common.Core;
using Common.Core.Logging;
using JalleTro.Engine;
using JalleTro.Exceptions;
using JalleTro.Engine.Interface;

namespace JalleTro.Engine.Wrapper
{
    public static class FormAnswerNormalizer
    {
        static readonly ILogger Logger = LogManager.GetLogger("FormAnswerNormalizer");
        
        /// <summary>
        /// Only touches non-empty Dictionary answers whose first semicolon segment equals the
        /// unrecognized marker, ignoring case, so "marker;free text" becomes "uuid;free text". A
        /// lone marker has itself as its last segment, which gives "uuid;marker". If the rulebase
        /// has no unrecognized UUID for the attribute, a MissingRuleBaseItemException naming the
        /// reference is thrown instead.
        /// </summary>
        public static void NormalizeUnrecognizedDictionary(this IAnswerModel answerModel,
            AttributeDefinitionModel attributeDefinition, SyncResult rulebase)
        {
            if (attributeDefinition != null && 
                attributeDefinition.AttributeType == AttributeType.Dictionary && 
                !string.IsNullOrEmpty(answerModel.Answer))
            {
                var answerParts = answerModel.Answer.Split(';');
                if (answerParts.First().EqualsInsensitive(TextResourceDefinitionIdentifiers.ANSWER_UNRECOGNIZED))
                {
                    var foundUnrecognizedUUID = rulebase.GetUnrecognizedReferenceUuidForAttribute(attributeDefinition);
                    if (!string.IsNullOrEmpty(foundUnrecognizedUUID))
                    {
                        answerModel.Answer =
                            $"{foundUnrecognizedUUID};{answerParts.Last()}";
                    }
                    else
                    {
                        var referenceWithUnrecognized = rulebase.GetReferenceModelForAttribute(attributeDefinition);
                        var missingUnrecognizedException =
                            new MissingRuleBaseItemException(CIAExceptionCode.RULEBASE_MISSING_ITEM_002_NO_UNRECOGNIZED_VALUE_FOR_REFERENCE,
                                $"No unrecognized value for reference name {referenceWithUnrecognized?.Name}");
                        missingUnrecognizedException.Parameters = new string[] {referenceWithUnrecognized?.Name};
                        throw missingUnrecognizedException;
                    }
                }
            }
        }

        /// <summary>
        /// Normalizes numeric answers (integer, decimal) that contain leading zeros.
        /// </summary>
        /// <param name="answerModel">Answer model with formatted answer</param>
        /// <param name="attributeDefinition">Attribute definition</param>
        public static void NormalizeNumericInputLeadingZeros(this IAnswerModel answerModel,
            AttributeDefinitionModel attributeDefinition)
        {
            // A round trip through long drops leading zeros, so "007" becomes "7"; text that does
            // not parse is left as it is.
            if (attributeDefinition.AttributeType == AttributeType.Integer)
            {
                if (long.TryParse(answerModel.Answer, out long tmp))
                {
                    answerModel.Answer = tmp.ToString();
                }
            }
            else if (attributeDefinition.AttributeType == AttributeType.Decimal)
            {
                // Parsing and formatting both use the current culture. A decimal keeps its scale,
                // so "00.50" becomes "0.50" under a culture with a dot separator.
                if (decimal.TryParse(answerModel.Answer, out decimal tmp))
                {
                    answerModel.Answer = tmp.ToString();
                }
            }
        }

        /// Transform user input and take last element of date as year value
        /// Only when there is a single part of expected answer is year, no matter if the date is partial or not.
        /// for example:
        /// 2009 -> 30/06/2009
        /// 08/05/2009 -> 08/05/2009
        /// 04/2009 -> 15/04/2009
        public static string NormalizePartialDate(string partialDate)
        {
            // Empty segments are dropped, so "/04/2009" counts as two components; single-digit
            // parts are allowed here.
            var split = partialDate.Split('/').Where(a => !string.IsNullOrEmpty(a)).ToList();
            
            try
            {
                var result = GetNormalizedDateForPartialComponents(split, partialDate, 1);
                return result.ToString("dd/MM/yyyy", System.Globalization.CultureInfo.InvariantCulture);
            }
            catch (Exception ex) when (ex is MagnumInternalException || ex is ArgumentOutOfRangeException)
            {
                return partialDate;
            }
        }

        /// <summary>Transform user input in Iso date format and take first element of date as year value
        /// Only when there is a single part of expected answer is year, no matter if the date is partial or not.
        /// for example:
        /// 2009 -> 2009-06-30
        /// 2009-05-08 -> 2009-05-08
        /// 2009-04 -> 2009-04-15
        /// </summary>
        public static string NormalizePartialDateInISOFormat(string partialDate)
        {
            // Reversing puts the year last, which is the order the shared helper expects:
            // "2009-04" becomes ["04", "2009"].
            var split = partialDate.Split('-').Where(a => !string.IsNullOrEmpty(a)).ToList().AsEnumerable().Reverse().ToList();

            try
            {
                // A minimum length of 2 makes "2009-4" invalid, so that input is returned
                // unchanged.
                var result = GetNormalizedDateForPartialComponents(split, partialDate, 2);
                return result.ToString("yyyy-MM-dd");
            }
            catch (Exception ex) when (ex is MagnumInternalException || ex is ArgumentOutOfRangeException)
            {
                return partialDate;
            }
        }

        /// <summary>
        /// Components arrive as day, month, year, with any missing parts absent from the front, so
        /// ["04","2009"] is a month and a year. Each must be an integer of at most four characters
        /// and at least minDateLength. Otherwise, or when the list is empty, a
        /// MagnumInternalException with code "020" is thrown.
        /// </summary>
        private static DateTime GetNormalizedDateForPartialComponents(
            IList<string> components, string inititalDate, int minDateLength = 2)
        {
            if (!components.Any() || 
                components.Any(c => c.Length < minDateLength || c.Length > 4 || !int.TryParse(c, out int tmp)))
            {
                throw new MagnumInternalException("020",
                    $"Incorrectly formatted date: {inititalDate}");
            }

            // An out-of-range day or month throws ArgumentOutOfRangeException from the DateTime
            // constructor. Callers catch it along with MagnumInternalException and return the
            // input.
            var parsedComponents = components.Select(a => int.Parse(a)).ToList();
            var shouldReturnCurrentDate = ShouldReturnCurrentDate(parsedComponents);
            // A year alone gives the midpoint of the year so far when it is the current year, the
            // previous-year default day and month when it is last year, and the general default
            // otherwise.
            if (parsedComponents.Count() == 1)
            {
                var year = parsedComponents.Single();
                if (shouldReturnCurrentDate)
                {
                    return GetMiddleDateForYear(parsedComponents.Single());
                }

                if (year == DateTime.Now.Year - 1)
                {
                    return new DateTime(year, RulebaseDateConstants.DEFAULT_PREVIOUS_YEAR_MONTH, RulebaseDateConstants.DEFAULT_PREVIOUS_YEAR_DAY);
                }
                else
                {
                    return new DateTime(year, RulebaseDateConstants.DEFAULT_YEAR_MONTH, RulebaseDateConstants.DEFAULT_YEAR_DAY);
                }
            }
            else if (parsedComponents.Count() == 2)
            {
                // The current month of the current year gives now; any other month gets the
                // default day.
                if (shouldReturnCurrentDate)
                {
                    return DateTime.Now;
                }
                
                return new DateTime(parsedComponents[1], parsedComponents[0], RulebaseDateConstants.DEFAULT_MONTH_DAY);
            }
            else
            {
                // Three components are day, month and year; when there are more, only the first
                // three are read.
                return new DateTime(parsedComponents[2], parsedComponents[1], parsedComponents[0]);
            }
        }

        /// <summary>
        /// Returns true when the last component is the current year and, for two components, the
        /// first is also the current month. A full day-month-year never counts.
        /// </summary>
        private static bool ShouldReturnCurrentDate(IList<int> components)
        {
            if (components.Count() == 3)
            {
                return false;
            }
            var today = DateTime.Now;
            var result = components.Last() == today.Year;

            if (components.Count() == 2)
            {
                var month = components.First();
                result = result && month == today.Month;
            }
            return result;
        }

        /// <remarks>
        /// Returns the date halfway between the first day of the provided year and now.
        /// </remarks>
        public static DateTime GetMiddleDateForYear(int year)
        {
            // Halves the elapsed time, fraction included: 30 days after 1 January adds 15 days.
            // This class only passes the current year; an earlier year gives the midpoint between
            // its start and now.
            var firstOfTheYear = new DateTime(year, 1, 1);
            var middle = (DateTime.Now - firstOfTheYear).TotalDays;
            return firstOfTheYear.AddDays(middle / 2);
        }
    }
}
