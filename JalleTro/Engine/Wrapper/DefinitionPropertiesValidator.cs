/*
 * Applies a form element's definition properties to one attribute value and throws
 * MalformedBootstrapException on the first violation. Each property is dispatched by name. Maximum
 * length, decimal precision and instance counts compare the value's text or integer against an
 * absolute numeric property. A range minimum or maximum hands the whole property list to a range
 * validator built for the attribute's data type and reads its error back from a question model.
 * SetUserMessages must run first so that the message resolver used by range validation holds the
 * case language's messages, with the rulebase default language passed as the fallback.
 */
using System.Collections.Generic;
using Common.Core;
using JalleTro.Exceptions;
using JalleTro.Engine.Interface;

namespace JalleTro.Engine.Wrapper
{
    public class DefinitionPropertiesValidator : IDefinitionPropertiesValidator
    {
        private readonly IUserMessagesResolver messageResolver;

        public DefinitionPropertiesValidator(IUserMessagesResolver messageResolver)
        {
            this.messageResolver = messageResolver;
        }

        public void SetUserMessages(SyncResult rulebase, string languageCode)
        {
            messageResolver.SetUserMessagesForLanguage(rulebase.UserMessages.ReferenceData, languageCode, rulebase.GetDefaultLanguageCode());
        }

        public void ValidateValueWithPropertyList(DataAttribute attribute, IList<IFormElementPropertyModel> properties, IDataModelLocator dataLocator)
        {
            // A missing attribute, a null value or a null property list is not checked at all,
            // which lets unanswered optional questions pass.
            if (attribute == null || attribute.Value == null || properties == null)
                return;

            // Properties are checked in list order, and names with no case below are ignored. A
            // list holding both a range minimum and a range maximum runs the full range check once
            // for each of them.
            foreach (var property in properties)
            {
                switch (property.Name)
                {
                    case FormElementPropertyName.DisplayFormat:
                    case FormElementPropertyName.ParsingFormat:
                        CheckDisplayFormatProperty(attribute.Value, property);
                        break;
                    case FormElementPropertyName.MaximumLength:
                        CheckMaxLength(attribute.Value, property);
                        break;
                    case FormElementPropertyName.DecimalPrecision:
                        CheckPrecision(attribute.Value, property);
                        break;
                    case FormElementPropertyName.RangeMinimumValue:
                    case FormElementPropertyName.RangeMaximumValue:
                        CheckMinMaxProperty(attribute, properties, dataLocator);
                        break;
                    case FormElementPropertyName.MinimumInstancesCount:
                        CheckInstancesCount(attribute.Value, property, false);
                        break;
                    case FormElementPropertyName.MaximumInstancesCount:
                        CheckInstancesCount(attribute.Value, property, true);
                        break;
                }
            }
        }

        private void CheckMinMaxProperty(DataAttribute attribute, IList<IFormElementPropertyModel> properties, IDataModelLocator dataLocator)
        {
            // The validator gets the full property list, so one call covers both bounds. The value
            // is passed in its string form, as an answer would be, and any error text the
            // validator sets becomes the exception message.
            var validator = WidgetValidatorFactory.BuildRangeValidatorByAttributeType(properties, attribute.DataType, dataLocator);

            var questionModel = new ProcessQuestionModel
            {
                Answer = attribute.Value.ToString()
            };

            validator.Validate(questionModel, messageResolver);
            if (questionModel.HasError) throw new MalformedBootstrapException(questionModel.ErrorText);
        }

        private void CheckDisplayFormatProperty(object value, IFormElementPropertyModel property)
        {
        }

        /// <summary>
        /// The value is cast to int, so it must be a boxed int, like the counts built by the form
        /// validator, and the bound is truncated to int. Example: a maximum of 3 with 4 instances
        /// throws. A property that is not absolute, or one with no numeric value, is skipped.
        /// </summary>
        private void CheckInstancesCount(object value, IFormElementPropertyModel property, bool isMax)
        {
            var absoluteProperty = property as FormElementAbsolutePropertyModel;

            if (absoluteProperty != null)
            {
                var numericValue = absoluteProperty.Value.GetDecimal();
                if (numericValue != null && (isMax ? (int)value > (int)numericValue.Value : (int)value < (int)numericValue.Value))
                {
                    throw GetExceptionForProperty(absoluteProperty.Name, value, absoluteProperty.Value);
                }
            }
        }

        /// <summary>
        /// The length is that of the value's string form, so for numbers it counts digits, sign and
        /// separator. Example: a maximum length of 5 and the value "123456" throws.
        /// </summary>
        private void CheckMaxLength(object value, IFormElementPropertyModel property)
        {
            var absoluteProperty = property as FormElementAbsolutePropertyModel;

            if (absoluteProperty != null)
            {
                var maxLengthValue = absoluteProperty.Value.GetDecimal();
                if (value.ToString().Length > (int)maxLengthValue.Value)
                {
                    throw GetExceptionForProperty(absoluteProperty.Name, value, absoluteProperty.Value);
                }
            }
        }

        /// <summary>
        /// Precision is the count of characters after the first '.' in the value's string form.
        /// Example: "12.345" has its dot at index 2 and a length of 6, so its precision is 6 - 1 -
        /// 2 = 3, which fails a limit of 2. No dot, or a dot in first position, counts as 0.
        /// </summary>
        private void CheckPrecision(object value, IFormElementPropertyModel property)
        {
            var absoluteProperty = property as FormElementAbsolutePropertyModel;

            if (absoluteProperty != null)
            {
                var maxLengthValue = absoluteProperty.Value.GetDecimal();
                var dotIndex = value.ToString().IndexOf('.');
                var valuePrecision = (dotIndex > 0) ? (value.ToString().Length - 1 - dotIndex) : 0;
                if (valuePrecision > (int)maxLengthValue.Value)
                {
                    throw GetExceptionForProperty(absoluteProperty.Name, value, absoluteProperty.Value);
                }
            }
        }

        /// <summary>
        /// One message format serves every absolute-property failure, giving the property name, the
        /// actual value and the property's value.
        /// </summary>
        private MalformedBootstrapException GetExceptionForProperty(object name, object actualValue, object expectedValue)
        {
            return new MalformedBootstrapException($"Definition property '{name}' is not executed in bootstrap, actual value: {actualValue}, expected: {expectedValue}");
        }
    }
}
