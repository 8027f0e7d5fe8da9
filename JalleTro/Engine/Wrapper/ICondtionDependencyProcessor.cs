/*
 * Contract for question dependencies: rebuilding them for a form, case and life, adding inline
 * dependencies to a form, and re-evaluating visibility after answers change.
 */
using System;
using System.Collections.Generic;

namespace JalleTro.Engine.Wrapper
{
    public interface ICondtionDependencyProcessor
    {
        /// <summary>
        /// Visibility results go out through the callback, one question model with its visibility
        /// at a time, rather than through a return value.
        /// </summary>
        void EvaluateConditionFormVisibility(IList<ProcessQuestionModel> changedAnswers, string navigationUuid,
            JalleTro.Engine.Interface.IRulebaseSyncResult syncResult, CaseModel caseModel, int lifeIndex,
            IConditionEvaluator conditionEvaluator, ITranslationService translationService, Action<ProcessQuestionModel, ProcessQuestionModelVisibility> visibilityCallback);
        
        void RebuildDependencies(
            FormDefinitionModel formDefinition,
            JalleTro.Engine.Interface.IRulebaseSyncResult rulebaseSyncResult,
            CaseModel caseModel,
            int lifeIndex,
            bool isForced = false);
        void AddInlineDependencies(FormDefinitionModel ddfDefinition);
    }

    
}
