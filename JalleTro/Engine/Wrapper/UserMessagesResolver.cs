/*
 * Resolves user-facing validation messages. A caller first stores a list of message records
 * together with a language code and a default language. Each lookup then finds the record whose
 * Code matches, translates its Label and falls back to built-in English text if nothing is found.
 * Most of the specific getters pass a fixed code and default text to GetErrorTextForCode, then
 * replace placeholder tokens in whatever text comes back. The stored list and languages are
 * instance state shared by every lookup, so SetUserMessagesForLanguage must run before any lookup
 * can return a translation.
 */
namespace JalleTro.Engine.Wrapper
{
    using System.Collections.Generic;
    using System.Linq;

    public class UserMessagesResolver : IUserMessagesResolver
    {
        private IList<ReferenceDataModel> userMessages;

        private string languageCode;

        private string defaultLanguage;

        /// <summary>
        /// Replaces all three fields together; passing null or an empty list makes every lookup
        /// return its default text.
        /// </summary>
        public void SetUserMessagesForLanguage(IList<ReferenceDataModel> userMessages, string languageCode, string defaultLanguage)
        {
            this.userMessages = userMessages;
            this.defaultLanguage = defaultLanguage;
            this.languageCode = languageCode;
        }

        public string GetErrorTextForCode(string uuid, string defaultValue = null)
        {
            if (userMessages != null && userMessages.Any())
            {
                // Codes in the list must be unique and non-null: SingleOrDefault throws on
                // duplicate codes, and m.Code.Equals throws when a record's Code is null.
                ReferenceDataModel referenceData = userMessages.SingleOrDefault(m => m.Code.Equals(uuid));
                if (referenceData != null)
                {
                    // A null or empty translation is treated as not found, so the default text is
                    // used instead of showing a blank message.
                    string translation = TranslationService.GetTranslation(referenceData.Label, languageCode, defaultLanguage);
                    if (!string.IsNullOrEmpty(translation))
                    {
                        return translation;
                    }
                }
            }

            // Used when no message list is set, the list is empty, the code is not found or it has no translation.
            return defaultValue ?? "Unknown validation error has occured";
        }

        public string GetErrorMessageForIntType()
        {
            return GetErrorTextForCode("4018", "Incorrect data type - only integer numbers are allowed, e.g. 123");
        }

        public string GetErrorMessageForDecimalType()
        {
            return GetErrorTextForCode("4017", "Incorrect data type - only decimal numbers are allowed, e.g. 1.23");
        }

        public string GetErrorMessageForDateType()
        {
            // The placeholder is replaced after lookup, so a translated text must use the same
            // {{inputFormat}} token. The format inserted is always dd/MM/yyyy.
            return GetErrorTextForCode("4024", "Please enter a valid date in the following format: {{inputFormat}}")
                .Replace("{{inputFormat}}", "dd/MM/yyyy");
        }

        public string GetErrorMessageForPartialDateType()
        {
            return GetErrorTextForCode("4044", "Incorrect data type - only the following combinations are allowed: <year only>, <month and year>, <day, month and year>.");
        }

        public string GetErrorMessageForLength()
        {
            return GetErrorTextForCode("4029", "The value exceeds maximum allowed length");
        }

        public string GetMinRangeError(string min)
        {
            // For example, GetMinRangeError("5") with no translation gives "The value must not be
            // less than 5.".
            return GetErrorTextForCode("4023", "The value must not be less than {{minValue}}.")
                .Replace("{{minValue}}", min);
        }

        public string GetFullRangeError(string min, string max)
        {
            // Both tokens are replaced in turn; with min "1" and max "10", the default text
            // becomes "The value must be within the range 1 - 10.".
            return GetErrorTextForCode("4025", "The value must be within the range {{minValue}} - {{maxValue}}.")
                .Replace("{{minValue}}", min)
                .Replace("{{maxValue}}", max);
        }

        public string GetMaxRangeError(string max)
        {
            return GetErrorTextForCode("4027", "The value must not be greater than {{maxValue}}.")
                .Replace("{{maxValue}}", max);
        }

        public string GetErrorMessageForIncorrectDictionaryReference()
        {
            return GetErrorTextForCode("4046", "The value is not in the dictionary.");
        }

        public string GetRangeError(string min, string max)
        {
            // Unlike the other range messages, this one uses the positional tokens {0} and {1}.
            // They are replaced with string Replace rather than string.Format, so any other braces
            // in a translation are left as they are.
            return GetErrorTextForCode("3038", "The value for the answer exceeds the allowed date range. The entered date cannot be earlier than {0} or later than {1}")
                .Replace("{0}", min)
                .Replace("{1}", max);
        }

        public string GetErrorMessageForIncorrectReference()
        {
            return GetErrorTextForCode("4021", "The value entered is not in the list of allowed values. Please select a value from the list.");
        }

        public string GetErrorMessageForSingleReference()
        {
            return GetErrorTextForCode("4037", "Multiple values are not allowed in this question.");
        }

        public string GetErrorMessageForSingleUse()
        {
            return GetErrorTextForCode(RulebaseErrorConstants.ERROR_CODE_SINGLE_USE, "This value has already been used and can be selected only once.");
        }

        public string GetErrorMessageForCalculatableAttribute()
        {
            return GetErrorTextForCode("4036", "This value cannot be submitted from this Form. It is calculated automatically based on other disclosures.");
        }

        public string GetPrecisionError(string precision)
        {
            // This message bypasses the message list, so it is never translated; with precision
            // "2" it reads "The value precision must be less than 2".
            return $"{"The value precision must be less than"} {precision}";
        }
    }
}
