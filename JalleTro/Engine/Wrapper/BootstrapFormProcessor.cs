/*
 * Keeps the case data model and the applicant-level navigation (life index -1) in step with a
 * "products_and_lives" bootstrap form. In that form, each product row holds a nested "lives"
 * repeater, and each life row picks a life and a role. ProcessCustomFormElements first compares
 * the previous and updated form elements and removes products from lives whose product row,
 * product type, life selection or role changed. It then creates or updates a product entity on
 * each validly selected life and passes every product question to the caller's callback. After
 * that, it ensures one "product_for_life" drilldown form per life/product pair and prunes
 * drilldown navigation whose index is no longer used. Index models whose uuid is
 * "product-details.{life}.{product}" link each pair to its drilldown index, and
 * GetProductInstanceFromDrilldown reads that link back.
 */
using Common.Core;
using Common.Core.Logging;
using JalleTro.Engine;
using JalleTro.Exceptions;
using System;
using System.Collections.Generic;
using System.Linq;

namespace JalleTro.Engine.Wrapper
{
    /// <summary>
    /// Encapsulates knowledge about the contents of the bootstrap form.
    /// </summary>
    public class BootstrapFormProcessor : IBootstrapFormProcessor
    {
        #region Fields and services

        /// <summary>
        /// Static logger; in this class it only reports a malformed product-details index sequence
        /// in GetProductInstanceFromDrilldown.
        /// </summary>
        private static readonly ILogger Logger = LogManager.GetLogger<ApplicationFormBuilder>();
        /// <summary>
        /// Only its AddChangedEntityToQueue is used here, to queue a newly created product entity
        /// and the sub-entities built for it.
        /// </summary>
        private readonly ICalculationRuleEvaluator ruleEvaluator;
        /// <summary>
        /// Builds the product-details drilldown form for each life/product pair in
        /// CreateDDFFormsForProductLifeDetails.
        /// </summary>
        private readonly IDrillDownProcessor ddfProcessor;

        #endregion

        /// <summary>
        /// Constructor with services injected
        /// </summary>
        /// <param name="ruleEvaluator">rule evaluator service</param>
        /// <param name="ddfProcessor">DDF processor service</param>
        public BootstrapFormProcessor(ICalculationRuleEvaluator ruleEvaluator, IDrillDownProcessor ddfProcessor)
        {
            this.ruleEvaluator = ruleEvaluator;
            this.ddfProcessor = ddfProcessor;
        }

        #region Implement IBootstrapFormProcessor

        /// <summary>
        /// Do custom processing for bootstrap form elements - create products instances in the data model, if needed and create product details DDF forms if needed
        /// </summary>
        /// <param name="formDefinition">form definition model of the bootstrap form definition</param>
        /// <param name="rulebase">rulebase object</param>
        /// <param name="caseModel">case that is being processed</param>
        /// <param name="formModel">form object that holds the bootstrap form elements</param>
        /// <param name="oldFormElements">old form elements before bootstrap form processing</param>
        /// <param name="navigationModel">life navigation object</param>
        public void ProcessCustomFormElements(FormDefinitionModel formDefinition, SyncResult rulebase, CaseModel caseModel, FormNavigationElementModel formModel, IList<FormElementBase> oldFormElements, NavigationElementModel navigationModel, Action<int, FormElementQuestion, DataEntity> processQuestionAction)
        {
            // This must run first: CreateDDFFormsForProductLifeDetails walks the product entities
            // on each life in the data model, so products added or removed here decide which
            // drilldowns exist.
            AddProductsToDataModel(caseModel, formModel, oldFormElements, formDefinition, rulebase, processQuestionAction);

            // Runs on every call, not only when products changed, so drilldowns for pairs that no
            // longer exist are pruned as well as new ones created.
            CreateDDFFormsForProductLifeDetails(caseModel, rulebase);
        }

        /// <summary>
        /// Do form elements pre-processing before sending back to UI
        /// </summary>
        /// <param name="formDefinition">intermediate form definition model</param>
        /// <param name="rulebase">rulebase object</param>
        /// <param name="caseModel">current case object</param>
        /// <param name="formModel">form model received from the model</param>
        /// <param name="oldFormElements">old form elements before bootstrap form processing</param>
        public void PreProcessFormElements(FormDefinitionModel formDefinition, SyncResult rulebase, CaseModel caseModel, FormNavigationElementModel formModel, IList<FormElementBase> oldFormElements)
        {
            // Only the form named "life" (case-insensitive) is pre-processed, and only when a
            // previous snapshot exists, because removed lives are found by comparing old and
            // updated repeating instances.
            if (formDefinition.Name.EqualsInsensitive("life") && oldFormElements != null)
            {
                PreProcessApplicantForm(formDefinition, rulebase, caseModel, formModel, oldFormElements);
            }
        }

        public bool IsCustomProductForm(FormDefinitionModel formDefinition)
        {
            // True only for a bootstrap-type definition whose name is "products_and_lives",
            // compared case-insensitively.
            return formDefinition.Type == FormDefinitionType.Bootstrap && formDefinition.Name.EqualsInsensitive("products_and_lives");
        }

        public DataEntity GetRootEntity(CaseModel caseModel, FormNavigationElementDrilldownModel formModel)
        {
            // A null drilldown model means the top-level form, whose root is the whole case data
            // model; otherwise the root is the product instance that the drilldown index maps back
            // to.
            return formModel == null ? caseModel.DataModel : GetProductInstanceFromDrilldown(caseModel, formModel.DrilldownIndex);
        }

