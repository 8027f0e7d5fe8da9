using System.Collections.Generic;
using JalleTro.Engine;
using JalleTro.Engine.Interface;
namespace JalleTro.Engine.Wrapper

{
    /// <summary>
    /// Resolves dynamic text for the current case and life; set them first.
    /// </summary>
    public interface ITranslationService
    {
        /// <summary>
        /// A null defaultLanguage leaves any fallback language to the implementation.
        /// </summary>
        string GetDynamicTranslation(TextResourceModel textResource,
            Interface.IRulebaseSyncResult syncResult, string languageCode,
            string defaultLanguage = null);

        void SetCurrentRulebaseAndCase(Interface.IRulebaseSyncResult syncResult, CaseModel caseModel, int lifeIndex);

        /// <summary>
        /// Dynamic texts are then resolved against this entity.
        /// </summary>
        void SetContext(DataEntity contextEntity);

        /// <summary>
        /// The dynamic text in every language of the rulebase.
        /// </summary>
        IList<TranslatedText> GetDynamicTranslationsMultilang(TextResourceModel textResource,
            Interface.IRulebaseSyncResult syncResult, string defaultLanguage);
    }
}
