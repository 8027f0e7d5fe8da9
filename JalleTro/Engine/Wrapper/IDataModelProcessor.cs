/*
 * Contract for running a case through its answers, its calculation queue and its form elements.
 * The methods in the callbacks region have the parameter shapes of callbacks that other contracts
 * in this namespace accept, and IDuplicateAnswerProcessor takes this interface as an argument.
 */
using System;
using System.Collections.Generic;
using JalleTro.Engine;

namespace JalleTro.Engine.Wrapper

{
    public interface IDataModelProcessor
    {
        /// <summary>
        /// drilldownIndex is nullable; String here is the same type as string.
        /// </summary>
        void ProcessCase(String navigationUuid, int? drilldownIndex);
        void ProcessAnswers();
        void ProcessCalculationQueue();
        /// <summary>
        /// Receives both the current and the old form element lists; rootEntity defaults to null.
        /// </summary>
        void ProcessFormElements(FormDefinitionModel formDefinition, SyncResult rulebase, IList<FormElementBase> formElements, CaseModel caseModel, int lifeIndex, IList<FormElementBase> oldFormElements, DataEntity rootEntity = null);
        
        #region Actions addedd by DataModelProcessor for callbacks

        /// <summary>
        /// Has the same parameters as IWidgetValidationService.ProcessAnswerVisibilityCallback, but
        /// returns void instead of a list of DuplicateValidationModel.
        /// </summary>
        void ProcessAnswerVisibilityCallback(ProcessQuestionModelVisibility answerVisibility, ProcessQuestionModel answer, Interface.IRulebaseSyncResult rulebaseSyncResult, CaseModel caseModel, int lifeIndex, string navigationUuid);
        void ProcessAnswerValidationCallback(ProcessValidationSectionModel answerValidation, ProcessQuestionModel answer);
        void ProcessFormElementsDdfCallback(FormNavigationElementDrilldownModel ddfModel, ProcessQuestionModel processQuestionModel);
        /// <summary>
        /// Has the same parameter shape as ICalculationRuleEvaluator.AddChangedEntityToQueue.
        /// </summary>
        void AddChangedEntityToQueueCallback(DataEntity entity);
        
        #endregion
    }
}