        #endregion

        /// <summary>
        /// Get product instance in case model from drilldown index
        /// </summary>
        /// <param name="caseModel">case model to look in</param>
        /// <param name="drilldownIndex">drilldown index by which will look in navigation</param>
        /// <returns>product instance</returns>
        public static DataEntity GetProductInstanceFromDrilldown(CaseModel caseModel, int drilldownIndex)
        {
            // Finds the single applicant-level index model (LifeIndex -1) whose NextRepeatingIndex
            // equals the drilldown index and whose uuid starts with "product-details", then splits
            // that uuid on dots. For example, "product-details.2.5" becomes ["product-details",
            // "2", "5"]. Single throws when no model matches or when several do.
            string[] uuidSequence = caseModel.IndexModels.Single(i => i.LifeIndex == -1 && i.NextRepeatingIndex == drilldownIndex && i.DefinitionUuid.StartsWith("product-details", StringComparison.Ordinal)).DefinitionUuid.Split(new[] { '.' });
            // Fewer than three segments means the uuid carries no life and product index, so the
            // error is logged and null is returned instead of indexing past the array.
            if (uuidSequence.Count() < 3)
            {
                Logger.Error(string.Format("Incorrect definition sequence format for product drilldown: {0}", string.Join(".", uuidSequence)));
                return null;
            }

            // Segment 1 is the life index and segment 2 is the product's RepeatableIndex;
            // int.Parse throws if either is not an integer.
            int lifeIndex = int.Parse(uuidSequence[1]);
            int productIndex = int.Parse(uuidSequence[2]);

            // Returns the product on that life whose RepeatableIndex matches, or null when there
            // is none; SingleOrDefault throws if two products share the index.
            return (caseModel.DataModel.GetLife(lifeIndex).GetEntityWithName("product") as DataEntityContainer).RepeatingInstances.SingleOrDefault(i => i.RepeatableIndex == productIndex);
        }

        /// <summary>
        /// Looks up the data container for the definition in three steps: from the case root, then
        /// under parentEntity, and finally for the definition's parent. In that last case
        /// entityDefinition is replaced through ref, so the caller learns which definition the
        /// returned container belongs to.
        /// </summary>
        public DataEntityContainer GetRootRepeaterForBootstrapForm(CaseModel caseModel, DataEntity parentEntity, SyncResult rulebase, FormElementRepeatingContainer updatedContainer, ref EntityDefinitionModel entityDefinition)
        {
            DataEntityContainer rootRepeater = caseModel.DataModel.GetEntityWithUuid(entityDefinition.Uuid, null) as DataEntityContainer;

            if (rootRepeater == null && parentEntity != null)
            {
                // try to find with parent start at product - we need only lives from product
                rootRepeater = parentEntity.GetEntityWithUuid(entityDefinition.Uuid, null) as DataEntityContainer;
            }

            // didn't find, start from root
            if (rootRepeater == null)
            {
                // The uuid is copied to a local because C# does not allow a ref parameter such as
                // entityDefinition to be used inside the lambda below.
                string parentUuid = entityDefinition.ParentUuid;
                // Single throws if the rulebase root data model has no definition with the parent
                // uuid, or more than one.
                entityDefinition = rulebase.GetRootDataModel().EntityDefinitions.Single(e => e.Uuid.EqualsInsensitive(parentUuid));
                // The result can still be null when the parent container is not present in the
                // case data model.
                rootRepeater = caseModel.DataModel.GetEntityWithUuid(entityDefinition.Uuid, null) as DataEntityContainer;
            }

            return rootRepeater;
        }

        #region Private methods

