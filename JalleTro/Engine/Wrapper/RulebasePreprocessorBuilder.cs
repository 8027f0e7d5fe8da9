/*
 * Adds two generated bootstrap forms to a rulebase sync result and checks that the sync result's
 * JSON parts parse. The new forms are a product-and-lives selection form and a popup form for a
 * product's details. PreprocessRulebaseBeforeSync works on a JSON-backed result. It deserializes
 * the bootstrap forms and data models and appends the new forms in serialized form.
 * AddBootstrapForms works on an already typed SyncResult and does nothing if either generated form
 * is present. Both take the "product" form, the "life" form and the "product" entity definition,
 * and pass them to the two Build methods. Those methods place question and section objects found
 * in the product form by recursive depth-first searches into the new forms.
 */
using System.Linq;
using Common.Core;
using JalleTro.Engine.Interface;
using JalleTro.Exceptions;
using Newtonsoft.Json;

namespace JalleTro.Engine.Wrapper
{
    public class RulebasePreprocessorBuilder : IRulebasePreprocessor
    {
      

        /// <summary>
        /// Each part is deserialized only to see whether it parses, and every result is discarded.
        /// A JsonException from any part becomes a MalformedRulebaseException with code "020" and
        /// the JSON message. Other exceptions pass through unchanged, including an
        /// InvalidCastException when syncResult is not a RulebaseSyncJsonModel.
        /// </summary>
        public void CheckRulebaseBeforeSync(IRulebaseSyncResult syncResult, IEngineSerializationService serializer)
        {
            try
            {
                var syncResultObject = (RulebaseSyncJsonModel)syncResult;

                serializer.DeserializeSyncResult<System.Collections.Generic.IList<ApplicationFormModel>>(
                    syncResultObject.ApplicationForms);
                serializer.DeserializeSyncResult<System.Collections.Generic.IList<FormDefinitionModel>>(
                    syncResultObject.BootstrapForms);
                serializer.DeserializeSyncResult<System.Collections.Generic.IList<FormDefinitionModel>>(
                    syncResultObject.BaseForms);
                serializer.DeserializeSyncResult<System.Collections.Generic.IList<DrillDownFormsDefinition>>(
                    syncResultObject.DrilldownForms);
                serializer.DeserializeSyncResult<System.Collections.Generic.IList<ProductDefinitionModel>>(
                    syncResultObject.Products);
                serializer.DeserializeSyncResult<System.Collections.Generic.IList<DataModel>>(
                    syncResultObject.DataModels);
                serializer.DeserializeSyncResult<System.Collections.Generic.IList<LanguageModel>>(
                    syncResultObject.Languages);
                serializer.DeserializeSyncResult<System.Collections.Generic.IList<ReferenceDataTypeModel>>(
                    syncResultObject.ReferenceData);
                serializer.DeserializeSyncResult<System.Collections.Generic.IList<LookupTableModel>>(
                    syncResultObject.LookupTables);
                serializer.DeserializeSyncResult<System.Collections.Generic.IList<DictionaryModel>>(
                    syncResultObject.Dictionary);

                // Properties is the only part that is skipped when null.
                if (syncResultObject.Properties != null)
                {
                    serializer.DeserializeSyncResult<System.Collections.Generic.IList<RulebasePropertyModel>>(
                        syncResultObject.Properties);
                }

                // UserMessages is parsed as a single ReferenceDataTypeModel, not as a list like
                // the other parts.
                serializer.DeserializeSyncResult<ReferenceDataTypeModel>(syncResultObject.UserMessages);
                
            }
            catch (JsonException jsonException)
            {
                // Only the message text is carried over, because the JsonException is not attached
                // as the inner exception.
                throw new MalformedRulebaseException("020", jsonException.Message);
            }
        }



        /// <summary>
        /// There is no check for forms that already exist here, so each call appends two more
        /// forms. The details form is appended before the product-life form, which is the reverse
        /// of the order in AddBootstrapForms.
        /// </summary>
        public void PreprocessRulebaseBeforeSync(IRulebaseSyncResult syncResult, IEngineSerializationService serializer)
        {
            // Cast
            var syncResultObject = (RulebaseSyncJsonModel)syncResult;

            // Deserialize the rulebase data
            var bootdstrapFormDefinitions =
                serializer.DeserializeSyncResult<System.Collections.Generic.IList<FormDefinitionModel>>(
                    syncResultObject.BootstrapForms);

            // Find product, life forms and Product definitions
            var productForm = bootdstrapFormDefinitions.Single(f => f.Name.EqualsInsensitive("product"));
            // Single throws when no bootstrap form, or more than one, has the case-insensitive
            // name "life"; the same applies to "product" just above.
            var lifeForm = bootdstrapFormDefinitions.Single(f => f.Name.EqualsInsensitive("life"));

            // Only the first data model is searched. First throws on an empty list, and Single
            // throws unless exactly one entity is named "product".
            var productEntityDefinition =
                serializer.DeserializeSyncResult<System.Collections.Generic.IList<DataModel>>(
                    syncResultObject.DataModels).First().EntityDefinitions.Single(e => e.Name.EqualsInsensitive("product"));

            // Build the new forms
            var productLifeForm = BuildProductLifeForm(productForm, lifeForm, productEntityDefinition);
            // BootstrapForms on the JSON model holds serialized entries, so each built form goes
            // through serializer.FromObject before it is added.
            var productLifeDetailsForm = BuildProductLifeDetailsForm(productForm, productEntityDefinition);

            // Put them on the rulebase
            syncResultObject.BootstrapForms.Add(serializer.FromObject(productLifeDetailsForm));
            syncResultObject.BootstrapForms.Add(serializer.FromObject(productLifeForm));
        }

