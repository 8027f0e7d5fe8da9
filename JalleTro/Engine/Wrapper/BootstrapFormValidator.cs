/*
 * Checks a bootstrap case against the rulebase's bootstrap forms and throws on the first mismatch.
 * Validate walks the data model from the top down: the case section against the case entity, then
 * for each life the life section, that life's product entities and each product's benefit
 * entities. At each repeating level it also checks the instance count against the section's
 * properties. Questions are checked recursively through nested sections, and a question is
 * required only when it is not optional, its condition holds and every enclosing section is
 * mandatory. The condition evaluator holds state, so its rulebase, case and life index are set
 * before the sections that depend on them are evaluated.
 */
using System.Collections.Generic;
using System.Linq;

using Common.Core;
using JalleTro.Exceptions;
using JalleTro.Engine.Interface;

namespace JalleTro.Engine.Wrapper
{
    public class BootstrapFormValidator : IBootstrapFormValidator
    {
        private readonly IDefinitionPropertiesValidator propertyValidator;
        private readonly IConditionEvaluator conditionEvaluator;
        private readonly IDataModelLocator dataLocator;

        public BootstrapFormValidator(IDefinitionPropertiesValidator propertyValidator,
            IConditionEvaluator conditionEvaluator, IDataModelLocator dataLocator)
        {
            this.dataLocator = dataLocator;
            this.conditionEvaluator = conditionEvaluator;
            this.propertyValidator = propertyValidator;
        }

        /// <summary>
        /// Order matters here. User messages are set before any property check, because range
        /// validation reports through the same message resolver. The evaluator is pointed at life
        /// index 0 for the case section, then at each life's index before that life's subtree. The
        /// benefit section is looked up inside the product form rather than as a form of its own.
        /// </summary>
        public void Validate(CaseModel caseModel, SyncResult rulebase)
        {
            propertyValidator.SetUserMessages(rulebase, caseModel.Language);

            // GetFormForName throws when a form is missing, so a missing case, life or product
            // form stops validation before any data is checked.
            SectionDefinitionModel caseSection = GetFormForName("case", rulebase);
            SectionDefinitionModel lifeSection = GetFormForName("life", rulebase);
            SectionDefinitionModel productSection = GetFormForName("product", rulebase);
            // Searched depth-first inside the product form's main section.
            SectionDefinitionModel benefitSection = FindInnerSectionNamed("benefit", productSection);

            conditionEvaluator.SetCurrentRulebaseAndCase(rulebase, caseModel, 0);

            ValidateSection(caseSection, caseModel.DataModel, caseModel, 0);

            // Only the lives of the case model count for the life instance limits.
            ValidateRepeatingSectionProperties(lifeSection, caseModel.DataModel.GetLives().Count());
            foreach (var life in caseModel.DataModel.GetLives())
            {
                // The life's index stays the evaluator context for all of this life's products and
                // benefits, because they are validated inside this iteration.
                int lifeIndex = life.RepeatableIndex.Value;
                conditionEvaluator.SetCurrentRulebaseAndCase(rulebase, caseModel, lifeIndex);

                ValidateSection(lifeSection, life, caseModel, lifeIndex);

                var products = life.GetContainerEntities("product");

                ValidateRepeatingSectionProperties(productSection, products.Count);
                foreach (var productEntity in products)
                {
                    // Products are validated as mandatory with the benefit subsection skipped,
                    // since benefit questions must be checked against each benefit entity below
                    // and not against the product.
                    ValidateSection(productSection, productEntity, caseModel, lifeIndex, true, "benefit");

                    var benefits = productEntity.GetContainerEntities("benefit");

                    ValidateRepeatingSectionProperties(benefitSection, benefits.Count);
                    foreach (var benefitEntity in benefits)
                    {
                        ValidateSection(benefitSection, benefitEntity, caseModel, lifeIndex);
                    }
                }
            }
        }