        /// <summary>
        /// Find which Product Details drilldown forms need to be removed due to lives that were removed and deselect those lives on products
        /// </summary>
        private void PreProcessApplicantForm(FormDefinitionModel formDefinition, SyncResult rulebase, CaseModel caseModel, FormNavigationElementModel formModel, IList<FormElementBase> oldFormElements)
        {
            // The lives repeater is taken to be the repeating section directly under the main
            // section; SingleOrDefault throws if there are several.
            var lifeContainerUuid = formDefinition.MainSection.ChildDefinitions.SingleOrDefault(c => c.ElementType == FormElementDefinitionType.Section && ((SectionDefinitionModel)c).Repeating).Uuid;

            var updatedContainer = formModel.FormElements.Single(f => f.Uuid.EqualsInsensitive(lifeContainerUuid)) as FormElementRepeatingContainer;
            var oldContainer = oldFormElements.Single(f => f.Uuid.EqualsInsensitive(lifeContainerUuid)) as FormElementRepeatingContainer;

            // A life counts as removed when its RepeatingIndex is missing from the updated
            // container. For example, old indexes {0,1,2} and new {0,2} give life 1. The query is
            // deferred and is evaluated again each time it is enumerated below.
            var lifeToRemove = oldContainer.RepeatingInstances.Where(r => !updatedContainer.RepeatingInstances.Any(n => n.RepeatingIndex == r.RepeatingIndex));
            if (!lifeToRemove.Any())
            {
                return;
            }

            // Product-details drilldowns belong to the applicant-level form model, the one with
            // LifeIndex -1.
            var applicantNavigation = caseModel.FormModels.Single(l => l.LifeIndex == -1);
            foreach (FormElementSection life in lifeToRemove)
            {
                // This is used as a prefix, so for life 1 it matches index uuids such as
                // "product-details.1.0" and "product-details.1.3", i.e. the pairs of that life
                // with its products.
                string indexUuid = string.Format("{0}.{1}", "product-details", life.RepeatingIndex);
                var ddfsToRemove = caseModel.IndexModels.Where((RepeatingIndexSequenceModel arg) => arg.LifeIndex == -1 && arg.DefinitionUuid.StartsWith(indexUuid, StringComparison.OrdinalIgnoreCase));

                // Collects the applicant drilldown entries whose DrilldownIndex equals the
                // NextRepeatingIndex of a matched index model. ToList takes a separate copy, so
                // removing entries from FormElementNavigation below does not disturb the loop.
                var formNavigationInstances = applicantNavigation.FormElementNavigation.Where(f => f.Type == NavigationElementModelType.Drilldown && ddfsToRemove.Any(i => i.NextRepeatingIndex == (f as FormNavigationElementDrilldownModel).DrilldownIndex)).OfType<FormNavigationElementDrilldownModel>().ToList();
                for (int i = formNavigationInstances.Count - 1; i >= 0; i--)
                {
                    // Each drilldown is removed from the case navigation and from the applicant
                    // form's navigation; the index models themselves are left in place.
                    caseModel.RemoveNavigationForFormUuidAndIndex(-1, formNavigationInstances[i].Uuid, formNavigationInstances[i].DrilldownIndex);
                    applicantNavigation.FormElementNavigation.Remove(formNavigationInstances[i]);
                }
            }

            // The applicant-level "products_and_lives" navigation element holds the form elements
            // of the product form; its repeating container lists the product rows.
            var updatedProductContainerNavigation = applicantNavigation.FormElementNavigation.SingleOrDefault(f => f.Uuid.EqualsInsensitive("products_and_lives"));
            var updatedProductContainer = (updatedProductContainerNavigation.FormElements.SingleOrDefault(f => f.Uuid.EqualsInsensitive("products_and_lives")) as FormElementRepeatingContainer).RepeatingInstances;
            foreach (FormElementSection product in updatedProductContainer)
            {
                var lifeContainer = product.ChildElements.SingleOrDefault(c => c.Uuid.EqualsInsensitive("lives")) as FormElementRepeatingContainer;
                // Walks every life row of every product so that any row still pointing at a
                // removed life is cleared.
                for (int i = lifeContainer.RepeatingInstances.Count - 1; i >= 0; i--)
                {
                    int lifeIndex;
                    var lifeComponent = lifeContainer.RepeatingInstances[i].ChildElements.Single(c => c.Uuid.EqualsInsensitive("lifeSelection")) as FormElementQuestion;
                    // Only a non-empty, integer answer equal to a removed life's RepeatingIndex is
                    // cleared; its error flag and text are reset along with the answer.
                    if (!string.IsNullOrEmpty(lifeComponent.Answer) && int.TryParse(lifeComponent.Answer, out lifeIndex) &&
                        lifeToRemove.Any(l => l.RepeatingIndex == lifeIndex))
                    {
                        // we should deselect removed life
                        lifeComponent.Answer = "";
                        lifeContainer.RepeatingInstances[i].HasError = false;
                        lifeContainer.RepeatingInstances[i].ErrorText = null;
                    }
                }
            }

            // Progress of the "products_and_lives" entry in the applicant navigation is
            // recalculated, because clearing life selections changes how much of that form is
            // answered.
            caseModel.NavigationModels.Single(n => n.LifeIndex == -1).NavigationModel.NavigationList.Single(f => f.Uuid.EqualsInsensitive("products_and_lives")).Progress = FormProgressCalculator.CalculateProgress(updatedProductContainerNavigation, rulebase, caseModel, -1);
        }

