using JalleTro.Engine.Interface;
using JalleTro.Engine.Utils;

namespace JalleTro.Engine.Wrapper
{
    /// <summary>
    /// Application Form builder.
    /// </summary>
    public interface IApplicationFormBuilder
    {
        /// <summary>
        /// Creates the form navigation for case.
        /// </summary>
        /// <param name="caseModel">The case model.</param>
        /// <param name="rulebaseSyncResult">The rulebase sync result.</param>
        /// <returns></returns>
        HostApplicationFormModel CreateFormNavigationForCase([NotNull]CaseModel caseModel, [NotNull]IRulebaseSyncResult rulebaseSyncResult);

        /// <summary>
        /// Gets the form definition for life.
        /// </summary>
        /// <param name="navigationUuid">The navigation uuid.</param>
        /// <param name="navigationIndex">Index of the navigation.</param>
        /// <param name="caseModel">The case model.</param>
        /// <param name="rulebaseSyncResult">The rulebase sync result.</param>
        /// <param name="lifeIndex">Index of the life.</param>
        /// <returns></returns>
        NavigationModel GetFormDefinitionForLife([NotNull]string navigationUuid, int? navigationIndex,
            [NotNull]CaseModel caseModel, [NotNull]IRulebaseSyncResult rulebaseSyncResult, int lifeIndex);

        /// <summary>
        /// Gets the inline section definition for life.
        /// </summary>
        /// <param name="activatedDDF">The activated DDF.</param>
        /// <param name="caseModel">The case model.</param>
        /// <param name="rulebaseSyncResult">The rulebase sync result.</param>
        /// <param name="lifeIndex">Index of the life.</param>
        /// <returns></returns>
        HostSectionDefinition GetInlineSectionDefinitionForLife([NotNull]FormNavigationElementDrilldownModel activatedDDF,
            [NotNull]CaseModel caseModel,
            [NotNull]IRulebaseSyncResult rulebaseSyncResult, int lifeIndex);

        /// <summary>
        /// Updates the form title.
        /// </summary>
        /// <param name="activatedDDF">The activated DDF.</param>
        /// <param name="caseModel">The case model.</param>
        /// <param name="lifeIndex">Index of the life.</param>
        /// <param name="rulebaseSyncResult">The rulebase sync result.</param>
        void UpdateFormTitle([NotNull]FormNavigationElementDrilldownModel activatedDDF, [NotNull]CaseModel caseModel,
            int lifeIndex, [NotNull]IRulebaseSyncResult rulebaseSyncResult);

        /// <summary>
        /// Gets the reference data of the question or data selector at the locator.
        /// </summary>
        /// <param name="questionLocator">The question locator.</param>
        /// <param name="navigationUuid">The navigation uuid.</param>
        /// <param name="caseModel">The case model.</param>
        /// <param name="lifeIndex">Index of the life.</param>
        /// <param name="rulebaseSyncResult">The rulebase sync result.</param>
        /// <returns></returns>
        HostReferenceDataModel GetReferenceDataForLocator([NotNull]string questionLocator, string navigationUuid,
            [NotNull]CaseModel caseModel, int lifeIndex, [NotNull]IRulebaseSyncResult rulebaseSyncResult);

        /// <summary>
        /// Gets the entity behind an option of a data selector, as last listed for that selector by
        /// GetReferenceDataForLocator; null for an option not listed there.
        /// </summary>
        /// <param name="answer">The chosen option.</param>
        /// <param name="reuseDefinition">The data selector definition.</param>
        /// <returns></returns>
        ReferenceDataBuilder.ReuseEntityHolder GetEntityHolderForReuse(string answer, [NotNull]ReusableDataSelectorModel reuseDefinition);
    }
}
