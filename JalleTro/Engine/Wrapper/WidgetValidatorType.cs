/*
 * Checks that an answer fits the question's attribute type. Calculated attributes reject any
 * entry, numbers and dates must parse, and references must name known reference data under
 * dictionary, single-value and multi-value rules. Reference data is resolved once, in the
 * constructor, from the rulebase.
 */
using System;
using System.Globalization;
using System.Linq;
using Common.Core;

namespace JalleTro.Engine.Wrapper
{
    public class WidgetValidatorType : WidgetValidatorBase
    {
        private readonly AttributeDefinitionModel attributeDefinition;
        private readonly ReferenceDataTypeModel referenceModel;
        private readonly FormElementDataType questionType;
        private readonly bool isMultiValue;
        private readonly bool isDictionary;

        public WidgetValidatorType(AttributeDefinitionModel attributeDefinition, QuestionDefinitionModel questionDefinition, SyncResult rulebase)
        {
            this.attributeDefinition = attributeDefinition;
            questionType = questionDefinition.DataType;
            isMultiValue = questionDefinition.IsMultiValue();
            isDictionary = questionDefinition.IsDictionary();

            // Only reference attributes get a reference model; other types leave it null.
            if (attributeDefinition.Reference)
            {
                referenceModel = rulebase.GetReferenceModelForAttribute(attributeDefinition);
            }
        }

        public override void Validate(ProcessQuestionModel model, IUserMessagesResolver messageResolver)
        {
            // Any attribute with a calculation rule rejects the answer outright, before the type
            // checks.
            if (attributeDefinition.CalculationRule != null)
            {
                SetErrorWithText(messageResolver.GetErrorMessageForCalculatableAttribute(), model);
                return;
            }

            switch (attributeDefinition.AttributeType)
            {
                case AttributeType.DECIMAL:
                    decimal numberDecimal;

                    // decimal.TryParse uses the current culture here, unlike the float range
                    // validator.
                    if (!decimal.TryParse(model.Answer, out numberDecimal))
                    {
                        SetErrorWithText(messageResolver.GetErrorMessageForDecimalType(), model);
                    }

                    break;
                case AttributeType.NUMBER:
                    long number;

                    if (!long.TryParse(model.Answer, out number))
                    {
                        SetErrorWithText(messageResolver.GetErrorMessageForIntType(), model);
                    }

                    break;
                case AttributeType.DATE:
                    DateTime datetime;

                    // Requires exactly a two-digit day, two-digit month and four-digit year
                    // separated by slashes; a single-digit day or month fails.
                    if (!DateTime.TryParseExact(model.Answer, "dd/MM/yyyy", CultureInfo.InvariantCulture,
                        DateTimeStyles.None, out datetime))
                    {
                        SetErrorWithText(messageResolver.GetErrorMessageForDateType(), model);
                    }

                    break;
                case AttributeType.PARTIAL_DATE:
                    DateTime partialDatetime;
                    // Partial dates are normalized first, then must meet the same exact format.
                    var normalizedAnswer = FormAnswerNormalizer.NormalizePartialDate(model.Answer);

                    if (!DateTime.TryParseExact(normalizedAnswer,
                        "dd/MM/yyyy", CultureInfo.InvariantCulture,
                        DateTimeStyles.None, out partialDatetime))
                    {
                        SetErrorWithText(messageResolver.GetErrorMessageForPartialDateType(), model);
                    }

                    break;
                case AttributeType.REFERENCE:
                    // Answers are split on ';' with empty entries dropped, so "a;;b" yields two
                    // references, and a null or empty answer yields none and passes.
                    var splitAnswer = (model.Answer ?? string.Empty).Split(';').Where(a => !string.IsNullOrEmpty(a));

                    // Dictionary questions check only the first entry; the literal unrecognised,
                    // compared with EqualsInsensitive, or a known uuid is accepted.
                    if (isDictionary && splitAnswer.Any())
                    {
                        if (splitAnswer.First().EqualsInsensitive("unrecognised") || DoesReferenceCorrespondToModel(splitAnswer.First()))
                        {
                            break;
                        }
                        
                        SetErrorWithText(messageResolver.GetErrorMessageForIncorrectDictionaryReference(), model);
                        break;
                    }

                    // Single-value questions reject more than one entry before any uuid is looked
                    // up.
                    if (!isMultiValue && splitAnswer.Count() > 1)
                    {
                        SetErrorWithText(messageResolver.GetErrorMessageForSingleReference(), model);
                        break;
                    }

                    // Stops at the first unknown uuid, so the error is set once.
                    foreach (var reference in splitAnswer)
                    {
                        if (!DoesReferenceCorrespondToModel(reference))
                        {
                            SetErrorWithText(messageResolver.GetErrorMessageForIncorrectReference(), model);
                            break;
                        }
                    }

                    break;

                // These types, and any type not listed, pass without a check.
                case AttributeType.BINARY:
                case AttributeType.PARTY:
                case AttributeType.COLLECTION_UUID:
                    break;
            }
        }

        /// <summary>
        /// True when the reference data contains an item whose Uuid equals the entry exactly, using
        /// ordinal, case-sensitive string comparison.
        /// </summary>
        private bool DoesReferenceCorrespondToModel(string referenceUuid)
        {
            return referenceModel.ReferenceData.Any(r => string.Equals(r.Uuid, referenceUuid));
        }
    }
}
