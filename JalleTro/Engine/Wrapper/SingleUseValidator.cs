/*
 * Rejects an answer that picks a single-use reference already chosen under the same parent entity.
 * Only ValidateWithLifeAndRulebase does work; the other two checks return null. Each reference in
 * the answer goes through IsValidForSingleUse, which accepts the holding entity's own current
 * value, then reads the same attribute's values under the parent through the shared locator. A
 * failure sets the question's error flag and message.
 */
using System.Collections.Generic;
using System.Linq;
using JalleTro.Engine.Interface;

namespace JalleTro.Engine.Wrapper
{
    public class SingleUseValidator : IDuplicateValidator
    {
        private readonly IDataModelLocator dataModelLocator;
        private readonly IUserMessagesResolver userMessagesResolver;

        public SingleUseValidator(IDataModelLocator dataModelLocator, IUserMessagesResolver userMessagesResolver)
        {
            this.dataModelLocator = dataModelLocator;
            this.userMessagesResolver = userMessagesResolver;
        }

        public DuplicateValidationModel ValidateWithLifeAndRulebase(ProcessQuestionModel model, CaseModel caseModel,
            int lifeIndex, IRulebaseSyncResult syncResult, string navigationUuid)
        {
            // Requires the concrete SyncResult; any other IRulebaseSyncResult implementation makes
            // this cast throw.
            var rulebase = (SyncResult) syncResult;
            var attributeDefinition = rulebase.GetAttributeByUuid(model.AttributeDefinitionUuid)!;

            // Attributes with no single-use values skip the check and return null.
            if (attributeDefinition?.SingleUseValues?.Any() != true)
            {
                return null;
            }

            // A multi-select answer such as "a;;b" splits into "a" and "b"; empty parts are
            // dropped.
            var referenceUuids = model.Answer?.Split(';').Where(a => !string.IsNullOrEmpty(a));

            // A null answer counts as valid; otherwise every reference must pass.
            var isAnswerValid = referenceUuids == null || referenceUuids.All(r =>
                IsValidForSingleUse(r, attributeDefinition, model.Locator, model.NavigationLocator, caseModel,
                    lifeIndex, rulebase, this.dataModelLocator));

            if (!isAnswerValid)
            {
                model.HasError = !isAnswerValid;
                model.ErrorText = this.userMessagesResolver.GetErrorMessageForSingleUse();
            }
            // Once the attribute has single-use values, an empty model is returned whether or not
            // an error was set.
            return new DuplicateValidationModel();
        }

        public DuplicateValidationModel ValidateVisibility(ProcessQuestionModel questionModel,
            ProcessQuestionModelVisibility visibilityModel, CaseModel caseModel, int lifeIndex, IRulebaseSyncResult syncResult, string navigationUuid)
        {
            return null;
        }

        public DuplicateValidationModel ValidateFormElement(ProcessQuestionModel processQuestion, string questionLocator,
            FormElementQuestion formElement, DataEntity rootEntity, FormDefinitionModel formDefinition, CaseModel caseModel, int lifeIndex, IRulebaseSyncResult syncResult)
        {
            return null;
        }

        public static bool IsValidForSingleUse(
            string referenceUuid,
            AttributeDefinitionModel attributeDefinition, 
            string questionLocator, 
            string navigationUuid, 
            CaseModel caseModel,
            int lifeIndex,
            SyncResult rulebase,
            IDataModelLocator dataModelLocator)
        {
            // References outside the single-use list are always allowed.
            if (!attributeDefinition.SingleUseValues.Contains(referenceUuid))
            {
                return true;
            }

            var currentLife = caseModel.DataModel.GetLife(lifeIndex);
            var formDefinitionModel = rulebase.GetFormDefinitionByUuid(navigationUuid);
            var dataEntity = CaseDataModelRootExtensions.GetRootDataEntity(questionLocator, navigationUuid, caseModel,
                lifeIndex, rulebase, formDefinitionModel);
            
            var attributeValue = dataEntity
                ?.Attributes
                .SingleOrDefault(a => a.DefinitionUuid.Equals(attributeDefinition.Uuid))?.Value;

            // A reference already held in this entity's own stored value is accepted, so an
            // unchanged answer passes; the match is a substring test.
            if (attributeValue != null && attributeValue.ToString().Contains(referenceUuid))
            {
                return true;
            }
            
            var container = CaseDataModelExtensions.GetContainerForEntity(currentLife, dataEntity);
            
            var parentEntity = CaseDataModelExtensions.GetParentEntityForEntity(container, currentLife, questionLocator);

            // The locator is shared state: its context is moved to the parent entity before
            // reading the attribute's values from there.
            dataModelLocator.SetCurrentContextEntity(parentEntity);
            var values = (IList<object>) dataModelLocator.ReadAttributeValueListByUuid(attributeDefinition.Uuid);

            // Invalid if any non-null value under the parent contains the reference as a
            // substring.
            return !values.Any(v => v != null && v.ToString().Contains(referenceUuid));
        }
    }
}