        /// <summary>
        /// This is the typed counterpart of PreprocessRulebaseBeforeSync. The early return makes
        /// repeated calls harmless, because a second call finds "products_and_lives" or
        /// "product_for_life" and adds nothing.
        /// </summary>
        public void AddBootstrapForms(IRulebaseSyncResult syncResult)
        {
            var syncResultObject = (SyncResult) syncResult;

            if (syncResultObject.BootstrapForms.Any(f => f.Name.EqualsInsensitive("products_and_lives")
                || f.Name.EqualsInsensitive("product_for_life")))
            {
                return;
            }

            // Find product, life forms and Product definitions
            var productForm = syncResultObject.BootstrapForms.Single(f => f.Name.EqualsInsensitive("product"));
            var lifeForm = syncResultObject.BootstrapForms.Single(f => f.Name.EqualsInsensitive("life"));

            // The product entity is taken from the root data model rather than from the first
            // entry in a list.
            var productEntityDefinition = syncResultObject.GetRootDataModel().EntityDefinitions.Single(e => e.Name.EqualsInsensitive("product"));

            // construct the new forms
            var productLifeForm = BuildProductLifeForm(productForm, lifeForm, productEntityDefinition);
            var productLifeDetailsForm = BuildProductLifeDetailsForm(productForm, productEntityDefinition);

            // Add them to the rulebase
            syncResultObject.BootstrapForms.Add(productLifeForm);
            syncResultObject.BootstrapForms.Add(productLifeDetailsForm);
        }

        /// <summary>
        /// Builds form "products_and_lives" at index 4. Its main section holds a repeating
        /// "products_and_lives" section. That section holds the product type question and a nested
        /// repeating "lives" section, which holds the LifeRole question and the life selection
        /// question. The form's title and preamble are taken from the product form.
        /// </summary>
        private FormDefinitionModel BuildProductLifeForm(FormDefinitionModel productForm, FormDefinitionModel lifeForm,
            EntityDefinitionModel productEntityDefinition)
        {
            // Create the form
            var productLifeForm = CreateBootstrapFormWithNameAndIndex("products_and_lives", 4);
            productLifeForm.Title = productForm.Title;
            productLifeForm.Preamble = productForm.Preamble;

            // Create the life selection question
            // Question using life selection attribute (from coded rule, in library) to determine which life to edit.
            var lifeDropdownQuestionDefinition = new QuestionDefinitionModel()
            {
                Uuid = "lifeSelection",
                Name = "lifeSelection",
                AttributeDefinitionUuid = "LIFE_SELECTION_ATTRIBUTE",
                ElementType = FormElementDefinitionType.Question,
                DataType = FormElementDataType.Text,
                Optional = false,
                Title = lifeForm.Title,
                Index = 0
            };

            // Build the team
            var roleAttributeDefinition =
                productEntityDefinition.AttributeDefinitions.Single(a => a.Name.EqualsInsensitive("LifeRole"));
            // The result is null when no question in the product form refers to LifeRole, and that
            // null is then left out of the "lives" section.
            var roleQuestionDefinition = FindQuestionDefinitionForAttributeUuid(productForm.MainSection, roleAttributeDefinition.Uuid);

            // The Where filter drops the role question when no question was found for LifeRole.
            // When present, the role question comes before the life selection question.
            var lifeAndTeamSectionDefinition = new SectionDefinitionModel()
            {
                Name = "lives",
                Uuid = "lives",
                ElementType = FormElementDefinitionType.Section,
                Index = 1,
                Repeating = true,
                InLine = false,
                ChildDefinitions =
                    new System.Collections.Generic.List<FormElementDefinitionModel> {roleQuestionDefinition, lifeDropdownQuestionDefinition}.Where(d => d != null).ToList()
            };

            // Product type question
            var productTypeAttributeDefinition = productEntityDefinition.GetTypeAttributeDefinition();
            // When no question in the product form uses the type attribute, the result is null and
            // the Where below leaves it out. The section then holds only the "lives" section.
            var productTypeQuestionDefinition =
               FindQuestionDefinitionForAttributeUuid(productForm.MainSection, productTypeAttributeDefinition.Uuid);

            var productSectionDefinition = new SectionDefinitionModel()
            {
                Uuid = "products_and_lives",
                Name = "products_and_lives",
                ElementType = FormElementDefinitionType.Section,
                Index = 1,
                Repeating = true,
                InLine = false,
                ChildDefinitions = new System.Collections.Generic.List<FormElementDefinitionModel> { productTypeQuestionDefinition, lifeAndTeamSectionDefinition }.Where(d => d != null).ToList()
            };

            // The found questions are the same objects that sit in the product form, so they now
            // appear in both forms.
            productLifeForm.MainSection.ChildDefinitions.Add(productSectionDefinition);

            return productLifeForm;
        }

