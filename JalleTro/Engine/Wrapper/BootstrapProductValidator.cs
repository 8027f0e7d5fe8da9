/*
 * Checks a case's bootstrap data against the product definitions in the rulebase and throws on the
 * first mismatch. Validate goes through each life in the case's data model and passes that life's
 * "product" container to ValidateProductAndLifeRole. For every product instance, that method looks
 * up the product definition by the "type" attribute and then the life definition by "LifeRole". It
 * then checks each "benefit" instance against that life's benefits. A missing product definition
 * raises MalformedRulebaseException "008"; a disallowed life role or benefit raises
 * MalformedBootstrapException "020" or "019". Returning normally means validation passed.
 */
using System.Linq;
using Common.Core;
using JalleTro.Exceptions;
using JalleTro.Engine;

namespace JalleTro.Engine.Wrapper
{
    public class BootstrapProductValidator : IBootstrapProductValidator
    {
        /// <summary>
        /// Lives and products are checked in data-model order, so the exception reports the first
        /// failing product of the first failing life.
        /// </summary>
        public void Validate(CaseModel caseModel, SyncResult rulebase)
        {
            var lives = caseModel.DataModel.GetLives();

            foreach (DataEntity lifeElement in lives)
            {
                DataEntityContainer products = lifeElement.GetEntityWithName("product") as DataEntityContainer;

                ValidateProductAndLifeRole(products, rulebase);
            }
        }

        private void ValidateProductAndLifeRole(DataEntityContainer products, SyncResult rulebase)
        {
            foreach (DataEntity product in products.RepeatingInstances)
            {
                // Single throws InvalidOperationException when a product has no "type" attribute
                // or has more than one. SingleOrDefault below returns null when no definition
                // matches, but still throws if two definitions share a reference UUID.
                string productType = (string)product.Attributes.Single(a => a.Name.EqualsInsensitive("type")).Value;
                ProductDefinitionModel productDefinition = rulebase.Products.SingleOrDefault(p => p.ReferenceDataUuid.EqualsInsensitive(productType));

                if (productDefinition == null)
                {
                    // An unknown product type is reported as a rulebase error, whereas an unknown
                    // life role or benefit is reported as a bootstrap error.
                    throw new MalformedRulebaseException("008", $"Product validation failed: don't have product definition for product type '{productType}'") { Parameters = new[] { productType } };
                }

                string lifeRole = (string)product.Attributes.Single(a => a.Name.EqualsInsensitive("LifeRole")).Value;
                ProductLifeDefinitionModel productLife = productDefinition.Life.SingleOrDefault(l => l.ReferenceDataUuid.EqualsInsensitive(lifeRole));

                if (productLife == null)
                {
                    throw new MalformedBootstrapException("020",
                        $"Product validation failed: cannot have life role '{lifeRole}' for product type '{productType}'") { Parameters = new[] { lifeRole, productType } };
                }

                DataEntityContainer benefitContainer = product.GetEntityWithName("benefit") as DataEntityContainer;

                foreach (DataEntity benefit in benefitContainer.RepeatingInstances)
                {
                    ValidateBenefitsForLifeRoleAndProduct(productLife, benefit, lifeRole, productType);
                }
            }
        }

        private void ValidateBenefitsForLifeRoleAndProduct(ProductLifeDefinitionModel productLife, DataEntity benefit, string lifeRole, string productType)
        {
            string benefitType = (string)benefit.Attributes.Single(a => a.Name.EqualsInsensitive("type")).Value;
            BenefitDefinitionModel benefitDefinition = productLife.Benefits.SingleOrDefault(b => b.ReferenceDataUuid.EqualsInsensitive(benefitType));

            if (benefitDefinition == null)
            {
                throw new MalformedBootstrapException("019",
                    $"Product validation failed: cannot have benefit type '{benefitType}' for life role '{lifeRole}' and product type '{productType}'")
                { Parameters = new[] { benefitType, lifeRole, productType } };
            }
        }
    }
}
