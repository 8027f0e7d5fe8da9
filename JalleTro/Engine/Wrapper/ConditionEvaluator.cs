namespace JalleTro.Engine.Wrapper
{
    #region Using

    using System;
    using System.Collections.Generic;
    using System.Linq;

    using JalleTro.Engine.Evaluator;
    using JalleTro.Engine.Interface;

    #endregion

    /// <summary>
    /// Evaluates configured conditions against the current case data through the rule evaluator's
    /// data model locator. Call SetCurrentRulebaseAndCase first, because every lookup reads through
    /// that locator.
    /// </summary>
    public class ConditionEvaluator : IConditionEvaluator
    {
        private readonly IRuleEvaluator ruleEvaluator;

        public ConditionEvaluator(IRuleEvaluator ruleEvaluator)
        {
            this.ruleEvaluator = ruleEvaluator;
        }

        /// <summary>
        /// Sets the current rulebase and case. Call this BEFORE calling EvaluateCondition.
        /// </summary>
        /// <param name="rulebase">Rulebase to be set</param>
        /// <param name="caseModel">Case to be set</param>
        /// <param name="lifeIndex">Index of the life within the case</param>
        public void SetCurrentRulebaseAndCase(IRulebaseSyncResult rulebase, ICaseModel caseModel, int lifeIndex)
        {
            this.ruleEvaluator.DataModelLocator.SetCurrentRulebaseAndCase(rulebase, caseModel, lifeIndex);
        }

        public void SetContextEntity(DataEntity contextEntity)
        {
            this.ruleEvaluator.DataModelLocator.SetCurrentContextEntity(contextEntity);
        }

        public void SetContextByLocator(string locator)
        {
            this.ruleEvaluator.DataModelLocator.SetCurrentContextEntityByLocator(locator);
        }

        /// <summary>
        /// Evaluates whether a condition with associated attributes is true or not.
        /// </summary>
        /// <param name="condition">Condition definition containing the condition. If no condition is present function returns true.</param>
        /// <param name="locatorContext">Default context to use for all locators in condition</param>
        /// <returns>Returns true if the condition is true.</returns>
        public bool EvaluateCondition(ConditionalObjectModel condition, object locatorContext = null)
        {
            // return true if there is no condition at all
            if (condition == null || !condition.hasConditions())
            {
                // A missing condition, or one without conditions, counts as met.
                return true;
            }

            // set the initial context entity if any
            DataEntity dataEntity = locatorContext as DataEntity;
            if (dataEntity != null)
            {
                // The context is set before any group is evaluated, because attribute reads in the
                // rows resolve against it.
                this.ruleEvaluator.DataModelLocator.SetCurrentContextEntity(dataEntity);
            }
            else
            {
                // Anything that is not a DataEntity is treated as a locator string. A non-string
                // value, or no value at all, passes null.
                this.ruleEvaluator.DataModelLocator.SetCurrentContextEntityByLocator(locatorContext as string);
            }

            // evaluate all condition groups (OR'ed)
            foreach (ConditionGroupModel conditionGroup in condition.ConditionGroups)
            {
                // Groups are ORed, so evaluation stops at the first true group.
                if (this.CalculateConditionForGroup(conditionGroup))
                {
                    return true;
                }
            }

            return false;
        }


        /// <summary>
        /// Evaluates whether any of DDLs given in ddl input are activated. By Rule base editor 
        /// multiple DDLs can exist for same activation attribute. we need to evalue all DDLs
        /// for an activation attribute and find if any of them is valid DDL.
        /// </summary>
        /// <param name="ddl">DDL to be evaluated</param>
        /// <param name="questionUuid">The valid question UUID returned back</param>
        /// <returns>True if any of DDLs is activated</returns>
        public bool EvaluateDDLActivationRuleWithCondition(DisclosureDependencyLinkModel ddl, out string questionUuid)
        {
            IEnumerable<DataAttribute> dataAttributes = this.ruleEvaluator.DataModelLocator
                .ReadAttributesByUuid(ddl.ActivationAttributeUuid).OfType<DataAttribute>();

            // This is evaluated even when the activation value does not match. EvaluateCondition
            // also resets the locator context, passing null because no locatorContext is given.
            bool ddlConditions = this.EvaluateCondition(ddl.ConditionalObject);

            // Check for attribute value
            bool ddlActivationRule = false;

            // This stays the first attribute's question when no value matches the activation
            // value. It is null when there are no attributes or sources.
            questionUuid = dataAttributes?.FirstOrDefault()?.Sources?.FirstOrDefault()?.QuestionUuid;

            // ret is tested for each attr. When any value matches, questionUuid ends up as
            // the first source of the last matching attribute.
            foreach (var attr in dataAttributes)
            {
                // create a list of cs attributes
                bool ret = this.ruleEvaluator.Eq(attr?.Value, ddl.ActivationValue);

                // hot fix for remote DDL
                if (ret)
                {
                    questionUuid = attr?.Sources?.FirstOrDefault()?.QuestionUuid;
                }

                ddlActivationRule = ddlActivationRule || ret;
            }

            return ddlActivationRule && ddlConditions;
        }

        /// <summary>
        /// Evaluates whether any of benefit conditions are activated. By Rule base editor 
        /// multiple BenefitConditions can exist for same benefit. we need to evaluate all BenefitConditions
        /// for a benefit and find if any of them is valid BenefitCondition.
        /// </summary>
        /// <param name="conditions">Benefit Conditions to be evaluated</param>
        /// <returns>True if any of Benefit Conditions is activated</returns>
        public bool EvaluateBenefitConditions(IList<BenefitConditionModel> conditions, IRulebaseSyncResult rulebaseSyncResult)
        {
            // return true if there is no condition at all
            if (conditions == null || !conditions.Any())
            {
                return true;
            }

            DataEntityContainer productEntity = this.GetCurrentProductEntityContainer();

            // The cast requires the rulebase to be a SyncResult; any other implementation throws
            // InvalidCastException.
            var benefitUuids = ((SyncResult)rulebaseSyncResult).GetBenefitDefinitionsByProducts(productEntity).Select(b => b.Uuid).ToList();

            // Only conditions whose benefit belongs to the current product are evaluated below.
            // UUIDs are compared ignoring case.
            IEnumerable<BenefitConditionModel> conditionsByProductBenefits = conditions.Where(c => benefitUuids.Any(b => b.Equals(c.BenefitUuid, StringComparison.OrdinalIgnoreCase)));
            var coveredBenefits = conditions.Select(c => c.BenefitUuid).Distinct();

            // If any benefit of the current product has no condition of its own, the result is
            // true and no condition is evaluated.
            if (benefitUuids.Any(b => !coveredBenefits.Any(b2 => b2.Equals(b, StringComparison.OrdinalIgnoreCase))))
            {
                return true; // no need to check condition - a benefit of this product has no condition attached
            }

            bool ret = false;

            foreach (BenefitConditionModel condition in conditionsByProductBenefits)
            {
                bool groupResult = true;

                foreach (ConditionalObjectModel conditionalObject in condition.Conditions)
                {
                    // All conditional objects of one benefit condition are ANDed, and separate
                    // benefit conditions are ORed. A benefit condition with an empty Conditions
                    // list counts as true.
                    groupResult = groupResult && this.EvaluateCondition(conditionalObject);
                }

                ret = ret || groupResult;
            }

            return ret;
        }

        public bool EvaluateVulnerabilityLinksForClassifier(string classifierTypeUuid, IRulebaseSyncResult rulebaseSyncResult)
        {
            var rulebaseResult = (SyncResult)rulebaseSyncResult;

            //entitydef in rulebase: autocase1.insured1.life1.product1, need to find product1
            DataEntityContainer productEntity = this.GetCurrentProductEntityContainer();

            IList<BenefitDefinitionModel> benefitDefinitionModels = rulebaseResult.GetBenefitDefinitionsByProducts(productEntity);
            var vulnerabilities = benefitDefinitionModels.SelectMany(b => b.Vulnerabilities).Where(v => string.Equals(v.RiskArea.Uuid, classifierTypeUuid, StringComparison.OrdinalIgnoreCase)).ToList();

            // When nothing matches by risk area UUID, this falls back to matching the risk area
            // name against the entity definition that carries this classifier type.
            // SingleOrDefault throws if more than one definition carries it.
            if (!vulnerabilities.Any() && !string.IsNullOrEmpty(classifierTypeUuid))
            {
                var rulebaseEntityDef = rulebaseResult.GetRootDataModel().EntityDefinitions.SingleOrDefault(e => string.Equals(e.ClassifierTypeUuid, classifierTypeUuid, StringComparison.OrdinalIgnoreCase));
                string nameForClassfier = rulebaseEntityDef?.Name;

                vulnerabilities = benefitDefinitionModels.SelectMany(b => b.Vulnerabilities).Where(v => string.Equals(v.RiskArea.Name, nameForClassfier, StringComparison.OrdinalIgnoreCase)).ToList();
            }

            // With no matching vulnerability the result is false. Otherwise every matching
            // vulnerability's condition must hold.
            return vulnerabilities.Any() && vulnerabilities.All(v => this.EvaluateCondition(v.ConditionalObject));
        }


        private DataEntityContainer GetCurrentProductEntityContainer()
        {
            var currentLifeEntityContainer = this.ruleEvaluator.DataModelLocator.GetCurrentLifeEntity() as DataEntity;
            // The current life must be a DataEntity, and its child named "product" supplies the
            // benefits. A missing life throws at this call.
            return currentLifeEntityContainer.GetEntityWithName("product") as DataEntityContainer;
        }

        /// <summary>
        /// Combines the results of all condition rows of the condition group
        /// with the group's operator (logical AND or OR).
        /// </summary>
        /// <param name="conditionGroup">Condition group containing all conditions</param>
        /// <returns>Returns true if the condition group is true.</returns>
        private bool CalculateConditionForGroup(ConditionGroupModel conditionGroup)
        {
            var isAnd = conditionGroup.Operator == ConditionGroupOperator.And;

            // condition rows are combined with a logical AND or OR operation
            bool retValue = isAnd;

            foreach (ConditionRowModel currentConditionRow in conditionGroup.Conditions)
            {
                bool currentConditionRowValue = this.CalculateConditionRow(currentConditionRow);

                // The seed decides the result for an empty group: an AND group with no rows is
                // true, an OR group with no rows is false. Every row is evaluated, with no
                // short-circuit across rows.
                retValue = isAnd ? retValue && currentConditionRowValue : retValue || currentConditionRowValue;
            }

            return retValue;
        }

        private bool CalculateConditionRow(ConditionRowModel conditionRow)
        {
            // read CAMS data for attribute that should be validated
            IList<object> values = this.ruleEvaluator.DataModelLocator.ReadAttributeValueListByUuid(conditionRow.AttributeDefinitionUuid);

            // These operators skip the early false below, so an empty value list still reaches the
            // switch. There NotAnyOf returns the negation of AnyMemberOf on an empty list, and the
            // Any-based operators return false.
            List<ConditionOperator> operatorsWhichDoesntNeedValues = new List<ConditionOperator> { ConditionOperator.NotEqual, ConditionOperator.NotInRange, ConditionOperator.NotAnyOf, ConditionOperator.AllOf, ConditionOperator.AnyOf };

            // condition is not met if attribute has no value assigned
            if (!values.Any() && !operatorsWhichDoesntNeedValues.Contains(conditionRow.Operator))
            {
                // A row on an attribute with no value is not met for any operator outside the list
                // above.
                return false;
            }

            // individual conditionRow consists of any number of conditions which are OR'ed

            switch (conditionRow.Operator)
            {
                default:
                    // An unrecognised operator never satisfies the row.
                    return false;

                // currentValue == conditionValue
                case ConditionOperator.Equal:
                    // Single throws unless the row has exactly one condition definition. The same
                    // applies to every comparison and range case below.
                    return values.Any(a => this.ruleEvaluator.Eq(a, conditionRow.ConditionDefinitions.Single().Value));

                // currentValue != conditionValue
                case ConditionOperator.NotEqual:
                    // This is true if at least one value differs, even when another value is
                    // equal.
                    return values.Any(a => this.ruleEvaluator.NotEq(a, conditionRow.ConditionDefinitions.Single().Value));

                // currentValue > conditionValue
                case ConditionOperator.GreaterThan:
                    return values.Any(a => this.ruleEvaluator.Gt(a, conditionRow.ConditionDefinitions.Single().Value));

                // currentValue < conditionValue
                case ConditionOperator.LessThan:
                    return values.Any(a => this.ruleEvaluator.Lt(a, conditionRow.ConditionDefinitions.Single().Value));

                // currentValue <= conditionValue
                case ConditionOperator.LowerThanOrEqual:
                    return values.Any(a => this.ruleEvaluator.Le(a, conditionRow.ConditionDefinitions.Single().Value));

                // currentValue >= conditionValue
                case ConditionOperator.GreaterThanOrEqual:
                    return values.Any(a => this.ruleEvaluator.Ge(a, conditionRow.ConditionDefinitions.Single().Value));

                // lowerBound <= currentValue <= upperBound
                case ConditionOperator.InRange:
                    return values.Any(a => this.ruleEvaluator.InRange(a, conditionRow.ConditionDefinitions.Single().Range));

                // NOT lowerBound <= currentValue <= upperBound
                case ConditionOperator.NotInRange:
                    // This is true if at least one value lies outside the range, not only when all
                    // of them do.
                    return values.Any(a => !this.ruleEvaluator.InRange(a, conditionRow.ConditionDefinitions.Single().Range));

                // currentValue ANY IN conditionValue
                case ConditionOperator.AnyOf:
                    // Membership operators compare the whole value list with all definition values
                    // at once.
                    return this.ruleEvaluator.AnyMemberOf(values, conditionRow.ConditionDefinitions.Select(d => d.Value).ToList());

                // currentValue ALL IN conditionValue
                case ConditionOperator.AllOf:
                    return this.ruleEvaluator.AllMemberOf(values, conditionRow.ConditionDefinitions.Select(d => d.Value).ToList());

                // currentValue NOT ANY IN conditionValue
                case ConditionOperator.NotAnyOf:
                    return !this.ruleEvaluator.AnyMemberOf(values, conditionRow.ConditionDefinitions.Select(d => d.Value).ToList());
            }
        }
    }
}