        /// <summary>
        /// Builds popup form "product_for_life" at index 5. It holds one question for each product
        /// attribute that has a question in the product form, in attribute order. Calculated
        /// attributes and those named "type" or "LifeRole" are left out. The "benefit" section
        /// follows last.
        /// </summary>
        private FormDefinitionModel BuildProductLifeDetailsForm(FormDefinitionModel productForm, EntityDefinitionModel productEntityDefinition)
        {
            const string EDITING_FORM_NAME = "product_for_life";
            var productLifeDetailsForm = CreateBootstrapFormWithNameAndIndex(EDITING_FORM_NAME, 5);
            // This replaces the Bootstrap type that CreateBootstrapFormWithNameAndIndex sets.
            productLifeDetailsForm.Type = FormDefinitionType.Popup;

            foreach (var attribute in productEntityDefinition.AttributeDefinitions)
            {
                // An attribute with a CalculationRule, or named "type" or "LifeRole" in any case,
                // is skipped.
                if (!(attribute.CalculationRule != null 
                    || attribute.Name.EqualsInsensitive("type") 
                    || attribute.Name.EqualsInsensitive("LifeRole")))
                {
                    var questionDefinition = FindQuestionDefinitionForAttributeUuid(productForm.MainSection, attribute.Uuid);

                    if (questionDefinition != null)
                    {
                        productLifeDetailsForm.MainSection.ChildDefinitions.Add(questionDefinition);
                    }
                }
            }

            // Add the benefits
            var benefitSection = FindSectionDefinitionForName(productForm.MainSection, "benefit");
            // If the product form has no section named "benefit", the search returns null and
            // nothing is added.
            if (benefitSection != null)
            {
                productLifeDetailsForm.MainSection.ChildDefinitions.Add(benefitSection);
            }

            return productLifeDetailsForm;
        }

        /// <summary>
        /// This is a depth-first, pre-order search that ignores non-section children. A child
        /// section's name is checked before its subtree is searched. For example, in children [A →
        /// [B "benefit"], C "benefit"], B is returned because A's subtree is searched before C. The
        /// search returns null when no section matches.
        /// </summary>
        private SectionDefinitionModel FindSectionDefinitionForName(SectionDefinitionModel section, string name)
        {
            foreach (var child in section.ChildDefinitions)
            {
                var childSection = child as SectionDefinitionModel;
                if (childSection != null)
                {
                    if (childSection.Name.EqualsInsensitive(name))
                    {
                        return childSection;
                    }

                    var sectionForName = FindSectionDefinitionForName(childSection, name);

                    if (sectionForName != null)
                    {
                        return sectionForName;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// The attribute Uuid is compared case-insensitively, and the first matching question in
        /// depth-first order is returned.
        /// </summary>
        private QuestionDefinitionModel FindQuestionDefinitionForAttributeUuid(SectionDefinitionModel section, string attributeUuid)
        {
            return FindQuestionDefinitionWithComparison(section, arg => arg.AttributeDefinitionUuid.EqualsInsensitive(attributeUuid));
        }

        /// <summary>
        /// Each child is first tested as a question and then searched as a section. A matching
        /// question at an earlier position wins over any match deeper in a later sibling. The
        /// method returns null when nothing matches anywhere in the tree.
        /// </summary>
        private QuestionDefinitionModel FindQuestionDefinitionWithComparison(SectionDefinitionModel section, System.Func<QuestionDefinitionModel, bool> comparisonFunc)
        {
            foreach (var child in section.ChildDefinitions)
            {
                var questionChild = child as QuestionDefinitionModel;
                if (questionChild != null && comparisonFunc(questionChild))
                {
                    return questionChild;
                }
                
                var sectionChild = child as SectionDefinitionModel;
                if (sectionChild != null)
                {
                    var question = FindQuestionDefinitionWithComparison(sectionChild, comparisonFunc);
                    if (question != null)
                    {
                        return question;
                    }
                }

                
            }

            return null;
        }

        /// <summary>
        /// Builds an empty bootstrap form. Its name doubles as the Uuid for both the form and its
        /// main section.
        /// </summary>
        private FormDefinitionModel CreateBootstrapFormWithNameAndIndex(string name, int index)
        {
            // The main section starts at Index 0 with an empty, mutable child list, so the Build
            // methods can Add to it directly. Title and Preamble are left unset here.
            return new FormDefinitionModel()
            {
                Name = name, 
                Uuid = name, 
                Index = index, 
                Type = FormDefinitionType.Bootstrap,
                MainSection = new SectionDefinitionModel()
                {
                    Uuid = name,
                    Repeating = false,
                    InLine = false,
                    Index = 0,
                    ElementType = FormElementDefinitionType.Section,
                    ChildDefinitions = new System.Collections.Generic.List<FormElementDefinitionModel>()
                }
            };
        }
    }
}