        /// <summary>
        /// Create the Product Details forms for each Product and Life item and also remove the ones that don't exist anymore
        /// </summary>
        private void CreateDDFFormsForProductLifeDetails(CaseModel caseModel, SyncResult rulebase)
        {
            // The "product_for_life" bootstrap form is the template for every product-details
            // drilldown; Single throws if the rulebase has none or several.
            var detailsFormDefintion = rulebase.BootstrapForms.Single(b => b.Name.EqualsInsensitive("product_for_life"));
            string defaultLanguage = rulebase.GetDefaultLanguageCode();

            // Collects the drilldown index of every life/product pair still in the data model; the
            // two RemoveAll calls at the end keep only navigation with these indexes.
            var currentDDFIndexes = new List<int>();

            var applicantNavigation = caseModel.NavigationModels.Single((LifeNavigationModel arg) => arg.LifeIndex == -1).NavigationModel;
            foreach (var life in caseModel.DataModel.GetLives())
            {
                foreach (DataEntity product in (life.GetEntityWithName("product") as DataEntityContainer).RepeatingInstances)
                {
                    // check if there is already ddf created in index models
                    string lifeProductUuid = GetIndexUuidForLIfeAndProduct(life.RepeatableIndex, product.RepeatableIndex);
                    // An existing index model means this pair already has a drilldown index.
                    var indexOfForm = caseModel.IndexModels.SingleOrDefault(i => i.LifeIndex == -1 && i.DefinitionUuid.EqualsInsensitive(lifeProductUuid));

                    // The query is deferred, so an index model added further down for one pair is
                    // already counted when the next pair computes its index.
                    var maxIndexForClassifier = caseModel.IndexModels.Where((RepeatingIndexSequenceModel arg) => arg.LifeIndex == -1 && arg.DefinitionUuid.StartsWith("product-details", StringComparison.Ordinal));
                    // An existing pair reuses its index. A new pair gets one more than the highest
                    // NextRepeatingIndex among product-details index models, or 0 when there are
                    // none. For example, existing 0, 1 and 4 give 5.
                    int nextIndexNumber = indexOfForm?.NextRepeatingIndex ?? (maxIndexForClassifier.Any() ? maxIndexForClassifier.Max((RepeatingIndexSequenceModel arg) => arg.NextRepeatingIndex) + 1 : 0);
                    currentDDFIndexes.Add(nextIndexNumber);

                    // if no data for case exists, create it
                    if (indexOfForm == null)
                    {
                        // Recording the new pair lets later calls reuse the same drilldown index
                        // and lets GetProductInstanceFromDrilldown map the index back to the
                        // product.
                        caseModel.IndexModels.Add(new RepeatingIndexSequenceModel
                        {
                            LifeIndex = -1,
                            DefinitionUuid = lifeProductUuid,
                            NextRepeatingIndex = nextIndexNumber
                        });
                    }

                    // check if navigation for this product exists
                    bool navigationExists = indexOfForm != null && applicantNavigation.NavigationList.SingleOrDefault(n => n.Uuid.EqualsInsensitive(detailsFormDefintion.Uuid) && n.Index == indexOfForm.NextRepeatingIndex) != null;
                    // Creation is skipped only when the pair already had an index model and the
                    // applicant navigation list has an entry for the details form at that index; a
                    // new pair always gets a form.
                    if (navigationExists)
                    {
                        continue;
                    }

                    // Builds the drilldown at applicant level (-1) under the
                    // "product-details-classifier" name, using the index chosen above.
                    var formForIndex = ddfProcessor.CreateDDFForm(detailsFormDefintion, "product-details-classifier", nextIndexNumber, null, rulebase, caseModel, -1, null);

                    // update navigation for drilldown
                    DrillDownPlaceholderFinder.CreateNavigationForDrilldown(formForIndex, caseModel, -1, rulebase, null);

                    // Sets the drilldown title and its navigation entry title from the product
                    // type, the life's full name and the role; this does nothing when no form was
                    // created.
                    this.UpdatedDDFTItles(formForIndex, product, life, caseModel, rulebase, defaultLanguage);
                }
            }

            ((List<NavigationElementModel>)applicantNavigation.NavigationList).RemoveAll(n =>
                n.Index.HasValue && !currentDDFIndexes.Any(i => i == n.Index)
            );

            // Mirrors the preceding pruning of the navigation list (every entry with an Index not
            // in currentDDFIndexes) for drilldown entries of the applicant form model. Both casts
            // require these collections to be List instances at run time.
            var applicantForm = caseModel.FormModels.Single(f => f.LifeIndex == -1);
            ((List<FormNavigationElementModel>)applicantForm.FormElementNavigation).RemoveAll(f =>
                f.Type == NavigationElementModelType.Drilldown && !currentDDFIndexes.Any(i => i == (f as FormNavigationElementDrilldownModel).DrilldownIndex)
            );
        }

        private string GetIndexUuidForLIfeAndProduct(int? lifeIndex, int? productIndex)
        {
            // For life 1 and product 3 this gives "product-details.1.3"; a null index gives an
            // empty segment, e.g. "product-details..3".
            return string.Format("{0}.{1}.{2}", "product-details", lifeIndex, productIndex);
        }

        private void UpdatedDDFTItles(FormNavigationElementDrilldownModel createdForm, DataEntity product, DataEntity life, CaseModel caseModel, SyncResult rulebase, string defaultLanguage)
        {
            if (createdForm == null)
            {
                return;
            }

            // DisclosedTitle is set on the drilldown itself, and the line below copies it into the
            // navigation list.
            createdForm.DisclosedTitle = this.GetTitleForLifeAndProductDDF(product, life, caseModel.Language, defaultLanguage, rulebase);

            // Single throws unless exactly one applicant navigation entry has this drilldown's
            // index and uuid, as expected once CreateNavigationForDrilldown has run.
            caseModel.NavigationModels.Single(l => l.LifeIndex == -1).NavigationModel.NavigationList.Single(f => f.Index == createdForm.DrilldownIndex && f.Uuid.EqualsInsensitive(createdForm.Uuid)).Title = createdForm.DisclosedTitle;
        }

        private string GetTitleForLifeAndProductDDF(DataEntity product, DataEntity life, string language, string defaultLanguage, SyncResult rulebase)
        {
            // Both the product type and the role are read from attributes on the product entity,
            // not from the life.
            string productType = this.GetAttributeReferenceName(product, "type", rulebase, language, defaultLanguage);
            string role = this.GetAttributeReferenceName(product, "LifeRole", rulebase, language, defaultLanguage);

            // The format is "{product type} - {life full name} - {role}"; any attribute that is
            // not present shows as "Unknown".
            return string.Format("{0} - {1} - {2}", productType, life.GetFullnameForLife(), role);
        }

        private string GetAttributeReferenceName(DataEntity entity, string attributeName, SyncResult rulebase, string language, string defaultLanguage)
        {
            // This is the fallback when the entity has no attribute of that name (compared
            // case-insensitively).
            var name = "Unknown";
            DataAttribute attribute = entity.Attributes.SingleOrDefault(a => a.Name.EqualsInsensitive(attributeName));
            if (attribute != null)
            {
                // The attribute value is treated as a reference-data uuid, and its label is
                // translated into the case language with the default language as fallback; the
                // cast throws if the value is not a string.
                name = TranslationService.GetTranslation(rulebase.GetReferenceModelForUuid((string)attribute.Value).Label, language, defaultLanguage);
            }

            return name;
        }

