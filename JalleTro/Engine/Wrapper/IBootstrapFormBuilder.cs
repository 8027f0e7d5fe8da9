using JalleTro.Engine.Interface;
using JalleTro.Engine.Utils;

namespace JalleTro.Engine.Wrapper
{
    /// <summary>
    /// Interface for bootstrap form creation
    /// </summary>
    public interface IBootstrapFormBuilder
    {
        /// <summary>
        /// Creates the bootstrap form for case.
        /// </summary>
        /// <param name="caseModel">The case model.</param>
        /// <param name="rulebaseSyncResult">The rulebase sync result.</param>
        /// <param name="formBuilder">The form builder.</param>
        /// <returns></returns>
        HostApplicationFormModel CreateBootstrapFormForCase([NotNull]CaseModel caseModel, [NotNull]IRulebaseSyncResult rulebaseSyncResult, IApplicationFormBuilder formBuilder);

        /// <summary>
        /// Applies the form filters on NavigationModel!
        /// </summary>
        /// <param name="navigationModel">The navigation model.</param>
        /// <param name="caseModel">The case model.</param>
        /// <param name="rulebaseSyncResult">The rulebase sync result.</param>
        void ApplyFormFilters([NotNull]NavigationModel navigationModel, [NotNull]CaseModel caseModel,
            [NotNull]IRulebaseSyncResult rulebaseSyncResult);
    }
}
