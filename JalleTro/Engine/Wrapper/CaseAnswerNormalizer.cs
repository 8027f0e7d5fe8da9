/*
 * Turns raw answer strings into typed values and display text. GetNormalizedDisclosureAnswer
 * converts an answer by attribute data type and relies on FormAnswerNormalizer for partial dates.
 * GetNormalizedReferenceAnswer maps semicolon-separated reference UUIDs to translated labels
 * through TranslationService, and its Multilang variant repeats that for each rulebase language.
 * GetNormalizedDateAnswer reformats a date answer with a format taken from the question's
 * post-processor property or from the rulebase default. The nested Part class cuts that format
 * into day, month and year fragments, so only the fragments matching the number of typed
 * components are used.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JalleTro.Engine;
using JalleTro.Engine.Interface;
using System.Globalization;

namespace JalleTro.Engine.Wrapper
{
    public static class CaseAnswerNormalizer
    {

        /// <summary>
        /// Returns a long, a decimal, a parsed date, a trimmed string or the input itself,
        /// depending on dataType. A failed numeric parse returns null and, when a model is given,
        /// also clears its Answer so the bad text is not kept.
        /// </summary>
        public static object GetNormalizedDisclosureAnswer(this string userAnswer, AttributeDataType dataType, IAnswerModel answerModel = null)
        {
            var currentAnswer = userAnswer;

            switch (dataType)
            {
                case AttributeDataType.PartialDate:
                    // A partial answer such as a bare year or a month/year is first expanded to a
                    // full dd/MM/yyyy string so the default date formats can parse it. Input that
                    // cannot be expanded is passed through unchanged.
                    var normalizedPartialDate = FormAnswerNormalizer.NormalizePartialDate(currentAnswer); // HACK I: try parsing partial dates if present
                    return normalizedPartialDate.ParseDateWithDefaultFormats();
                case AttributeDataType.Date:
                    return currentAnswer.ParseDateWithDefaultFormats();
                case AttributeDataType.Integer:

                    if (long.TryParse(currentAnswer, out long longValue))
                        return longValue;
                    if (answerModel != null) answerModel.Answer = "";
                    return null;
                case AttributeDataType.Decimal:
                    // Commas become dots before an invariant-culture parse, so "3,5" and "3.5"
                    // both yield 3.5.
                    if (decimal.TryParse(currentAnswer.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out decimal tmp))
                        return tmp;
                    if (answerModel != null) answerModel.Answer = "";
                    return null;
                case AttributeDataType.Reference:
                    // HACK II: remove leading and trailing semicolons from answers for dictionaries
                    // when answering from a web application, they sometimes appear
                    return userAnswer.Trim(';');
                default:
                    return currentAnswer;
            }
        }

        /// <summary>
        /// The answer holds reference UUIDs separated by semicolons. Each non-empty one is looked
        /// up in the attribute's reference data and its label is translated, and the labels are
        /// joined with "; ", so "u1;;u2" gives "Label1; Label2". With isLastElementPhrase the last
        /// segment is returned raw, which suits answers of the form uuid;free text.
        /// </summary>
        public static string GetNormalizedReferenceAnswer(string answer, AttributeDefinitionModel attributeDefinition, 
            SyncResult rulebase, string language, string defaultLanguage, bool isLastElementPhrase = false)
        {
            var refUUIDs = answer.Split(';');

            if (isLastElementPhrase)
            {
                return refUUIDs.Last();
            }

            var result = "";
            var refModel = rulebase.GetReferenceModelForAttribute(attributeDefinition);
            foreach (var answerReference in refUUIDs)
            {
                if (!string.IsNullOrEmpty(answerReference))
                {
                    // SingleOrDefault throws if two reference entries share the UUID. An unknown
                    // UUID yields a null reference, whose label translation is null.
                    var reference = refModel.ReferenceData.SingleOrDefault(r => r.Uuid.Equals(answerReference));
                    var refValue = TranslationService.GetTranslation(reference?.Label, language, defaultLanguage);

                    result = string.IsNullOrEmpty(result) ? refValue : $"{result}; {refValue}";
                }
            }
            return result;
        }

        /// <summary>
        /// The reference answer in every language of the rulebase, each with the default language
        /// as its fallback.
        /// </summary>
        public static IList<TranslatedText> GetNormalizedReferenceAnswerMultilang(string answer, AttributeDefinitionModel attributeDefinition,
            SyncResult rulebase, bool isInline)
        {
            var defaultLanguage = rulebase.GetDefaultLanguageCode();
            // Builds one entry per rulebase language. The isInline flag is passed on as
            // isLastElementPhrase, so inline answers give the same raw last segment in every
            // language.
            return rulebase.Languages.Select(l => new TranslatedText
            {
                Lang = l.Code,
                Text = GetNormalizedReferenceAnswer(answer, attributeDefinition, rulebase, l.Code, defaultLanguage, isInline)
            }).ToList();
        }

        /// <summary>
        /// Reformats a date answer to the configured display format, trimmed to the number of
        /// slash-separated components the user typed. One component keeps only the year fragment,
        /// two keep the year and month fragments in format order, and three or more use the whole
        /// format.
        /// </summary>
        public static string GetNormalizedDateAnswer(string answer, AttributeDefinitionModel attributeDefinition,
           QuestionDefinitionModel questionDefinition, SyncResult rulebase)
        {
            // Attributes of type Date use the rulebase's full date format; every other type uses
            // the partial format.
            var formatType = attributeDefinition.AttributeType == AttributeType.Date ?
                RulebasePropertyTypeName.DateFormat : RulebasePropertyTypeName.PartialFormat;

            var parsedDate = answer.ParseDateWithDefaultFormats();

            // Any failure here, such as a date that did not parse so that Value throws, or a
            // missing format, lands in the catch and returns the answer unchanged.
            try
            {
                var postProcessorProperty = questionDefinition?.Properties?.SingleOrDefault(i => i.Name == FormElementPropertyName.PostProcessor);
                var format = postProcessorProperty == null ? rulebase.GetDefaultStringPropertyValueForName(formatType)
                                           : ((FormElementAbsolutePropertyModel)postProcessorProperty).Value.ToString();
                var parts = Part.parse(format);
                // Counts the typed components: "04/2009" gives 2 and selects the month and year
                // fragments.
                var partCount = answer?.Split('/').Length;
                switch (partCount)
                {
                    case 0: return "";
                    case 1:
                        return parsedDate.Value.Date.ToString(
                            FormPropertyExtractor.PostProcessDateFormat(parts.FirstOrDefault(i => i.DateTypeFormat == Part.YEAR)?.DateString));
                    case 2:
                        // With the format "DD/MM/YYYY" the parts are "DD/", "MM/" and "YYYY", so
                        // this joins "MM/YYYY" before post-processing.
                        return parsedDate.Value.Date.ToString(
                            FormPropertyExtractor.PostProcessDateFormat(string.Join("", parts.Where(i => i.DateTypeFormat == Part.YEAR || i.DateTypeFormat == Part.MONTH).Select(i => i.DateString))));
                    default:
                        return parsedDate.Value.Date.ToString(FormPropertyExtractor.PostProcessDateFormat(format));
                }
            }
            catch
            {
                return answer;    /* fallback for when everything is normalized already */
            }
        }

        /// <summary>
        /// Holds one fragment of a date format, running from the first letter of a D, M or Y run up
        /// to the start of the next run, so it carries its trailing separator. DateTypeFormat
        /// records which letter started the fragment, or 0 when it has none.
        /// </summary>
        public class Part
        {
            public string DateString { get; private set; }    /* initial fragment from format string */
            public int DateTypeFormat { get; private set; }   /* day/month/year? */
            public const int DAY = 1;
            public const int MONTH = 2;
            public const int YEAR = 3;

            static List<char> list = new List<char>() { 'D', 'M', 'Y' };

            public Part(string s)
            {
                DateString = s;
                DateTypeFormat = detectFormatType(s);
            }

            char detectSeparator()
            {
                if (DateTypeFormat > 0)
                {
                    var s = DateString[DateString.Length - 1];
                    if (!list.Contains(Char.ToUpper(s)))
                        return s;
                }
                return '\0';
            }

            /// <summary>
            /// Classifies the fragment by the first D, M or Y found, ignoring case, so "dd/" is
            /// DAY.
            /// </summary>
            int detectFormatType(string s)
            {
                for (int i = 0; i < s.Length; i++)
                {
                    switch (Char.ToUpper(s[i]))
                    {
                        case 'D': return DAY;
                        case 'M': return MONTH;
                        case 'Y': return YEAR;
                    }
                }
                return 0;
            }

            /// <summary>
            /// Builds one Part per start offset from createFormatMap, so the parts cover the whole
            /// format in order.
            /// </summary>
            public static List<Part> parse(string format)
            {
                var result = new List<Part>();
                var map = createFormatMap(format);
                for (int i = 0; i < map.Count; i++)
                {
                    result.Add(new Part(getFormatPart(map, i, format)));
                }

                return result;
            }

            /// <summary>
            /// Each part spans from its own offset to the next one; the last part runs to the end
            /// of the string.
            /// </summary>
            static string getFormatPart(List<int> map, int i, string format)
            {
                var c = map.Count;
                if (i > c) { return ""; }
                if (i + 1 < c)
                {
                    var start = map.ElementAt(i);
                    var length = map.ElementAt(i + 1) - start;
                    return format.Substring(start, length);
                }

                return format.Substring(map.ElementAt(i));
            }

            /// <summary>
            /// Records offset 0 and every index where a different format letter starts; for
            /// "DD/MM/YYYY" this yields 0, 3 and 6. Separators never start a run, and the
            /// comparison with the previous letter is on the raw character. Offset 0 is not added
            /// twice when the format begins with a letter.
            /// </summary>
            static List<int> createFormatMap(string st)
            {

                var l = new List<int>();
                l.Add(0);
                var sep = '\0'; // unlikely separator
                for (int i = 0; i < st.Length; i++)
                {
                    var c = st[i];
                    if (list.Contains(char.ToUpper(c)))
                        if (sep != c)
                        {
                            sep = c;
                            if (l.ElementAt(l.Count - 1) < i)
                                l.Add(i);
                        }
                }

                return l;
            }

            public override string ToString()
            {
                return DateString;
            }

        }
    }
}
