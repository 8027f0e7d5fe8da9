/*
 * Builds the host bootstrap form for a case and narrows the benefit choices shown on the
 * product-for-life form. CreateBootstrapFormForCase looks for the case's global navigation entry,
 * meaning life index -1. If there is none, CreateNavigationAndFormModel first creates the global
 * form and navigation models on the case and prebuilds a form model for every bootstrap form
 * except the two product forms. The entry's navigation model is then set to the form definition
 * built for the "case" bootstrap form. ApplyFormFilters acts only on the product-for-life form,
 * where it removes benefit options that the rulebase does not list for the product's life role.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common.Core;

namespace JalleTro.Engine.Wrapper
{
    public class BootstrapFormBuilder : IBootstrapFormBuilder
    {
        /// <summary>
        /// Life index -1 marks case-level entries rather than a particular life, and it is used
        /// both when creating and when looking up the global entry.
        /// </summary>
        private const int GlobalLifeIndex = -1;
        /// <summary>
        /// These names are matched with EqualsInsensitive, so casing in the rulebase does not
        /// matter.
        /// </summary>
        private const string FormNameCaseDefinition = "case";
        private const string FormNameProductForLife = "product_for_life";
        private const string FormNameProduct = "product";
        private const string AttributeNameLifeRole = "LifeRole";
        private const string EntityNameBenefit = "benefit";

        private readonly IConditionFormBuilder conditionBuilder;
        private readonly IConditionEvaluator conditionEvaluator;
        private readonly ITranslationService translationService;

        public BootstrapFormBuilder(IConditionFormBuilder conditionBuilder, IConditionEvaluator conditionEvaluator, ITranslationService translationService)
        {
            this.translationService = translationService;
            this.conditionEvaluator = conditionEvaluator;
            this.conditionBuilder = conditionBuilder;
        }

        public HostApplicationFormModel CreateBootstrapFormForCase(CaseModel caseModel, Interface.IRulebaseSyncResult rulebaseSyncResult, IApplicationFormBuilder formBuilder)
        {
            // Bootstrap forms, the default language and the title translations are all read from
            // this SyncResult.
            var rulebase = (rulebaseSyncResult as SyncResult);
            var result = new HostApplicationFormModel
            {
                CaseId = caseModel.Uuid,
                Language = caseModel.Language,
                LifeList = new List<LifeNavigationModel>()
            };

            // A null NavigationModels list also yields null here, which leads to creation; more
            // than one global entry makes SingleOrDefault throw.
            var globalLife = caseModel.NavigationModels?.SingleOrDefault(n => n.LifeIndex == GlobalLifeIndex);
            if (globalLife == null)
            {
                // Creation replaces the case's FormModels and NavigationModels with new lists
                // holding only the global entries.
                globalLife = CreateNavigationAndFormModel(caseModel, rulebase);
            }

            // Exactly one bootstrap form must be named "case" (any casing), otherwise Single
            // throws.
            var caseDefinition = rulebase.BootstrapForms.Single(f => f.Name.EqualsInsensitive(FormNameCaseDefinition));
            // The new entry is the same object stored in caseModel.NavigationModels, so this
            // assignment also updates the case. It also replaces the "Bootstrap_Form" placeholder
            // navigation set during creation.
            globalLife.NavigationModel = formBuilder.GetFormDefinitionForLife(caseDefinition.Uuid, null, caseModel, rulebase, GlobalLifeIndex);

            // Only the global life is returned to the host.
            result.LifeList.Add(globalLife);
            return result;
        }

        public void ApplyFormFilters(NavigationModel navigationModel, CaseModel caseModel, Interface.IRulebaseSyncResult rulebaseSyncResult)
        {
            // A direct cast, so a rulebase that is not a SyncResult throws InvalidCastException.
            var rulebase = (SyncResult)rulebaseSyncResult;
            var productForLifeDefinition = rulebase.BootstrapForms.Single(f => f.Name.EqualsInsensitive(FormNameProductForLife));

            // Forms other than product-for-life are left as they are.
            if (navigationModel.FormDefinition.Uuid.EqualsInsensitive(productForLifeDefinition.Uuid))
            {
                FilterBenefitTypesForProduct(navigationModel, productForLifeDefinition, caseModel, rulebase);
            }
        }

        /// <summary>
        /// Finds the product instance behind the drilldown and reads its LifeRole and type
        /// attributes. It then finds the rulebase product whose reference uuid matches that type,
        /// and that product's life entry matching the role.
        /// </summary>
        private void FilterBenefitTypesForProduct(NavigationModel navigationModel, FormDefinitionModel formDefinition, CaseModel caseModel, SyncResult rulebase)
        {
            // The form model must be a drilldown model for this cast to succeed.
            var drilldownIndex = ((FormNavigationElementDrilldownModel)navigationModel.FormModel).DrilldownIndex;
            var productModel = BootstrapFormProcessor.GetProductInstanceFromDrilldown(caseModel, drilldownIndex);
            // Single throws unless the product has exactly one LifeRole attribute.
            var lifeType = productModel.Attributes.Single(a => a.Name.EqualsInsensitive(AttributeNameLifeRole)).Value as string;
            var productType = productModel.GetTypeAttribute().Value as string;
            var productDefinition = rulebase.Products.SingleOrDefault(p => p.ReferenceDataUuid.EqualsInsensitive(productType));
            var lifeModel = productDefinition?.Life.SingleOrDefault(l => l.ReferenceDataUuid.EqualsInsensitive(lifeType));
            // Example: type P with role L. If the rulebase has no product P, or P has no life L,
            // nothing is filtered and every benefit option stays.
            if (lifeModel == null) return;

            // Removal edits the question's list in place, so the filter shows in the live form
            // definition. Matching on uuid ignores case. A widget that gets its options through
            // getReferenceData carries no list here.
            var benefitQuestionDefinition = GetBenefitQuestion(navigationModel, formDefinition, rulebase);
            (benefitQuestionDefinition?.ReferenceData as List<HostReferenceDataDefinition>)?.RemoveAll(r=>!lifeModel.Benefits.Any(b=>b.ReferenceDataUuid.EqualsInsensitive(r.Uuid)));
        }

        /// <summary>
        /// Resolves the question in two steps. First it searches the rulebase form definition for a
        /// main-section child section named "benefit", holding a question bound to the benefit
        /// entity's type attribute. Then it finds the section and question with the same uuids in
        /// the navigation model's live form definition, and returns that live question, or null if
        /// the live form lacks either one.
        /// </summary>
        private HostQuestionDefinition GetBenefitQuestion(NavigationModel navigationModel, FormDefinitionModel formDefinition, SyncResult rulebase)
        {
            var benefitAttributeTypeUuid = rulebase.GetRootDataModel().EntityDefinitions.Single(e => e.Name.EqualsInsensitive(EntityNameBenefit)).GetTypeAttributeDefinition().Uuid;
            var benefitSectionDefinition = formDefinition.MainSection.ChildDefinitions.SingleOrDefault(c => c.ElementType == FormElementDefinitionType.Section && c.AsSectionDefinition().Name.EqualsInsensitive(EntityNameBenefit)) as SectionDefinitionModel;
            var benefitQuestionDefinition = benefitSectionDefinition?.ChildDefinitions.SingleOrDefault(c => c.ElementType == FormElementDefinitionType.Question && c.AsQuestionDefinition().AttributeDefinitionUuid.EqualsInsensitive(benefitAttributeTypeUuid)) as QuestionDefinitionModel;
            return navigationModel.FormDefinition.ChildElements.SingleOrDefault(c => c.Uuid.EqualsInsensitive(benefitSectionDefinition.Uuid))?.AsSectionDefinition().ChildElements.SingleOrDefault(b => b.Uuid.EqualsInsensitive(benefitQuestionDefinition.Uuid))?.AsQuestionDefinition();
        }

        /// <summary>
        /// Any form or navigation models already on the case are discarded here.
        /// </summary>
        private LifeNavigationModel CreateNavigationAndFormModel(CaseModel caseModel, SyncResult rulebase)
        {
            caseModel.FormModels = new List<FormNavigationModel>();
            caseModel.NavigationModels = new List<LifeNavigationModel>();

            // This single form navigation gets one element per included bootstrap form, in
            // rulebase order.
            var navigationProductLevel = new FormNavigationModel
            {
                LifeIndex = GlobalLifeIndex,
                FormElementNavigation = new List<FormNavigationElementModel>()
            };
            caseModel.FormModels.Add(navigationProductLevel);

            var caseLifeNavigation = new LifeNavigationModel
            {
                LifeIndex = GlobalLifeIndex,
                NavigationModel = new NavigationModel
                {
                    ApplicationFormUuid = "Bootstrap_Form",
                    LifeFullName = "Bootstrap_Form",
                    NavigationList = new List<NavigationElementModel>()
                }
            };
            caseModel.NavigationModels.Add(caseLifeNavigation);

            // The rulebase default language is passed with the case language when translating each
            // form title.
            var defaultLanguageCode = rulebase.GetDefaultLanguageCode(); 
            foreach (var definition in rulebase.BootstrapForms)
            {
                // The product and product-for-life forms get no global navigation entry or
                // prebuilt form model.
                if (definition.Name.EqualsInsensitive(FormNameProductForLife) || definition.Name.EqualsInsensitive(FormNameProduct)) continue;
                var formNavigationModel = new FormNavigationElementModel
                {
                    Uuid = definition.Uuid,
                    FormElements = new List<FormElementBase>()
                };
                // The form navigation element and the navigation entry share the definition's
                // uuid, which ties the form model to its menu item.
                navigationProductLevel.FormElementNavigation.Add(formNavigationModel);
                var navigationModel = new NavigationElementModel
                {
                    Uuid = definition.Uuid,
                    Title = translationService.GetDynamicTranslation(definition.Title, rulebase, caseModel.Language, defaultLanguageCode),
                    Icon = FormPropertyExtractor.GetIconNameFromDefinition(definition),
                    Progress = 0,
                    Type = NavigationElementModelType.Base
                };
                caseLifeNavigation.NavigationModel.NavigationList.Add(navigationModel);
                // Prebuilds the conditional form model for this definition at the global life
                // index, using the injected condition evaluator.
                conditionBuilder.PrebuildFormModelForFormDefinition(definition, definition.Uuid, null, caseModel, GlobalLifeIndex, rulebase, conditionEvaluator);
            }
            return caseLifeNavigation;
        }
    }
}
