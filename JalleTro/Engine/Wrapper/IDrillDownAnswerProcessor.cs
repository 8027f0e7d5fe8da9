using JalleTro.Engine;
using System.Collections.Generic;

namespace JalleTro.Engine.Wrapper
{
    /// <summary>
    /// Contract for drilldown answer handling: creating drilldown forms for entities in a new case,
    /// registering dependencies per question, processing answers through a form builder, and
    /// clearing the registered dependencies.
    /// </summary>
    public interface IDrillDownAnswerProcessor
    {
        void CreateDDFForEntityInNewCase(DataEntity entity, CaseModel caseModel, int lifeIndex, Interface.IRulebaseSyncResult rulebaseSyncResult);
        /// <summary>
        /// Returns a bool.
        /// </summary>
        bool RegisterDrilldownDependenciesForQuestion(QuestionDefinitionModel questionDefinition, Interface.IRulebaseSyncResult rulebaseSyncResult);
        bool ProcessAnswers(IApplicationFormBuilder formBuilder);
        /// <summary>
        /// parameters uses the nested DrillDownAnswerProcessor.DrillDownParameters type;
        /// extraAttributes defaults to null.
        /// </summary>
        void ProcessDDLsTriggeredFromEntity(DataEntity entity, DrillDownAnswerProcessor.DrillDownParameters parameters, IList<DataAttribute> extraAttributes = null);
        void ClearDependencies();
        /// <summary>
        /// Takes the entity and locator that were validated, together with the navigation uuid and
        /// answer.
        /// </summary>
        void ProcessValidatedTypeCallback(DataEntity validatedEntity, string validatedLocator, string navigationUuid, ProcessQuestionModel answer);
    }
}
