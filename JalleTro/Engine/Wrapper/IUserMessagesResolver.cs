/*
 * Contract for message text: SetUserMessagesForLanguage loads reference data for a language with a
 * fallback language, and the getters return messages for error codes, type checks, length, ranges
 * and precision.
 */
using System.Collections.Generic;
using JalleTro.Engine;

namespace JalleTro.Engine.Wrapper
{
    public interface IUserMessagesResolver
    {
        /// <summary>
        /// defaultValue defaults to null.
        /// </summary>
        string GetErrorTextForCode(string uuid, string defaultValue = null);
        /// <summary>
        /// Takes both the requested language and a default language.
        /// </summary>
        void SetUserMessagesForLanguage(IList<ReferenceDataModel> userMessages, string languageCode, string defaultLanguage);
        string GetErrorMessageForCalculatableAttribute();
        string GetErrorMessageForDateType();
        string GetErrorMessageForDecimalType();
        string GetErrorMessageForIncorrectDictionaryReference();
        string GetErrorMessageForIncorrectReference();
        string GetErrorMessageForSingleReference();
        string GetErrorMessageForSingleUse();
        string GetErrorMessageForIntType();
        string GetErrorMessageForLength();
        string GetErrorMessageForPartialDateType();
        /// <summary>
        /// Range bounds are passed as strings, not numbers.
        /// </summary>
        string GetFullRangeError(string min, string max);
        string GetMaxRangeError(string max);
        string GetMinRangeError(string min);
        string GetRangeError(string min, string max);
        string GetPrecisionError(string precision);
    }
}
