using System.Collections.Generic;
using System.Linq;
using Common.Core;
using Common.Core.IoC;
using JalleTro.Engine;
using JalleTro.Engine.Interface;

namespace JalleTro.Engine.Wrapper
{
    /// <summary>
    /// Class for finding form navigation placeholders for a drilldown
    /// </summary>
    public static class DrillDownPlaceholderFinder
    {
        #region Inline

        /// <summary>
        /// Model class for inline drilldown placeholder
        /// </summary>
        public class DrilldownPlaceholderModel
        {
            /// <summary>
            /// Gets or sets the enclosing inline container of the drilldown placeholder
            /// </summary>
            /// <value>
            /// The enclosing container.
            /// </value>
            public FormElementInlineContainer InlineContainer { get; set; }

            /// <summary>
            /// Gets or sets the locator of the inline element
            /// </summary>
            /// <value>
            /// The inline locator.
            /// </value>
            public string InlineLocator { get; set; }

            /// <summary>
            /// Gets or sets the affected form.
            /// </summary>
            /// <value>
            /// The affected form.
            /// </value>
            public FormNavigationElementModel AffectedForm { get; set; }
        }

        /// <summary>
        /// Gets a placeholder for a drilldown
        /// </summary>
        /// <param name="drilldownModel">Model of drilldown</param>
        /// <param name="answerLocator">Locator of the drilldown</param>
        /// <param name="caseModel">Case</param>
        /// <param name="lifeIndex">Index of life</param>
        /// <param name="rulebaseSync">Rulebase</param>
        /// <param name="isForDeactivation">If true, the search is for deactivation</param>
        /// <param name="deactivatedDDFs">List of already deactivated drill downs</param>
        /// <returns></returns>
        public static DrilldownPlaceholderModel GetPlaceholderForDrilldown(FormNavigationElementDrilldownModel drilldownModel, string answerLocator, CaseModel caseModel, int lifeIndex, IRulebaseSyncResult rulebaseSync, bool isForDeactivation, IList<FormNavigationElementDrilldownModel> deactivatedDDFs = null)
        {
            var rulebase = rulebaseSync as SyncResult;
            var questionUuid = drilldownModel.ActivationQuestionSource;
            var ddfIndex = drilldownModel.DrilldownIndex;
            // questionUuid and ddfIndex go in by ref and may come back as the activation question
            // and index of the outermost drilldown in the chain. Only those rewritten values are
            // searched for below.
            var formModel = GetFormModelForQuestionUuid(caseModel, lifeIndex, rulebase, deactivatedDDFs, ref questionUuid, ref ddfIndex);
            var formDefinition = rulebase.GetFormDefinitionByUuid(formModel?.Uuid);
            var found = false;
            var inlineContainer = formModel == null ? null : FindInlineContainerForDDFRecursive(formModel.FormElements, drilldownModel, questionUuid, ddfIndex, answerLocator, formDefinition, caseModel, lifeIndex, rulebase, isForDeactivation, ref found);
            // A locator is built only when a container was found. Otherwise both the container and
            // the locator stay null.
            var locator = inlineContainer == null ? null : FormModelLocatorResolver.BuildLocatorForFormElement(inlineContainer, formModel);

            return new DrilldownPlaceholderModel
            {
                InlineContainer = inlineContainer,
                InlineLocator = locator,
                AffectedForm = formModel
            };
        }

        /// <summary>
        /// Gets the form model for a question UUID
        /// </summary>
        /// <param name="caseModel">Case</param>
        /// <param name="lifeIndex">Life index</param>
        /// <param name="rulebase">Rulebase</param>
        /// <param name="deactivatedDDFs">List of already deactivated DDFs</param>
        /// <param name="questionUuid">Question UUID</param>
        /// <param name="ddfIndex">Index of the drilldown in the dataaccess array</param>
        /// <returns>Form Model</returns>
        private static FormNavigationElementModel GetFormModelForQuestionUuid(CaseModel caseModel, int lifeIndex, SyncResult rulebase, IList<FormNavigationElementDrilldownModel> deactivatedDDFs, ref string questionUuid, ref int ddfIndex)
        {
            var formDefinition = rulebase.GetFormDefinitionForQuestionUuid(questionUuid, caseModel, lifeIndex);
            // Single throws unless exactly one form model exists for this life.
            var formElementDefinition = caseModel.FormModels.Single(f => f.LifeIndex == lifeIndex).FormElementNavigation.FirstOrDefault(f => f.Uuid.EqualsInsensitive(formDefinition?.Uuid));

            //If the form definition is null, we cannot find the question anymore.
            //So we try to search in the deactivated drill downs manually
            if (formDefinition == null && deactivatedDDFs != null)
            {
                // The first deactivated drilldown whose definition contains the question wins.
                foreach (var deactivatedDdf in deactivatedDDFs)
                {
                    var formDefinitionForClassifier = rulebase.GetFormDefinitionByUuid(deactivatedDdf.Uuid);
                    if (formDefinitionForClassifier.HasQuestionWithUuid(questionUuid))
                    {
                        formDefinition = formDefinitionForClassifier;
                        formElementDefinition = deactivatedDdf;
                        break;
                    }
                }
            }

            // If the question's form is itself a drilldown, the search moves up to that
            // drilldown's activation question and index, and repeats until a base form or null is
            // reached.
            if (formElementDefinition is FormNavigationElementDrilldownModel)
            {
                var ddfModel = formElementDefinition as FormNavigationElementDrilldownModel;
                questionUuid = ddfModel.ActivationQuestionSource;
                ddfIndex = ddfModel.DrilldownIndex;
                return GetFormModelForQuestionUuid(caseModel, lifeIndex, rulebase, deactivatedDDFs, ref questionUuid, ref ddfIndex);
            }
            return formElementDefinition;
        }

