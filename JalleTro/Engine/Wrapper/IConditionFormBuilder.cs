/*
 * Contract for prebuilding form models for a form definition and for re-evaluating form visibility
 * after answers change, with the condition evaluator passed in by the caller.
 */
using JalleTro.Engine;
using System.Collections.Generic;

namespace JalleTro.Engine.Wrapper
{
    public interface IConditionFormBuilder
    {
        /// <summary>
        /// navigationIndex is nullable, and the caller passes the condition evaluator instead of
        /// the builder owning one.
        /// </summary>
        FormNavigationElementModel PrebuildFormModelForFormDefinition(FormDefinitionModel formDefinition,
            string navigationUuid, int? navigationIndex, CaseModel caseModel, 
            int lifeIndex, SyncResult rulebase, IConditionEvaluator conditionEvaluator);
        /// <summary>
        /// Returns void, so visibility results reach the caller only through visibilityCallback,
        /// which receives a question and its visibility model.
        /// </summary>
        void EvaluateConditionFormVisibility(IList<ProcessQuestionModel> changedAnswers, string navigationUuid,
            Interface.IRulebaseSyncResult syncResult, CaseModel caseModel, int lifeIndex, IConditionEvaluator conditionEvaluator,
            ITranslationService translationService, System.Action<ProcessQuestionModel, ProcessQuestionModelVisibility> visibilityCallback);
        /// <summary>
        /// isForced defaults to false, so callers that omit it get the unforced rebuild.
        /// </summary>
        void RebuildDependencies(SectionDefinitionModel mainSection, Interface.IRulebaseSyncResult rulebaseSyncResult, string applicationFormUuid, bool isForced = false);
        void AddInlineDependencies(SectionDefinitionModel ddfSection);
    }
}
