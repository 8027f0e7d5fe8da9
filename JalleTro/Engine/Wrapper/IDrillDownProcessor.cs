using JalleTro.Engine;
using System;

namespace JalleTro.Engine.Wrapper
{
    /// <summary>
    /// Contract for finding the drilldown form definition of an entity, processing a drilldown, and
    /// creating a drilldown form model.
    /// </summary>
    public interface IDrillDownProcessor
    {

        FormDefinitionModel GetDrilldownDefinitionForEntity(DataEntity dataEntity, Interface.IRulebaseSyncResult rulebaseSyncResult, string applicationFormUuid);
        /// <summary>
        /// Returns void, so drilldown models reach the caller through visibilityCallback.
        /// isVisibilityActivated is a nullable bool defaulting to null, which allows three states.
        /// </summary>
        void ProcessDrilldown(DataEntity dataEntity, CaseModel caseModel, int lifeIndex, 
            Interface.IRulebaseSyncResult rulebaseSyncResult, String navigationUuid, System.Action<FormNavigationElementDrilldownModel> visibilityCallback,
            bool? isVisibilityActivated = null);
        /// <summary>
        /// Unlike ProcessDrilldown, this returns the model directly and takes the concrete
        /// SyncResult.
        /// </summary>
        FormNavigationElementDrilldownModel CreateDDFForm(FormDefinitionModel formDefinition, string classifierUuid,
            int repeatingIndex, DataEntity entity, SyncResult rulebase, CaseModel caseModel, int lifeIndex, string questionSource);
    }
}