        /// <summary>
        /// Recursively finds the inline container element
        /// </summary>
        /// <param name="formElements">List of form elements</param>
        /// <param name="drilldownModel">Drilldown model</param>
        /// <param name="activationQuestionUuid">UUID of activation question</param>
        /// <param name="activationIndex">Index of drilldown</param>
        /// <param name="answerLocator">Answer locator</param>
        /// <param name="formDefinition">Form definition</param>
        /// <param name="caseModel">Case</param>
        /// <param name="lifeIndex">Life index</param>
        /// <param name="rulebase">Rulebase</param>
        /// <param name="isForDeactivation">If true, the search is for deactivation  - i.e. ignore visibility</param>
        /// <param name="found">Output parameter, if the element has been found</param>
        /// <returns>The inline container</returns>
        private static FormElementInlineContainer FindInlineContainerForDDFRecursive(IList<FormElementBase> formElements, FormNavigationElementDrilldownModel drilldownModel, string activationQuestionUuid, int activationIndex, string answerLocator, FormDefinitionModel formDefinition, CaseModel caseModel, int lifeIndex, SyncResult rulebase, bool isForDeactivation, ref bool found)
        {
            foreach (var formElement in formElements)
            {
                // Hidden elements are skipped only for activation. A drilldown being deactivated
                // may sit in a part of the form that is now hidden, so deactivation searches
                // everything.
                if (!formElement.IsVisible && !isForDeactivation)
                {
                    continue;
                }

                // found is sticky because of |=. Once the activation question has been seen
                // anywhere earlier in the walk, including inside nested drilldown forms, every
                // later inline container with a matching classifier qualifies, so the element
                // order decides which container is returned.
                found |= formElement.Uuid.Equals(activationQuestionUuid);
                              
                if (formElement is FormElementInlineContainer)
                {
                    var inlineContainer = formElement as FormElementInlineContainer;

                    if (inlineContainer.InlineInstances == null)
                    {
                        // A null instance list is replaced on the case model itself, so the loop
                        // and the Contains check below can rely on a list.
                        inlineContainer.InlineInstances = new List<int>();                     
                    }

                    foreach (var inlineInstance in inlineContainer.InlineInstances)
                    {
                        //search for drilldown pages in loaded models based on classifier type, because the drilldown page might be opened in other inline container, too
                        var formModels = caseModel.GetFormModelsDDFByClassifier(lifeIndex, inlineInstance, inlineContainer.ClassifierTypeUuid);
                       
                        if (formModels != null)
                        {
                            foreach (var formModel in formModels)
                            {
                                // recursive search for nested ddfs
                                FindInlineContainerForDDFRecursive(formModel.FormElements, drilldownModel, activationQuestionUuid, activationIndex, answerLocator, rulebase.GetFormDefinitionByUuid(formModel.Uuid), caseModel, lifeIndex, rulebase, isForDeactivation, ref found);
                            }
                        }
                    }

                    // This check runs after the container's instances have been searched, so a hit
                    // inside a nested drilldown already counts. Both the found flag and an equal
                    // classifier are required.
                    if (found && inlineContainer.ClassifierTypeUuid.EqualsInsensitive(drilldownModel.ClassifierTypeUuid))
                    {
                        // When deactivating, the container must also hold the drilldown's index
                        // among its instances. Otherwise the first matching container is enough.
                        if (!isForDeactivation || inlineContainer.InlineInstances.Contains(drilldownModel.DrilldownIndex))
                        {                         
                            return inlineContainer;
                        }
                    }
                }

                if (formElement is FormElementSection)
                {
                    var section = formElement as FormElementSection;
                    var inlineContainer = FindInlineContainerForDDFRecursive(section.ChildElements, drilldownModel, activationQuestionUuid, activationIndex, answerLocator, formDefinition, caseModel, lifeIndex, rulebase, isForDeactivation, ref found);
                    if (inlineContainer != null)
                    {
                        return inlineContainer;
                    }
                }

                if (formElement is FormElementRepeatingContainer)
                {
                    var repeatingContainer = formElement as FormElementRepeatingContainer;
                    var sectionDefinition = formDefinition.MainSection.GetDefinitionByUuid(repeatingContainer.Uuid) as SectionDefinitionModel;
                    var isTargetContainer = string.Equals(sectionDefinition.ResolveClassifierForRepeatingSection(rulebase), drilldownModel.ClassifierTypeUuid);

                    foreach (FormElementSection repeatingInstance in repeatingContainer.RepeatingInstances)
                    {
                        // The repeating container for the drilldown's own classifier is matched by
                        // the activation index.
                        var isSectionWithActivationIndex = isTargetContainer && repeatingInstance.RepeatingIndex == activationIndex;
                        // Any other repeating container is matched by the repeating index parsed
                        // from the answer locator.
                        var isSectionWithMatchingLocatorIndex = !isTargetContainer && (LocatorUtils.TryToGetRepeatingIndex(answerLocator) == repeatingInstance.RepeatingIndex);

                        //if within this repeating container instance is the searched element, we don't stop, because if we don't find it it has to be within a different repeating instance container
                        if (isSectionWithActivationIndex || isSectionWithMatchingLocatorIndex || isForDeactivation)
                        {
                            var inlineContainer = FindInlineContainerForDDFRecursive(repeatingInstance.ChildElements, drilldownModel, activationQuestionUuid, activationIndex, answerLocator, formDefinition, caseModel, lifeIndex, rulebase, isForDeactivation, ref found);
                            if (inlineContainer != null)
                            {
                                return inlineContainer;
                            }
                        }
                    }

                    //search in template in case there is no repeating instance, because was deleted
                    if (!repeatingContainer.RepeatingInstances.Any())
                    {
                        // The template search only updates found and never returns a container. It
                        // lets a question inside a deleted instance still mark the enclosing
                        // container.
                        FindInlineContainerForDDFRecursive(repeatingContainer.SectionTemplate.ChildElements, drilldownModel, activationQuestionUuid, activationIndex, answerLocator, formDefinition, caseModel, lifeIndex, rulebase, isForDeactivation, ref found);
                    }
                }
            }

            return null;
        }