        private SectionDefinitionModel GetSectionDefinition(SectionDefinitionModel sectionDefinition, string name)
        {
            // Finds the child section with the given name (case-insensitive); Single throws if
            // there is not exactly one.
            return sectionDefinition.ChildDefinitions.Single(c => c.ElementType == FormElementDefinitionType.Section && ((SectionDefinitionModel)c).Name.EqualsInsensitive(name)) as SectionDefinitionModel;
        }

        private string GetQuestionDefinitionUuid(SectionDefinitionModel sectionDefinition, string name)
        {
            // Gives the uuid of the child question with the given name, which is how answers are
            // later found among a row's child elements.
            return sectionDefinition.ChildDefinitions.Single(c => c.ElementType == FormElementDefinitionType.Question && ((QuestionDefinitionModel)c).Name.EqualsInsensitive(name)).Uuid;
        }

        /// <summary>
        /// Adds products to datamodel after user inputs them
        /// </summary>
        /// <param name="caseModel">case being processed</param>
        /// <param name="formModel">form being processed</param>
        /// <param name="oldFormElements">old form elements before bootstrap form processing</param>
        /// <param name="formDefinition">bootstrap form definition model</param>
        /// <param name="rulebase">rulebase being processed</param>
        private void AddProductsToDataModel(CaseModel caseModel, FormNavigationElementModel formModel, IList<FormElementBase> oldFormElements, FormDefinitionModel formDefinition, SyncResult rulebase, Action<int, FormElementQuestion, DataEntity> processQuestionAction)
        {
            // The definitions are resolved by name, and their uuids are then used to match form
            // elements: products repeater, then lives repeater, then the type, life and role
            // questions.
            var productRepeaterDefinition = GetSectionDefinition(formDefinition.MainSection, "products_and_lives");
            var lifeRepeaterDefinition = GetSectionDefinition(productRepeaterDefinition, "lives");
            string productTypeSelecitonUuid = GetQuestionDefinitionUuid(productRepeaterDefinition, "productType");
            string lifeSelectionUuid = GetQuestionDefinitionUuid(lifeRepeaterDefinition, "lifeSelection");
            string lifeRoleUuid = GetQuestionDefinitionUuid(lifeRepeaterDefinition, "lifeRole");

            var updatedProductContainer = formModel.FormElements.Single(f => f.Uuid.EqualsInsensitive(productRepeaterDefinition.Uuid)) as FormElementRepeatingContainer;
            var productEntityDefinition = rulebase.GetRootDataModel().EntityDefinitions.Single(e => e.Name.EqualsInsensitive("product"));

            // When there is no earlier snapshot of the product container this is null, and the
            // removal step returns at once.
            var oldProductContainer = oldFormElements.GetFormElementWithUuidForList(updatedProductContainer.Uuid) as FormElementRepeatingContainer;
            // Removals run before additions, so a product whose type, life or role changed is
            // taken off the old life first and then recreated below from the current answers.
            ProcessProductContainerRemovedAndChangedInfo(oldProductContainer, updatedProductContainer, caseModel, lifeRepeaterDefinition.Uuid, lifeSelectionUuid, lifeRoleUuid, productTypeSelecitonUuid);

            foreach (var productInstance in updatedProductContainer.RepeatingInstances)
            {
                // The data-model repeating index is assigned to the form row here; it then becomes
                // the RepeatableIndex of the products created for this row.
                productInstance.RepeatingIndex = CaseDataModelExtensions.GetNextRepeatingIndex(productEntityDefinition.Uuid, caseModel, -1, productInstance);
                string selectedProductType = GetSectionAnswerForUuid(productInstance, productTypeSelecitonUuid);
                if (string.IsNullOrEmpty(selectedProductType))
                {
                    // no product type select yet, it shouldn't be in data model yet
                    continue;
                }

                // go through lives to detect and remove those not existing any more, to create new instances if needed and to edit all existing ones
                var lifeContainer = productInstance.ChildElements.Single(c => c.Uuid.EqualsInsensitive(lifeRepeaterDefinition.Uuid)) as FormElementRepeatingContainer;

                // Duplicate life selections are flagged before the loop, so the HasError check
                // below keeps duplicated rows out of the data model.
                ValidateUniqueLivesPerProduct(lifeContainer);

                foreach (var lifeInstance in lifeContainer.RepeatingInstances)
                {
                    string selectedLifeRole = GetSectionAnswerForUuid(lifeInstance, lifeRoleUuid);
                    int? selectedLifeIndex = GetIndexForLife(lifeInstance, lifeSelectionUuid);

                    // Without a parsable life index there is no life entity to attach the product
                    // to.
                    if (!selectedLifeIndex.HasValue)
                    {
                        // no life instance selected, can't do anything in model
                        continue;
                    }

                    // remove, add or update product on life in data model
                    var containerInLife = (caseModel.DataModel.GetLife(selectedLifeIndex.Value).GetEntityWithName("product") as DataEntityContainer);
                    // Products on a life are matched to form rows through the shared repeating
                    // index.
                    DataEntity productOnLife = containerInLife.RepeatingInstances.SingleOrDefault(i => i.RepeatableIndex == productInstance.RepeatingIndex);

                    // if all validations pass, create or update product on life, otherwise (if it was created) remove the existing product
                    if (lifeInstance.HasError || string.IsNullOrEmpty(selectedLifeRole) || !ValidateLifeForProduct(lifeInstance, selectedLifeRole, selectedProductType, rulebase, caseModel.Language))
                    {
                        // The condition short-circuits, so ValidateLifeForProduct runs only for
                        // rows with no duplicate error and a chosen role. It therefore cannot
                        // clear the duplicate error, and a product already on a failing row is
                        // removed.
                        if (productOnLife != null)
                        {
                            containerInLife.RepeatingInstances.Remove(productOnLife);
                        }
                    }
                    else
                    {
                        if (productOnLife == null)
                        {
                            // The new product's RepeatableIndex is the row's repeating index,
                            // which must have a value here.
                            productOnLife = CreateProduct(productEntityDefinition, productInstance.RepeatingIndex.Value, rulebase);
                            containerInLife.RepeatingInstances.Add(productOnLife);
                        }

                        // Collects every question in the product row, nested sections included, in
                        // child order.
                        var productQuestions = this.GetProductQuestionsRecursive(productInstance);
                        // we don't pass role id into data model but in navigation, so we add it, since it's not recursive
                        var roleQuestion = lifeInstance.ChildElements.Single(c => c.Uuid.EqualsInsensitive(lifeRoleUuid)) as FormElementQuestion;
                        // The role question sits in the life row rather than in the product row,
                        // so it is appended to the product's questions.
                        productQuestions.Add(roleQuestion);

                        foreach (var productQuestion in productQuestions)
                        {
                            // Each question is passed with the life index and the product entity,
                            // and the callback applies the answer to that entity.
                            processQuestionAction.Invoke(selectedLifeIndex.Value, productQuestion, productOnLife);
                        }
                    }
                }
            }
        }

