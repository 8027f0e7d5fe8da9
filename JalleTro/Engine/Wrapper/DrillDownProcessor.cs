/*
 * Decides which drill-down form a data entity's classifier type and type value activate, and keeps
 * the case's drill-down form models in step with that choice. ProcessDrilldown is the main path.
 * It filters the rulebase's drill-down definitions by classifier and benefit conditions and
 * resolves one form definition from the entity's type value. It then either toggles an existing
 * form whose title already shows the disclosure, or restores, retitles or creates a form.
 * Afterwards, another form at the same repeatable index that belongs to the classifier is handed
 * to a single-decision entity or parked under a sentinel index, and its extra attributes are
 * stripped from the entity.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common.Core;
using JalleTro.Engine.Interface;
using JalleTro.Exceptions;

namespace JalleTro.Engine.Wrapper
{
    public class DrillDownProcessor : IDrillDownProcessor
    {
        /// <summary>
        /// Sentinel drill-down index for forms parked by MarkDDFAsUnused; TryToRestoreOldDDFForm
        /// searches this index as a fallback, so a parked form and its navigation element can be
        /// reused instead of built again.
        /// </summary>
        private const int SingleDecisionIndex = -999;

        /// <summary>
        /// Used both to filter definitions and links by their conditions and, in CreateDDFForm,
        /// passed on to the condition form builder.
        /// </summary>
        private readonly IConditionEvaluator conditionEvaluator;
        private readonly IConditionFormBuilder conditionBuilder;
        /// <summary>
        /// Passed into every drill-down title update, together with the case language and the
        /// rulebase default language.
        /// </summary>
        private readonly ITranslationService translationService;

        public DrillDownProcessor(IConditionEvaluator conditionEvaluator, IConditionFormBuilder conditionBuilder, 
			ITranslationService translationService)
        {
            this.translationService = translationService;
            this.conditionBuilder = conditionBuilder;
            this.conditionEvaluator = conditionEvaluator;
        }

        /// <summary>
        /// Resolves the form definition activated by the entity's type value, with the same
        /// classifier filtering as ProcessDrilldown but without touching any case; it returns null
        /// when no definition or no type attribute matches.
        /// </summary>
        public FormDefinitionModel GetDrilldownDefinitionForEntity(DataEntity dataEntity, IRulebaseSyncResult rulebaseSyncResult, string applicationFormUuid)
        {
            // The cast throws InvalidCastException if the sync result is any other implementation.
            SyncResult rulebase = (SyncResult)rulebaseSyncResult;
            string classifierType = dataEntity.GetClassifierTypeForEntity(rulebase.GetRootDataModel());

            IList<DrillDownFormsDefinition> drilldownDefinitions = GetDrilldownFormsByClassifier(rulebase, classifierType);

            FormDefinitionModel formDefinition = GetFormDefinitionForEntity(dataEntity, rulebase, drilldownDefinitions);

            return formDefinition;
        }

        /// <summary>
        /// isVisibilityActivated null means a plain processing pass, while true or false means a
        /// visibility toggle; false only hides an existing form and never creates or moves one.
        /// </summary>
        public void ProcessDrilldown(DataEntity dataEntity, CaseModel caseModel, int lifeIndex, IRulebaseSyncResult rulebaseSyncResult, 
			string navigationUuid, Action<FormNavigationElementDrilldownModel> visibilityCallback, bool? isVisibilityActivated = default(bool?))
        {
            SyncResult rulebase = (SyncResult)rulebaseSyncResult;
            rulebase.GetFormDefinitionByUuid(navigationUuid);

            string classifierTypeUuid = dataEntity.GetClassifierTypeForEntity(rulebase.GetRootDataModel());
            // Single throws unless exactly one navigation model has this life index.
            string applicationFormUuid = caseModel.NavigationModels.Single(n => n.LifeIndex == lifeIndex).NavigationModel.ApplicationFormUuid;

            IList<DrillDownFormsDefinition> drilldownDefinitions = GetDrilldownFormsByClassifier(rulebase, classifierTypeUuid);

            FormDefinitionModel ddfFormDefinition = GetFormDefinitionForEntity(dataEntity, rulebase, drilldownDefinitions);

            // Snapshot of the uuid and disclosed title of each drill-down form already present for
            // this entity's index and classifier, used to tell whether the chosen form already
            // shows the current disclosure.
            var existingDDFForms = caseModel.GetFormModelsDDFByClassifier(lifeIndex, dataEntity.RepeatableIndex, classifierTypeUuid).Select(f => new Tuple<string, string>(f.Uuid, f.DisclosedTitle)).ToList();

            DataAttribute typeAttribute = dataEntity.GetTypeAttribute();
            // Passed to CreateDDFForDefinition, where true means an existing form is only retitled
            // and never created or restored.
            var isSingleDecision = DrilldownSingleDecisionHandler.IsSingleDecisionDuplicateEntity(dataEntity, caseModel, lifeIndex, rulebase, isVisibilityActivated);

            string sourceQuestionUuid = typeAttribute?.GetQuestionSourceUuid();
            bool isSameDisclosure = IsSameDisclosure(typeAttribute, ddfFormDefinition, existingDDFForms);

            if (isVisibilityActivated != null)
            {
                // Example: with isVisibilityActivated false and no type attribute, the first form
                // for the classifier is hidden even though the disclosure did not match.
                if (isSameDisclosure
                    || (typeAttribute == null && !isVisibilityActivated.Value))                    
                {
                    FormNavigationElementDrilldownModel drilldown =
                        caseModel.GetFormModelsDDFByClassifier(lifeIndex, dataEntity.RepeatableIndex, classifierTypeUuid).FirstOrDefault();
                    if (drilldown != null)
                    {
                        drilldown.IsVisible = isVisibilityActivated.Value;
                        // The activation source is rewritten only when the disclosure matched, so
                        // hiding an entity without a type attribute keeps the old source.
                        if (isSameDisclosure)
                        {
                            drilldown.ActivationQuestionSource = sourceQuestionUuid;
                        }

                        // The callback fires only when a form is shown, not when it is hidden.
                        if (isVisibilityActivated.Value && visibilityCallback != null)
                        {
                            visibilityCallback(drilldown);
                        }
                    }                               
                }
            }

            // Runs on plain passes and on activation when the disclosure differs; with true and a
            // matching disclosure the toggle block above has already handled everything.
            if (!isSameDisclosure && (isVisibilityActivated == null || isVisibilityActivated.Value))
            {
                if (ddfFormDefinition != null)
                {
                    CreateDDFForDefinition(ddfFormDefinition, dataEntity, classifierTypeUuid, rulebase, caseModel, 
						lifeIndex, sourceQuestionUuid, visibilityCallback, isSingleDecision);
                }

                var currentClassifierForm =
                    drilldownDefinitions.SingleOrDefault(d => d.ClassifierType.Uuid.EqualsInsensitive(classifierTypeUuid));
                // Runs even when no form definition was resolved, so a form previously shown for
                // this classifier can still be replaced or parked.
                HandleReplacementAndDDFMoveForSD(caseModel, lifeIndex, rulebase, currentClassifierForm, rulebase.GetRootDataModel(),
                    ddfFormDefinition?.Uuid, dataEntity);
            }
        }

        /// <summary>
        /// True only when the type value is disclosed, comes from at most one source or its last
        /// source is not of the Discolsed kind, and an existing form with the same uuid already
        /// carries that value as its title. An attribute with no sources yields false.
        /// </summary>
        private bool IsSameDisclosure(DataAttribute typeAttribute, FormDefinitionModel ddfFormDefinition, IList<Tuple<string, string>> existingDDFForms)
        {
            if (typeAttribute != null)
            {
                if (!string.IsNullOrEmpty(typeAttribute.Sources.LastOrDefault()?.DisclosedValue)
                    && !string.IsNullOrEmpty(typeAttribute.DisclosedValue))
                {
                    if (typeAttribute.Sources.Count <= 1 
                        || typeAttribute.Sources.Last().SourceType != AttributeSourceType.Discolsed)
                    {
                        // Without a resolved form definition there is nothing to compare titles
                        // with, so the result falls through to false.
                        if (ddfFormDefinition != null)
                            return existingDDFForms.Any(f => f.Item1.EqualsInsensitive(ddfFormDefinition.Uuid) &&
                                                         f.Item2.EqualsInsensitive(typeAttribute.DisclosedValue));
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// For a single-decision duplicate the form at the entity's index is only retitled, and
        /// nothing happens when it is absent; otherwise a restored form is preferred over a new
        /// one.
        /// </summary>
        private void CreateDDFForDefinition(FormDefinitionModel formDefinition, DataEntity entity, string classifier, SyncResult rulebase, CaseModel caseModel, 
			int lifeIndex, string sourceQuestionUuid, Action<FormNavigationElementDrilldownModel> visibilityCallback, bool isSingleDecision)
        {
            if (isSingleDecision)
            {
                FormNavigationElementDrilldownModel form =
                    caseModel.GetFormModelDDFByUuid(lifeIndex, entity.RepeatableIndex, formDefinition?.Uuid);
                if (form == null)
                {
                    return;
                }

                form.UpdateDrilldownFormTitle(entity, formDefinition, rulebase, caseModel.Language, 
                    rulebase.GetDefaultLanguageCode(), translationService);
                return;
            }

            if (!TryToRestoreOldDDFForm(caseModel, lifeIndex, rulebase, formDefinition, entity, visibilityCallback, sourceQuestionUuid))
            {
                // RepeatableIndex.Value throws InvalidOperationException when the entity has no
                // repeatable index.
                CreateDDFForm(formDefinition, classifier, entity.RepeatableIndex.Value, entity, rulebase, caseModel, lifeIndex, sourceQuestionUuid);
            }
        }

        /// <summary>
        /// Builds a visible drill-down form with no elements and titles it. It then appends it to
        /// the navigation of the form model for this life index, so the condition builder prebuilds
        /// elements against a case that already contains the new form.
        /// </summary>
        public FormNavigationElementDrilldownModel CreateDDFForm(FormDefinitionModel formDefinition, string classifierUuid, int repeatingIndex, DataEntity entity, 
			SyncResult rulebase, CaseModel caseModel, int lifeIndex, string questionSource)
        {
            FormNavigationElementDrilldownModel formModel = new FormNavigationElementDrilldownModel
            {
                Uuid = formDefinition.Uuid,
                DrilldownIndex = repeatingIndex,
                ClassifierTypeUuid = classifierUuid,
                ActivationQuestionSource = questionSource,
                IsVisible = true,
                FormElements = new List<FormElementBase>()
            };

            formModel.UpdateDrilldownFormTitle(entity, formDefinition, rulebase, caseModel.Language, rulebase.GetDefaultLanguageCode(), translationService);

            // Single throws unless exactly one form model has this life index.
            caseModel.FormModels.Single(f => f.LifeIndex == lifeIndex).FormElementNavigation.Add(formModel);

            conditionBuilder.PrebuildFormModelForFormDefinition(formDefinition, formDefinition.Uuid,
                repeatingIndex, caseModel, lifeIndex, rulebase, conditionEvaluator);
            return formModel;
        }

        /// <summary>
        /// Keeps, in rulebase order, each definition whose classifier uuid matches ignoring case
        /// and whose benefit conditions evaluate true against the rulebase.
        /// </summary>
        private IList<DrillDownFormsDefinition> GetDrilldownFormsByClassifier(SyncResult rulebase, string classifierTypeUuid)
        {
            return rulebase.DrilldownForms
                .Where(d => string.Equals(classifierTypeUuid, d.ClassifierType.Uuid, StringComparison.OrdinalIgnoreCase))
                .Where(d => conditionEvaluator.EvaluateBenefitConditions(d.Conditions, rulebase)).ToList();
        }

        private FormDefinitionModel GetFormDefinitionForEntity(DataEntity entity, SyncResult rulebase, IList<DrillDownFormsDefinition> drilldownDefinitions)
        {
            var dataModel = rulebase.GetRootDataModel();

            // Recomputes the classifier from the entity, which is the same value both callers
            // already passed as the filter for drilldownDefinitions.
            string classifier = entity.GetClassifierTypeForEntity(dataModel);

            DrillDownFormsDefinition drilldown =
                drilldownDefinitions.SingleOrDefault(d => d.ClassifierType.Uuid.EqualsInsensitive(classifier));

            var attributeType = entity.GetTypeAttribute();

            if (drilldown != null && attributeType != null)
            {
                // Keeps activation links whose classifier equals the type value and whose
                // condition holds, then the forms whose own condition holds. A non-string value
                // throws InvalidCastException, and SingleOrDefault throws if more than one form
                // survives.
                return
                    drilldown.FormActivationLinks.Where(f => f.Classifier.Uuid.EqualsInsensitive((string)attributeType.Value))
                        .Where(l => conditionEvaluator.EvaluateCondition(l.Condition, null))
                        .SelectMany(
                            l => l.Forms.Where(f => conditionEvaluator.EvaluateCondition(f.ConditionalObject, null))).SingleOrDefault();
            }
            return null;
        }

        /// <summary>
        /// Looks for a reusable form in a fixed order: at the entity's index, then parked at the
        /// sentinel index, then any hidden form with the uuid. When found, the form is moved to the
        /// entity's index, shown, given the activation source and retitled.
        /// </summary>
        private bool TryToRestoreOldDDFForm(CaseModel caseModel, int lifeIndex, SyncResult rulebase, FormDefinitionModel formDefinition, 
			DataEntity entity, Action<FormNavigationElementDrilldownModel> visibilityCallback, string activationQuestionUuid)
        {
            var form = caseModel.GetFormModelDDFByUuid(lifeIndex, entity.RepeatableIndex, formDefinition.Uuid) ??
                       caseModel.GetFormModelDDFByUuid(lifeIndex, SingleDecisionIndex, formDefinition.Uuid);
            var typeAttribute = entity.GetTypeAttribute();
            // The hidden-form fallback applies only when every type source is DDL, which also
            // holds for an attribute with no sources; the entity then adopts the found form's
            // drilldown index.
            if (form == null && typeAttribute != null &&
                typeAttribute.Sources.All(s => s.SourceType == AttributeSourceType.DDL))
            {
                form = caseModel.GetFormModelDDFByUuidAndVisibility(lifeIndex, formDefinition.Uuid, false);
                if (form != null)
                {
                    entity.RepeatableIndex = form.DrilldownIndex;
                }
            }

            if (form != null)
            {
                // Checked before DrilldownIndex is overwritten below, so a form revived from the
                // sentinel index also has its navigation element moved to the entity's index.
                if (form.DrilldownIndex == SingleDecisionIndex)
                {
                    NavigationElementModel navigationElement = caseModel.GetNavigationModelDDFByUuid(lifeIndex, SingleDecisionIndex, form.Uuid);
                    if (navigationElement != null)
                    {
                        navigationElement.Index = entity.RepeatableIndex.Value;
                    }
                }
                form.DrilldownIndex = entity.RepeatableIndex.Value;
                form.IsVisible = true;
                form.ActivationQuestionSource = activationQuestionUuid;

                // The callback sees the form after it is shown but before its title is updated.
                if (visibilityCallback != null)
                    visibilityCallback(form);

                form.UpdateDrilldownFormTitle(entity, formDefinition, rulebase, caseModel.Language, rulebase.GetDefaultLanguageCode(),
                    translationService);
            }

            return form != null;
        }

        /// <summary>
        /// Finds, among forms at the entity's index other than the newly chosen one, the form
        /// listed in this classifier's activation links. Attributes belonging to neither the
        /// entity's own definition nor the definition classified by the type value are treated as
        /// leftovers. They go to a single-decision entity when one exists, otherwise the form is
        /// parked, and in both cases they are removed from the entity.
        /// </summary>
        private void HandleReplacementAndDDFMoveForSD(CaseModel caseModel, int lifeIndex, SyncResult rulebase,
            DrillDownFormsDefinition drilldownDefinition, DataModel dataModel, string newFormUuid, DataEntity entity)
        {
            var formsForClassifier = caseModel.GetFormModelDDFsByIndex(lifeIndex, entity.RepeatableIndex)
                .Where(f => !f.Uuid.EqualsInsensitive(newFormUuid));
            if (formsForClassifier.Any() && drilldownDefinition != null)
            {
                // SingleOrDefault throws if two remaining forms at this index appear in the
                // definition's activation links.
                var currentClassifierForm = formsForClassifier.SingleOrDefault(currentForm =>
                        drilldownDefinition.FormActivationLinks.Any(formActivationLink =>
                            formActivationLink.Forms.Any(f => f.Uuid.Equals(currentForm.Uuid))));
                if (currentClassifierForm != null)
                {
                    var typeValue = entity.GetTypeAttribute()?.Value as string;
                    // Single throws unless exactly one entity definition has the entity's
                    // definition uuid.
                    var parentEntityDefinition = dataModel.EntityDefinitions.Single(e => e.Uuid.Equals(entity.DefinitionUuid));
                    // With an empty or non-string type value there is no drill-down definition, so
                    // every attribute outside the entity's own definition counts as a leftover.
                    var parentDrilldownDefinition = string.IsNullOrEmpty(typeValue)
                        ? null
                        : dataModel.EntityDefinitions.SingleOrDefault(e => string.Equals(typeValue, e.ClassifierUuid, StringComparison.OrdinalIgnoreCase));
                    var nonParentAttributes = entity.Attributes.Where(a => !parentEntityDefinition.AttributeDefinitions.Any(pa => pa.Uuid.Equals(a.DefinitionUuid))
                                                                           && (parentDrilldownDefinition == null || !parentDrilldownDefinition.AttributeDefinitions.Any(pd => pd.Uuid.Equals(a.DefinitionUuid))));

                    DataEntity singleDecisionEntity = DrilldownSingleDecisionHandler.GetEntityForSingleDecision(entity, caseModel, lifeIndex, rulebase, null, currentClassifierForm);
                    if (singleDecisionEntity != null)
                    {
                        DrilldownSingleDecisionHandler.HandleReplacementWithSingleDecision(singleDecisionEntity, currentClassifierForm, nonParentAttributes);
                    }
                    else
                    {
                        MarkDDFAsUnused(currentClassifierForm, entity.RepeatableIndex, caseModel, lifeIndex);
                    }
                    entity.Attributes.RemoveAll(a => nonParentAttributes.Any(p => p.DefinitionUuid.EqualsInsensitive(a.DefinitionUuid)));
                }
            }
        }

        /// <summary>
        /// Parks a form by giving it the sentinel index, hiding it and clearing its activation
        /// source. Its navigation element, looked up at the old repeatable index, moves to the
        /// sentinel index too, so TryToRestoreOldDDFForm can later revive both together.
        /// </summary>
        private void MarkDDFAsUnused(FormNavigationElementDrilldownModel currentClassifierForm, int? repeatableIndex, CaseModel caseModel, int lifeIndex)
        {
            currentClassifierForm.DrilldownIndex = SingleDecisionIndex;
            currentClassifierForm.IsVisible = false;
            currentClassifierForm.ActivationQuestionSource = null;

            NavigationElementModel navigationElement = caseModel.GetNavigationModelDDFByUuid(lifeIndex, repeatableIndex, currentClassifierForm.Uuid);
            if (navigationElement != null)
            {
                navigationElement.Index = SingleDecisionIndex;
            }
        }
    }
}