        #endregion Inline

        #region Placeholder

        /// <summary>
        /// Created navigation entry for form of a drilldown
        /// </summary>
        /// <param name="drilldownModel">Drilldown model</param>
        /// <param name="caseModel">Case</param>
        /// <param name="lifeIndex">Life index</param>
        /// <param name="rulebaseSync">Rulebase</param>
        /// <param name="conditionEvaluator">Condition evaluator</param>
        public static void CreateNavigationForDrilldown(FormNavigationElementDrilldownModel drilldownModel, CaseModel caseModel, int lifeIndex, IRulebaseSyncResult rulebaseSync, IConditionEvaluator conditionEvaluator)
        {
            var rulebase = rulebaseSync as SyncResult;
            var formDefinition = rulebase.GetFormDefinitionByUuid(drilldownModel.Uuid);
            // The disclosed title takes precedence. Otherwise the definition title is translated,
            // with the rulebase default language as the fallback.
            var title = drilldownModel.DisclosedTitle ?? TranslationService.GetTranslation(formDefinition.Title, caseModel.Language, rulebase.GetDefaultLanguageCode());

            var existingFormNavModel = caseModel.GetNavigationModelDDFByUuid(lifeIndex, drilldownModel.DrilldownIndex, drilldownModel.Uuid);
            //if form already opened, just change title
            if (existingFormNavModel != null)
            {
                existingFormNavModel.Title = title;
                return;
            }

            var questionUuid = drilldownModel.ActivationQuestionSource;
            var ddfIndex = drilldownModel.DrilldownIndex;
            var formModel = GetFormModelForQuestionUuid(caseModel, lifeIndex, rulebase, null, ref questionUuid, ref ddfIndex);
            var position = GetDDFPositionInApplicationFormNavigation(conditionEvaluator, rulebase, caseModel, lifeIndex, drilldownModel.ClassifierTypeUuid, formModel?.Uuid);
            // A position of -1 means no usable placeholder was found, and nothing is inserted.
            if (position != -1)
            {
                var ddfNavigationModel = new NavigationElementModel
                {
                    Uuid = drilldownModel.Uuid,
                    Title = title,
                    Icon = FormPropertyExtractor.GetIconNameFromDefinition(formDefinition),
                    Progress = FormProgressCalculator.CalculateProgress(drilldownModel, rulebase, caseModel, lifeIndex),
                    Type = NavigationElementModelType.Drilldown,
                    Index = drilldownModel.DrilldownIndex
                };
                caseModel.NavigationModels.Single(n => n.LifeIndex == lifeIndex).NavigationModel.NavigationList.Insert(position, ddfNavigationModel);
            }
        }