        private bool ValidateLifeForProduct(FormElementSection life, string lifeRole, string productType, SyncResult rulebase, string language)
        {
            // The pair is valid only when the product definition whose reference uuid equals the
            // chosen product type lists a life definition whose reference uuid equals the chosen
            // role.
            var productDefinition = rulebase.Products.SingleOrDefault(p => p.ReferenceDataUuid.EqualsInsensitive(productType));
            var lifeDefinition = productDefinition?.Life.SingleOrDefault(l => l.ReferenceDataUuid.EqualsInsensitive(lifeRole));

            if (lifeDefinition != null)
            {
                // On success any error on the row is cleared.
                life.HasError = false;
                life.ErrorText = null;
                return true;
            }

            // The ?. operators keep a missing reference model from throwing; the label passed to
            // translation is then null.
            string roleName = TranslationService.GetTranslation(rulebase.GetReferenceModelForUuid(lifeRole)?.Label, language, rulebase.GetDefaultLanguageCode());
            string productName = TranslationService.GetTranslation(rulebase.GetReferenceModelForUuid(productType)?.Label, language, rulebase.GetDefaultLanguageCode());

            life.HasError = true;
            life.ErrorText = string.Format("Incorrect life role '{0}' for product type '{1}'!", roleName, productName);

            return false;
        }

        private void ValidateUniqueLivesPerProduct(FormElementRepeatingContainer lifeContainer)
        {
            // Every row is reset first, so errors from an earlier pass do not stay once the
            // duplicate is gone.
            foreach (var life in lifeContainer.RepeatingInstances)
            {
                life.HasError = false;
                life.ErrorText = "";
            }

            // A row is flagged when another row has the same lifeSelection answer. For example,
            // answers "0", "1", "0" flag the first and third rows. Because == compares strings,
            // two rows with empty or null answers are also flagged.
            var livesWithDuplicatedSelections = lifeContainer.RepeatingInstances.Where(l => lifeContainer.RepeatingInstances.Any(i => this.GetSelectedLifeFromSection(l) == this.GetSelectedLifeFromSection(i) && i != l));
            foreach (var duplicate in livesWithDuplicatedSelections)
            {
                duplicate.HasError = true;
                duplicate.ErrorText = "Lives within a product must be unique!";
            }
        }

        private string GetSelectedLifeFromSection(FormElementSection lifeSection)
        {
            // Matches the child element whose uuid is "lifeSelection" (case-insensitive) and
            // returns its raw answer.
            return (lifeSection.ChildElements.Single(c => c.Uuid.EqualsInsensitive("lifeSelection")) as FormElementQuestion).Answer;
        }

        private DataEntity CreateProduct(EntityDefinitionModel productEntityDefinition, int repeatingIndex, SyncResult rulebase)
        {
            // Child entities are built from the product definition, and each one is handed to the
            // rule evaluator's queue as it is created.
            var prodcut = new DataEntity
            {
                DefinitionUuid = productEntityDefinition.Uuid,
                Name = productEntityDefinition.Name,
                RepeatableIndex = repeatingIndex,
                Attributes = new List<DataAttribute>(),
                ChildEntities = CaseDataModelExtensions.GetSubEntitiesForNewEntity(productEntityDefinition.Uuid, rulebase, ruleEvaluator.AddChangedEntityToQueue)
            };

            // The product itself is also queued, so rules are evaluated for the new entity.
            ruleEvaluator.AddChangedEntityToQueue(prodcut);

            // An ID attribute is added only when the definition declares one; its value is the
            // repeating index, and it has a single source of type Discolsed.
            var idAttributeDefinition = productEntityDefinition.AttributeDefinitions.SingleOrDefault(a => a.Name.EqualsInsensitive("ID"));
            if (idAttributeDefinition != null)
            {
                var id = new DataAttribute
                {
                    Sources = new List<DataAttributeSource>
                    {
                        new DataAttributeSource
                        {
                            SourceType = AttributeSourceType.Discolsed
                        }
                    },
                    DefinitionUuid = idAttributeDefinition.Uuid,
                    Name = idAttributeDefinition.Name,
                    DataType = idAttributeDefinition.GetHostAttributeType(),
                    Value = repeatingIndex
                };

                prodcut.Attributes.Add(id);
            }
            return prodcut;
        }