        /// <summary>
        /// Builds the dotted base locator from the first entityIndex + 1 elements, with the last of
        /// them reduced by LocatorUtils.GetElementBeforeRepeater. It then checks that the repeating
        /// indexes seen for that locator start at 0 and that each later one either repeats the last
        /// index or goes up by one. Example: indexes 0, 0, 1, 2 pass; a first index of 1 throws,
        /// and 0 followed by 2 throws. The caller owns the watcher dictionary, which keeps the last
        /// index per base locator across calls.
        /// </summary>
        public void ValidateLocatorIndex(string[] locatorList, int entityIndex, int repeatingIndex, IDictionary<string, int> locatorIndexWatcher)
        {
            string baseLocator = null;
            // The bound is inclusive, so entityIndex must be below the length of locatorList.
            for (int i = 0; i <= entityIndex; i++)
            {
                string currentLocator = (i == entityIndex) ? LocatorUtils.GetElementBeforeRepeater(locatorList[i]) : locatorList[i];
                // The first element starts the locator and later ones are joined with dots, so the
                // elements a, b and c give "a.b.c".
                baseLocator = string.IsNullOrEmpty(baseLocator) ? currentLocator : $"{baseLocator}.{currentLocator}";
            }

            if (locatorIndexWatcher.ContainsKey(baseLocator))
            {
                // The same index again or the next index is accepted; any other jump throws.
                if (repeatingIndex != locatorIndexWatcher[baseLocator] && repeatingIndex != locatorIndexWatcher[baseLocator] + 1)
                    throw new MalformedBootstrapException($"Repeating instances enumeration should be sequential! Please check locator {baseLocator} – skipping index {locatorIndexWatcher[baseLocator]} to index {repeatingIndex}");

                locatorIndexWatcher[baseLocator] = repeatingIndex;
            }
            else
            {
                if (repeatingIndex != 0)
                    throw new MalformedBootstrapException($"Repeating instances enumeration should start from '0'! Please check locator {baseLocator} starting from {repeatingIndex}");

                locatorIndexWatcher.Add(baseLocator, repeatingIndex);
            }
        }

        /// <summary>
        /// Form names are matched case-insensitively. SingleOrDefault also throws when two forms
        /// share a name, and a missing form raises MissingRuleBaseItemException with the form name
        /// as its parameter.
        /// </summary>
        private SectionDefinitionModel GetFormForName(string formName, SyncResult rulebase)
        {
            FormDefinitionModel formDefinition = rulebase.BootstrapForms.SingleOrDefault(f => f.Name.EqualsInsensitive(formName));
            if (formDefinition == null)
                throw new MissingRuleBaseItemException("007", $"Missing bootstrap form for: {formName}") { Parameters = new string[] { formName } };
            return formDefinition.MainSection;
        }

        /// <returns>SectionDefinitionModel or null</returns>
        private SectionDefinitionModel FindInnerSectionNamed(string formName, SectionDefinitionModel section)
        {
            // Depth-first in child order: a child section's own name is tested before its
            // descendants, the first match wins, and children that are not sections are skipped.
            foreach (FormElementDefinitionModel child in section.ChildDefinitions)
            {
                var childSection = child as SectionDefinitionModel;
                if (childSection != null)
                {
                    if (childSection.Name.EqualsInsensitive(formName))
                        return childSection;

                    var innerMatch = FindInnerSectionNamed(formName, childSection);
                    if (innerMatch != null)
                        return innerMatch;
                }
            }
            // Null when nothing matches, including when the section has no children.
            return null;
        }