        /// <summary>
        /// Gets the position for the form navigation element for the drilldown with given Uuid and type. The Position is dependent on base forms and
        /// already instanciated drilldowns.
        /// </summary>
        /// <param name="conditionEvaluator">Condition evaluator</param>
        /// <param name="rulebase">Rulebase</param>
        /// <param name="caseModel">Case</param>
        /// <param name="lifeIndex">Life index</param>
        /// <param name="formClassifierUuid">UUID for form classifier</param>
        /// <param name="triggerFormUuid">UUID of form triggering the drilldown</param>
        /// <returns>Position</returns>
        private static int GetDDFPositionInApplicationFormNavigation(IConditionEvaluator conditionEvaluator, SyncResult rulebase, CaseModel caseModel, int lifeIndex, string formClassifierUuid, string triggerFormUuid)
        {
            var lifeNavigationModel = caseModel.NavigationModels.Single(l => l.LifeIndex == lifeIndex);
            // Under the bootstrap application form there are no placeholders, so the drilldown is
            // appended at the end.
            if (lifeNavigationModel.NavigationModel.ApplicationFormUuid.EqualsInsensitive("Bootstrap_Form"))
            {
                return lifeNavigationModel.NavigationModel.NavigationList.Count;
            }

            var applicationForm = rulebase.ApplicationForms.SingleOrDefault(a => a.Uuid.EqualsInsensitive(lifeNavigationModel.NavigationModel.ApplicationFormUuid));

            // Only placeholders of this classifier whose condition currently holds are considered.
            // The query is deferred, so the conditions are evaluated again on each Count and
            // FirstOrDefault.
            var ddfPlaceholders = applicationForm?.Elements.Where(e =>
                e.Type == ApplicationFormElementType.Drilldown &&
                e.DrilldownClassifierType.Uuid.EqualsInsensitive(formClassifierUuid) &&
                conditionEvaluator.EvaluateCondition(e.ConditionalObject, null));

            var triggeringForm = applicationForm?.Elements.FirstOrDefault(e =>
            string.Equals(triggerFormUuid, e.FormDefinition?.Uuid));

            var ddfPlaceholder = ddfPlaceholders?.FirstOrDefault();

            // With several placeholders, the first one by Index after the triggering form is
            // taken. For example, placeholders at 3 and 7 with the trigger at 5 give 7.
            if (ddfPlaceholders != null && ddfPlaceholders.Count() > 1)
            {
                ddfPlaceholder = ddfPlaceholders.OrderBy(d => d.Index).FirstOrDefault(p => p.Index > triggeringForm?.Index);
            }

            //if there is not proper placeholder stop insertion
            if (ddfPlaceholder == null || ddfPlaceholder.Index < triggeringForm?.Index)
            {
                return -1;
            }

            // The anchor is the next base form after the placeholder that already has a navigation
            // entry. Base forms without an entry are skipped.
            var nextBaseForm = applicationForm?.Elements.Where(e =>
                    (e.Type == ApplicationFormElementType.Base) &&
                    (lifeNavigationModel.NavigationModel.NavigationList.Any(n => n.Uuid.EqualsInsensitive(e.FormDefinition.Uuid))) &&
                    (e.Index > ddfPlaceholder?.Index))
                    .OrderBy(a => a.Index).FirstOrDefault();

            if (nextBaseForm == null)
            {
                // With no later base form in the navigation, the drilldown goes to the end of the
                // list.
                return lifeNavigationModel.NavigationModel.NavigationList.Count;
            }

            var navigationElement = lifeNavigationModel.NavigationModel.NavigationList.Single(f => f.Uuid.EqualsInsensitive(nextBaseForm.FormDefinition.Uuid));
            // Inserting at this index puts the drilldown directly before that base form and shifts
            // the base form down by one.
            return lifeNavigationModel.NavigationModel.NavigationList.IndexOf(navigationElement);
        }

        #endregion Placeholder
    }
}