        private void ProcessProductContainerLifeRemove(FormElementSection newProduct, FormElementSection oldProduct, CaseModel caseModel, string lifeRepeaterUuid, string lifeSelectionUuid, string lifeRoleUuid, FormNavigationModel formModel)
        {
            var lifeUpdatedContainer = newProduct.ChildElements.Single(c => c.Uuid.EqualsInsensitive(lifeRepeaterUuid)) as FormElementRepeatingContainer;
            var lifeOldContainer = oldProduct.ChildElements.Single(c => c.Uuid.EqualsInsensitive(lifeRepeaterUuid)) as FormElementRepeatingContainer;

            // Old life rows whose repeating index is gone from the updated product.
            var livesToRemove = lifeOldContainer.RepeatingInstances.Where(r => !lifeUpdatedContainer.RepeatingInstances.Any(n => n.RepeatingIndex == r.RepeatingIndex));
            // Rows that still exist but whose life selection or role answer differs from before;
            // the comparison is case-insensitive.
            var livesWithChangedSelections = lifeOldContainer.RepeatingInstances.Where(r => lifeUpdatedContainer.RepeatingInstances.Any(o => o.RepeatingIndex == r.RepeatingIndex && !HasSameLifeSelections(r, o, lifeSelectionUuid, lifeRoleUuid)));

            var itemsForRemoval = livesToRemove.ToList();
            itemsForRemoval.AddRange(livesWithChangedSelections);

            foreach (var lifeForRemoval in itemsForRemoval)
            {
                // The old container is passed so that a row with an empty answer falls back to the
                // answer in the matching old row, keeping the previously selected life findable.
                int? lifeIndex = GetIndexForLife(lifeForRemoval, lifeSelectionUuid, lifeOldContainer);

                if (lifeIndex.HasValue)
                {
                    // The product is removed at the updated product's repeating index, which for
                    // these rows equals the old one.
                    RemoveProductFromLife(caseModel, lifeIndex, newProduct.RepeatingIndex, formModel);
                }
            }
        }

        private void ProcessProductContainerRemovedAndChangedInfo(FormElementRepeatingContainer oldContainer, FormElementRepeatingContainer updatedContainer, CaseModel caseModel, string lifeRepeaterUuid, string lifeSelectionUuid, string lifeRoleUuid, string productTypeSelecitonUuid)
        {
            // Without an old container there is nothing to compare, so nothing is removed.
            if (oldContainer == null)
            {
                // new instances, so no old ones to compare to
                return;
            }

            // The applicant form model is passed to RemoveProductFromLife so that removed pairs
            // also lose their drilldown navigation.
            var applicantForm = caseModel.FormModels.Single(f => f.LifeIndex == -1);
            var applicantModel = caseModel.NavigationModels.Single(f => f.LifeIndex == -1);

            // Old product rows whose repeating index is missing from the updated container.
            var productsToRemove = oldContainer.RepeatingInstances.Where(r => !updatedContainer.RepeatingInstances.Any(n => n.RepeatingIndex == r.RepeatingIndex)).ToList();
            // Updated rows that match an old row by index but whose product type answer changed;
            // these are added to the same list below.
            var productsToChange = updatedContainer.RepeatingInstances.Where(r => oldContainer.RepeatingInstances.Any(o => o.RepeatingIndex == r.RepeatingIndex && !HasTheSameProductType(r, o, productTypeSelecitonUuid)));
            productsToRemove.AddRange(productsToChange);

            // we need to remove only lives from product for changed products, if product was removed this happens on sync when data model is rebuilt from latest rulebase
            foreach (var productForChange in productsToRemove)
            {
                // For each removed or retyped product, every life selected in that row loses the
                // product entity.
                foreach (FormElementSection lifeOnProduct in (productForChange.ChildElements.Single(c => c.Uuid.EqualsInsensitive(lifeRepeaterUuid)) as FormElementRepeatingContainer).RepeatingInstances)
                {
                    int? lifeIndex = GetIndexForLife(lifeOnProduct, lifeSelectionUuid);
                    if (lifeIndex.HasValue)
                    {
                        this.RemoveProductFromLife(caseModel, lifeIndex, productForChange.RepeatingIndex, applicantForm);
                    }
                }
            }

            foreach (var product in updatedContainer.RepeatingInstances)
            {
                var oldProduct = oldContainer.RepeatingInstances.SingleOrDefault((FormElementSection i) => i.RepeatingIndex == product.RepeatingIndex);

                // Rows that are new or already handled as changed are skipped; only updated rows
                // can match through Contains.
                bool isNew = oldProduct == null || productsToRemove.Contains(product);
                // A negative repeating index is treated as a new row as well.
                isNew |= product.RepeatingIndex < 0;
                if (isNew)
                {
                    continue;
                }

                // For products kept with the same type, only life rows that were removed or
                // reselected are taken off the data model.
                this.ProcessProductContainerLifeRemove(product, oldProduct, caseModel, lifeRepeaterUuid, lifeSelectionUuid, lifeRoleUuid, applicantForm);
            }
        }