        /// <summary>
        /// Questions are checked against the entity passed in, and nested sections recurse with
        /// that same entity, so nesting in the form never moves to another entity. The section
        /// named by ignoreChildSection is skipped at every depth, not only among direct children.
        /// </summary>
        private void ValidateSection(SectionDefinitionModel section, DataEntity entity, CaseModel caseModel, int lifeIndex, bool isMandatorySection = true, string ignoreChildSection = null)
        {
            foreach (var child in section.ChildDefinitions)
            {
                var question = child as QuestionDefinitionModel;
                if (question != null)
                {
                    ValidateFormQuestionOnEntity(question, entity, isMandatorySection);
                }

                var childSection = child as SectionDefinitionModel;
                if (childSection != null)
                {
                    // The name comparison is case-insensitive, and a null or empty
                    // ignoreChildSection skips nothing.
                    if (string.IsNullOrEmpty(ignoreChildSection) || !childSection.Name.EqualsInsensitive(ignoreChildSection))
                    {
                        // A section counts as mandatory only when its parent is mandatory and its
                        // own condition holds.
                        bool isCurrentSectionMandatory = isMandatorySection && IsConditionMandatory(childSection.ConditionalObject, entity);
                        ValidateSection(childSection, entity, caseModel, lifeIndex, isCurrentSectionMandatory, ignoreChildSection);
                    }
                }
            }
        }

        /// <summary>
        /// The attribute is looked up by definition uuid on the entity and then on its child
        /// elements. A missing attribute throws only when the question is mandatory; otherwise a
        /// null attribute goes on to the property validator, which returns without checking.
        /// </summary>
        private void ValidateFormQuestionOnEntity(QuestionDefinitionModel question, DataEntity entity, bool isQuestionSectionMandatory)
        {
            DataAttribute attribute = GetEntityAttributeWithUuid(entity, question.AttributeDefinitionUuid);

            // Example: a non-optional question whose condition is true, inside a section that is
            // not mandatory, is still not required.
            bool isMandatoryQuestion = !question.Optional && IsConditionMandatory(question.ConditionalObject, entity) && isQuestionSectionMandatory;
            if (attribute == null && isMandatoryQuestion)
            {
                throw new MalformedBootstrapException($"Mandatory attribute not found in bootstrap: {entity.Name}.{question.Name}");
            }

            propertyValidator.ValidateValueWithPropertyList(attribute, question.Properties, dataLocator);
        }

        /// <summary>
        /// The count is wrapped as an integer attribute so the normal property checks, such as
        /// minimum and maximum instance counts, apply to it. Example: zero products against a
        /// minimum instance count of 1 throws. When the section has no properties of its own, those
        /// of its first child are used.
        /// </summary>
        private void ValidateRepeatingSectionProperties(SectionDefinitionModel section, int repeaterCount)
        {
            var propertyList = section.Properties != null && section.Properties.Any() ? section.Properties :section.ChildDefinitions.FirstOrDefault().Properties;

            propertyValidator.ValidateValueWithPropertyList(new DataAttribute { Value = repeaterCount, DataType = AttributeDataType.Integer }, propertyList, dataLocator);
        }

        /// <summary>
        /// The entity's own attributes are searched first, and only when it is a DataEntity; then
        /// each child element is searched depth-first and the first hit is returned.
        /// SingleOrDefault throws if one entity holds two attributes with the same uuid.
        /// </summary>
        private DataAttribute GetEntityAttributeWithUuid(DataEntityBase entity, string attributeUuid)
        {
            var innerDatamodelElement = entity as DataEntity;
            DataAttribute attribute = (innerDatamodelElement == null) ? null : innerDatamodelElement.Attributes.SingleOrDefault(a => a.DefinitionUuid.EqualsInsensitive(attributeUuid));
            var childList = entity.GetChildElements();

            if (attribute == null && childList != null)
            {
                foreach (var childEntity in childList)
                {
                    attribute = GetEntityAttributeWithUuid(childEntity, attributeUuid);
                    if (attribute != null)
                        return attribute;
                }
            }
            return attribute;
        }

        /// <summary>
        /// Evaluated in whatever rulebase, case and life index context was last set through
        /// SetCurrentRulebaseAndCase in Validate.
        /// </summary>
        private bool IsConditionMandatory(ConditionalObjectModel condition, DataEntity context)
        {
            return conditionEvaluator.EvaluateCondition(condition, context);
        }
    }
}
