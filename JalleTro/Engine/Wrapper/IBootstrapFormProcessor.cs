using System;
using System.Collections.Generic;
using JalleTro.Engine.Utils;

namespace JalleTro.Engine.Wrapper
{
    /// <summary>
    /// Hooks that let bootstrap forms with custom products be handled separately from ordinary form
    /// processing.
    /// </summary>
    public interface IBootstrapFormProcessor
    {
        /// <summary>
        /// Determines whether [is custom product form] [the specified form definition].
        /// </summary>
        /// <param name="formDefinition">The form definition.</param>
        /// <returns></returns>
        bool IsCustomProductForm([NotNull]FormDefinitionModel formDefinition);

        /// <summary>
        /// Gets the root entity.
        /// </summary>
        /// <param name="caseModel">The case model.</param>
        /// <param name="formModel">The form model.</param>
        /// <returns></returns>
        DataEntity GetRootEntity([NotNull]CaseModel caseModel, [NotNull]FormNavigationElementDrilldownModel formModel);

        /// <summary>
        /// Gets the root repeater for bootstrap form.
        /// </summary>
        /// <param name="caseModel">The case model.</param>
        /// <param name="parentEntity">The parent entity.</param>
        /// <param name="rulebase">The rulebase.</param>
        /// <param name="updatedContainer">The updated container.</param>
        /// <param name="entityDefinition">The entity definition.</param>
        /// <returns></returns>
        DataEntityContainer GetRootRepeaterForBootstrapForm([NotNull]CaseModel caseModel, [NotNull]DataEntity parentEntity,
            [NotNull]JalleTro.Engine.SyncResult rulebase, [NotNull]FormElementRepeatingContainer updatedContainer,
            [NotNull]ref EntityDefinitionModel entityDefinition);

        /// <summary>
        /// Processes the custom form elements.
        /// </summary>
        /// <param name="formDefinition">The form definition.</param>
        /// <param name="rulebase">The rulebase.</param>
        /// <param name="caseModel">The case model.</param>
        /// <param name="formModel">The form model.</param>
        /// <param name="oldFormElements">The old form elements.</param>
        /// <param name="navigationModel">The navigation model.</param>
        /// <param name="processQuestionAction">The process question action.</param>
        void ProcessCustomFormElements([NotNull]FormDefinitionModel formDefinition, [NotNull]SyncResult rulebase, [NotNull]CaseModel caseModel,
            [NotNull]FormNavigationElementModel formModel, [NotNull]IList<FormElementBase> oldFormElements,
            [NotNull]NavigationElementModel navigationModel,
            [NotNull]Action<int, FormElementQuestion, DataEntity> processQuestionAction);

        /// <summary>
        /// Pres the process form elements.
        /// </summary>
        /// <param name="formDefinition">The form definition.</param>
        /// <param name="rulebase">The rulebase.</param>
        /// <param name="caseModel">The case model.</param>
        /// <param name="formModel">The form model.</param>
        /// <param name="oldFormElements">The old form elements.</param>
        void PreProcessFormElements([NotNull]FormDefinitionModel formDefinition, [NotNull]SyncResult rulebase,
            [NotNull]CaseModel caseModel, [NotNull]FormNavigationElementModel formModel,
            [NotNull]IList<FormElementBase> oldFormElements);
    }
}