        private void RemoveProductFromLife(CaseModel caseModel, int? lifeIndex, int? productIndex, FormNavigationModel formModel)
        {
            // Callers pass only a lifeIndex with a value; .Value throws on null.
            var lifeToRemoveFrom = caseModel.DataModel.GetLife(lifeIndex.Value);
            if (lifeToRemoveFrom != null)
            {
                var lifeToRemoveFromProductContainer = lifeToRemoveFrom.GetEntityWithName("product") as DataEntityContainer;
                // Only a product whose RepeatableIndex matches is removed; if none matches,
                // navigation is left unchanged.
                var productEntityToRemove = lifeToRemoveFromProductContainer.RepeatingInstances.SingleOrDefault(i => i.RepeatableIndex == productIndex);
                if (productEntityToRemove != null)
                {
                    lifeToRemoveFromProductContainer.RepeatingInstances.Remove(productEntityToRemove);

                    // The index model of the pair is not deleted. If the same pair is added again
                    // later, CreateDDFFormsForProductLifeDetails reuses its old drilldown index.
                    string lifeProductUuid = this.GetIndexUuidForLIfeAndProduct(lifeIndex, productIndex);
                    var ddfIndexModel = caseModel.IndexModels.SingleOrDefault(i => i.LifeIndex == -1 && i.DefinitionUuid.EqualsInsensitive(lifeProductUuid));
                    // now remove navigation for this form

                    if (ddfIndexModel != null)
                    {
                        // The drilldown is removed from the form model's navigation and from the
                        // case navigation, both keyed by the pair's NextRepeatingIndex.
                        var drilldownForRemoval = formModel.FormElementNavigation.SingleOrDefault(f => f.Type == NavigationElementModelType.Drilldown && (f as FormNavigationElementDrilldownModel).DrilldownIndex == ddfIndexModel.NextRepeatingIndex);
                        if (drilldownForRemoval != null)
                        {
                            formModel.FormElementNavigation.Remove(drilldownForRemoval);
                            caseModel.RemoveNavigationForFormUuidAndIndex(-1, drilldownForRemoval.Uuid, ddfIndexModel.NextRepeatingIndex);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Get applicant index from life section
        /// </summary>
        /// <param name="life">life section</param>
        /// <returns>applicant index or null if it can't be found</returns>
        private int? GetIndexForLife(FormElementSection life, string lifeSelectionUuid, FormElementRepeatingContainer oldContainer = null)
        {
            // The answer is the text form of the selected life's index.
            string lifeIndexString = GetSectionAnswerForUuid(life, lifeSelectionUuid);
            // Only when the current answer is empty and an old container was given is the matching
            // old row's answer used.
            if (string.IsNullOrEmpty(lifeIndexString) && oldContainer != null)
            {
                // no live selected, try to see if it was removed, in that case we need it to delete from dataworld
                var lifeOldContainer = oldContainer.RepeatingInstances.SingleOrDefault(i => i.RepeatingIndex == life.RepeatingIndex);
                lifeIndexString = GetSectionAnswerForUuid(lifeOldContainer, lifeSelectionUuid);
            }

            int lifeIndex;
            // Empty or non-integer answers give null, which callers treat as "no life selected".
            if (string.IsNullOrEmpty(lifeIndexString) || !int.TryParse(lifeIndexString, out lifeIndex))
            {
                return null;
            }

            return lifeIndex;
        }

        private bool HasSameLifeSelections(FormElementSection life1, FormElementSection life2, string lifeSelectionUuid, string lifeRoleUuid)
        {
            // Two rows match only if both the life answer and the role answer are equal ignoring
            // case; two null answers count as equal.
            string index1 = GetSectionAnswerForUuid(life1, lifeSelectionUuid);
            string index2 = GetSectionAnswerForUuid(life2, lifeSelectionUuid);

            string role1 = GetSectionAnswerForUuid(life1, lifeRoleUuid);
            string role2 = GetSectionAnswerForUuid(life2, lifeRoleUuid);

            return string.Equals(index1, index2, StringComparison.OrdinalIgnoreCase) && string.Equals(role1, role2, StringComparison.OrdinalIgnoreCase);
        }

        private bool HasTheSameProductType(FormElementSection product1, FormElementSection product2, string productTypeSelecitonUuid)
        {
            // Null or missing answers on both rows count as the same type.
            string type1 = GetSectionAnswerForUuid(product1, productTypeSelecitonUuid);
            string type2 = GetSectionAnswerForUuid(product2, productTypeSelecitonUuid);

            return string.Equals(type1, type2, StringComparison.OrdinalIgnoreCase);
        }

        private string GetSectionAnswerForUuid(FormElementSection sectionElement, string productTypeSelecitonUuid)
        {
            // A null section gives null, and so does a child that is not a question; Single throws
            // if the section has no child with that uuid.
            return ((sectionElement?.ChildElements.Single(c => c.Uuid.EqualsInsensitive(productTypeSelecitonUuid))) as FormElementQuestion)?.Answer;
        }

        private IList<FormElementQuestion> GetProductQuestionsRecursive(FormElementSection productInstance)
        {
            // Depth-first collection: each question is added in child order, and the questions of
            // a child section follow at its position.
            var questions = new List<FormElementQuestion>();
            foreach (var child in productInstance.ChildElements)
            {
                var childQuestion = child as FormElementQuestion;
                if (childQuestion != null)
                {
                    questions.Add(childQuestion);
                }

                var childSection = child as FormElementSection;
                if (childSection != null)
                {
                    var childQuestions = this.GetProductQuestionsRecursive(childSection);
                    if (childQuestions.Any())
                    {
                        questions.AddRange(childQuestions);
                    }
                }
            }

            return questions;
        }

        #endregion
    }
}
