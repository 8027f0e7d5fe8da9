/*
 * Builds the widget validators for a question from its data-model attribute and its form
 * properties. BuildValidators looks up the attribute in the synced rulebase, creates one type
 * validator and branches on the attribute type. Numbers get length, type, range and, for decimals,
 * precision validators; dates get type and range validators; strings get only a length validator;
 * booleans get only the type validator. Range bounds are read through FormPropertyExtractor using
 * the data locator, then converted to the validator's numeric or date type. A null result, rather
 * than an empty list, means the question has no validators.
 */
namespace JalleTro.Engine.Wrapper
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using Common.Core;
    using Common.Core.Logging;

    using JalleTro.Engine.Interface;

    public static class WidgetValidatorFactory
    {
        public static IList<IWidgetValidator>
            BuildValidators(QuestionDefinitionModel questionDefinition, SyncResult rulebase, IDataModelLocator dataLocator)
        {
            AttributeDefinitionModel attributeDefinition = rulebase.GetAttributeByUuid(questionDefinition.AttributeDefinitionUuid);
            // The life selection question of the generated products form has no data model attribute.
            if (attributeDefinition == null)
            {
                return null;
            }

            // The type validator is created for every attribute, but only the numeric, date and
            // boolean branches add it, so string questions never receive it.
            WidgetValidatorType typeValidator  = new WidgetValidatorType(attributeDefinition, questionDefinition, rulebase);
            var validators = new List<IWidgetValidator>();

            // Attribute types not listed in this switch add nothing, and the method then returns
            // null.
            switch (attributeDefinition.AttributeType)
            {
                case AttributeType.Integer:
                case AttributeType.Float:
                    // Integer and Float share one path; inside it, the question's DataType decides
                    // which numeric rules apply, not the attribute type.
                    validators.AddRange(BuildNumericValidators(questionDefinition, rulebase, dataLocator, typeValidator).ToList());
                    break;
                case AttributeType.Date:
                case AttributeType.PartialDate:
                    validators.Add(typeValidator);
                    // Partial dates use the same DateTime range builder as full dates.
                    IWidgetValidator dateValidator = BuildRangeValidator<DateTime>(questionDefinition.Properties, dataLocator);
                    if (dateValidator != null)
                    {
                        validators.Add(dateValidator);
                    }
                    break;

                case AttributeType.String:
                    IWidgetValidator lengthValidator = BuildMaxLengthValidator(questionDefinition, rulebase, dataLocator);
                    if (lengthValidator != null)
                    {
                        validators.Add(lengthValidator);
                    }
                    break;
                case AttributeType.Boolean:
                    validators.Add(typeValidator);
                    break;
            }

            // A null result signals that there are no validators; for example, a string attribute
            // with no max length yields null here.
            if (!validators.Any())
            {
                return null;
            }

            return validators;
        }

        /// <summary>
        /// Maps an attribute data type to the matching generic range builder; any other type gets
        /// no range validator.
        /// </summary>
        public static IWidgetValidator BuildRangeValidatorByAttributeType(IList<IFormElementPropertyModel> properties, AttributeDataType type, IDataModelLocator dataLocator)
        {
            switch (type)
            {
                case AttributeDataType.Decimal:
                    return BuildRangeValidator<float>(properties, dataLocator);
                case AttributeDataType.Integer:
                    return BuildRangeValidator<int>(properties, dataLocator);
                case AttributeDataType.Date:
                case AttributeDataType.PartialDate:
                    return BuildRangeValidator<DateTime>(properties, dataLocator);
                default:
                    return null;
            }
        }

        private static IWidgetValidator BuildRangeValidator<T>(IList<IFormElementPropertyModel> properties, IDataModelLocator dataLocator)
        {
            // Both bounds are optional. A validator is created when at least one bound is present,
            // and a missing bound stays null.
            object min = FormPropertyExtractor.GetPropertyValue<T>(FormElementPropertyName.MinValue, properties, dataLocator);
            object max = FormPropertyExtractor.GetPropertyValue<T>(FormElementPropertyName.MaxValue, properties, dataLocator);

            if (min != null || max != null)
            {

                try
                {
                    if (typeof(T) == typeof(int))
                    {
                        // Integer bounds come from GetDecimal and are truncated toward zero by the
                        // cast to long, so a minimum of 2.9 becomes 2.
                        long? minValue = min?.GetDecimal() == null ? (long?)null : (long)(min.GetDecimal() ?? 0);
                        long? maxValue = max?.GetDecimal() == null ? (long?)null : (long)(max.GetDecimal() ?? 0);

                        return new WidgetValidatorNumberRange(minValue, maxValue);
                    }

                    if (typeof(T) == typeof(float))
                    {
                        // Float bounds are narrowed from GetDecimal's result to float.
                        float? minValue = min?.GetDecimal() == null ? (float?)null : (float)(min.GetDecimal() ?? 0);
                        float? maxValue = max?.GetDecimal() == null ? (float?)null : (float)(max.GetDecimal() ?? 0);
                        return new WidgetValidatorFloatRange(minValue, maxValue);
                    }

                    if (typeof(T) == typeof(DateTime))
                    {
                        // Date bounds are unboxed directly, so the extractor must return DateTime
                        // values; any other boxed type throws InvalidCastException, which the
                        // catch below logs.
                        return new WidgetValidatorDateRange((DateTime?)min, (DateTime?)max);
                    }
                }
                catch (Exception ex)
                {
                    // Conversion failures are only logged at Debug level, and the method then
                    // falls through to return null, so a bad bound leaves the question without a
                    // range check.
                    LogManager
                        .GetLogger(typeof(WidgetValidatorFactory))
                        .Debug($"Validator registration exception! Min value: {min}, Max value: {max}, property count: {properties.Count} \n\n Exception: {ex.Message}");
                }
            }

            return null;
        }


        private static IList<IWidgetValidator> BuildNumericValidators(QuestionDefinitionModel questionDefinition, SyncResult rulebase, IDataModelLocator dataLocator, IWidgetValidator typeValidator)
        {
            var validators = new List<IWidgetValidator>();
            // The question's DataType, not the attribute type, chooses between decimal and integer
            // rules. A Float attribute on a non-decimal question is therefore range-checked as an
            // integer and gets no precision check.
            var isDecimal = questionDefinition.DataType == FormElementDataType.Decimal;

            IWidgetValidator maxLengthValidator = BuildMaxLengthValidator(questionDefinition, rulebase, dataLocator);

            if (maxLengthValidator != null)
            {
                validators.Add(maxLengthValidator);
            }

            AttributeDataType attributeDataType = isDecimal
                ? AttributeDataType.Decimal
                : AttributeDataType.Integer;

            // Validators are added in this order: max length, type, range, then precision.
            validators.Add(typeValidator);

            IWidgetValidator rangeValidator = BuildRangeValidatorByAttributeType(
                questionDefinition.Properties,
                attributeDataType,
                dataLocator);

            if (rangeValidator != null)
            {
                validators.Add(rangeValidator);
            }

            if (isDecimal)
            {
                // Precision is looked up only for decimal questions; a null precision adds no
                // validator.
                var precision = FormPropertyExtractor.GetPrecisionWithDefaultForQuestion(
                    questionDefinition,
                    rulebase,
                    dataLocator);

                if (precision != null)
                {
                    var precisionValidator = new WidgetValidatorPrecision(precision.Value);
                    validators.Add(precisionValidator);
                }
            }

            return validators;
        }

        private static IWidgetValidator BuildMaxLengthValidator(QuestionDefinitionModel questionDefinition, SyncResult rulebase, IDataModelLocator dataLocator)
        {
            // A null max length from the extractor means no length limit, so no length validator
            // is built.
            var maxLength = FormPropertyExtractor.GetMaxLengthWithDefaultForQuestion(
                    questionDefinition,
                    rulebase,
                    dataLocator);

            if (maxLength != null)
            {
                return new WidgetValidatorLength(maxLength.Value);
            }

            return null;
        }
    }
}
