/*
 * Contract for evaluating rule conditions. EvaluateCondition and
 * EvaluateDDLActivationRuleWithCondition take no rulebase or case, so they rely on state in the
 * implementation, which the setter methods supply.
 */
using System.Collections.Generic;
using JalleTro.Engine;

namespace JalleTro.Engine.Wrapper
{
	public interface IConditionEvaluator
	{
	    /// <summary>
	    /// locatorContext is typed object and defaults to null.
	    /// </summary>
	    bool EvaluateCondition(ConditionalObjectModel condition, object locatorContext = null);
        /// <summary>
        /// questionUuid is an out parameter, so every implementation must assign it before
        /// returning, whether the result is true or false.
        /// </summary>
        bool EvaluateDDLActivationRuleWithCondition(DisclosureDependencyLinkModel ddl, out string questionUuid);
        bool EvaluateBenefitConditions( IList<BenefitConditionModel> conditions, Interface.IRulebaseSyncResult rulebaseSyncResult);
		bool EvaluateVulnerabilityLinksForClassifier(string classifierTypeUuid, Interface.IRulebaseSyncResult rulebaseSyncResult);
        void SetCurrentRulebaseAndCase(Interface.IRulebaseSyncResult rulebase, Interface.ICaseModel caseModel, int lifeIndex);
        void SetContextEntity(DataEntity contextEntity);
        void SetContextByLocator(string locator);
	}
}
