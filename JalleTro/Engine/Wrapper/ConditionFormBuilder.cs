/*
 * Builds a per-life tree of form elements whose visibility comes from evaluated conditions, and
 * keeps that tree and the navigation in step as answers change. PrebuildFormModelForFormDefinition
 * finds the navigation entry for a life and picks the data entity that conditions run against,
 * which is a repeating instance for drilldowns. It then walks the section definitions recursively,
 * evaluating each question and section condition. EvaluateConditionFormVisibility first builds the
 * cached dependency maps for the form, then for each changed answer recomputes dependent question
 * visibility, reported through a callback, and adds or removes dependent base forms. The maps and
 * the uuid they were built for are instance state shared across calls, so RebuildDependencies must
 * run before the Process methods read them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common.Core;
using Common.Core.Logging;
using JalleTro.Engine;
using JalleTro.Engine.Interface;

namespace JalleTro.Engine.Wrapper
{
	public class ConditionFormBuilder : IConditionFormBuilder
	{
		private static readonly ILogger Logger = LogManager.GetLogger<ConditionFormBuilder>();
		/// <summary>
		/// Uuid of the main section the maps were last built for; RebuildDependencies compares
		/// against it to skip rebuilding when the same form is evaluated again.
		/// </summary>
		private string currentDependencyUuid;
		/// <summary>
		/// Attribute key to uuids of application form elements whose conditions read it; keys are
		/// matched case-insensitively by scanning, not by dictionary lookup.
		/// </summary>
		private IDictionary<string, IList<string>> attributeToFormDependencyMap;
		/// <summary>
		/// Attribute key to uuids of question or section definitions whose conditions depend on
		/// that attribute.
		/// </summary>
		private IDictionary<string, IList<string>> attributeToQuestionDependencyMap;
		/// <summary>
		/// Question uuid to the attribute it answers; this is the first hop from a changed answer
		/// to its dependents.
		/// </summary>
		private IDictionary<string, string> questionAttributeMap;

		/// <summary>
		/// If the entry already has form elements they are returned unchanged; otherwise
		/// FormElements is filled in place and the same object is returned.
		/// </summary>
		public FormNavigationElementModel PrebuildFormModelForFormDefinition(FormDefinitionModel formDefinition, string navigationUuid, int? navigationIndex, CaseModel caseModel, int lifeIndex, SyncResult rulebase, IConditionEvaluator conditionEvaluator)
		{
			// With no navigationIndex the first test short-circuits, so the drilldown cast only
			// runs when an index is given; Single throws when zero or several entries match.
			var formModel = caseModel.FormModels
				.Single(d => d.LifeIndex == lifeIndex)
				.FormElementNavigation
				.Single(f => f.Uuid.EqualsInsensitive(navigationUuid) && 
				             (!navigationIndex.HasValue || ((FormNavigationElementDrilldownModel)f).DrilldownIndex == navigationIndex));

			// This early return lets a second call for the same entry return the cached tree
			// without re-evaluating any condition.
			if (formModel.FormElements.Any())
			{
				return formModel;
			}
            
            var contextEntity = caseModel.DataModel.GetLife(lifeIndex);
            var drilldownModel = formModel as FormNavigationElementDrilldownModel;
		    // For a drilldown the context narrows to the repeating instance: entity definition by
		    // classifier type, then the life's child container for that definition, then the
		    // instance with the matching RepeatableIndex; any missing step yields a null context
		    // through the ?. chain.
		    if (navigationIndex != null && drilldownModel != null)
		    {
			    var entity = rulebase.GetRootDataModel().EntityDefinitions.SingleOrDefault(e => drilldownModel.ClassifierTypeUuid.EqualsInsensitive(e.ClassifierTypeUuid));
		        contextEntity =
		            ((contextEntity?.ChildEntities.SingleOrDefault(
		                e => e.DefinitionUuid.EqualsInsensitive(entity?.Uuid)) as DataEntityContainer)?.RepeatingInstances.SingleOrDefault(
		                    r => r.RepeatableIndex == navigationIndex));
		    }

            // The evaluator must hold the rulebase, case and life before the EvaluateCondition
            // calls made by the recursive build below.
            conditionEvaluator.SetCurrentRulebaseAndCase(rulebase, caseModel, lifeIndex);

		    // Captured so each repeating section found during recursion gets its first instance
		    // index from the case model.
		    Func<SectionDefinitionModel, int> getIndexFunc = sectionDefinition => caseModel.GetNextIndexForSection(lifeIndex, rulebase, sectionDefinition);

		    BuildFormModelWithVisibility(formDefinition.MainSection, formModel.FormElements, contextEntity, conditionEvaluator, rulebase, getIndexFunc);

			return formModel;
		}

		public void EvaluateConditionFormVisibility(IList<ProcessQuestionModel> changedAnswers, string navigationUuid, IRulebaseSyncResult syncResult, CaseModel caseModel, int lifeIndex, IConditionEvaluator conditionEvaluator, ITranslationService translationService, Action<ProcessQuestionModel, ProcessQuestionModelVisibility> visibilityCallback)
		{
		    var rulebase = (SyncResult) syncResult;
		    var definition = rulebase.GetFormDefinitionByUuid(navigationUuid);

			// Dependencies are keyed to the main section, so repeated calls for the same form
			// reuse the cached maps.
			RebuildDependencies(definition.MainSection, syncResult, caseModel.GetApplicationUuidForLife(lifeIndex));

            foreach (var answer in changedAnswers)
			{
				// Question processing runs first because for inline answers it merges the inline
				// dependencies into the shared maps, which the form-level lookup on the next line
				// then also sees.
				ProcessConditionForQuestion(answer, definition, caseModel, lifeIndex, rulebase, conditionEvaluator, visibilityCallback);
				ProcessConditionsForForms(answer, caseModel, lifeIndex, rulebase, conditionEvaluator, translationService);
			}
		}

		private void ProcessConditionsForForms(ProcessQuestionModel answer, CaseModel caseModel, int lifeIndex, IRulebaseSyncResult syncResult, IConditionEvaluator conditionEvaluator, ITranslationService translationService)
		{
			// Two hops: answer uuid to attribute, then attribute to dependent form uuids;
			// SelectMany merges the lists of keys that differ only by case.
			var question = questionAttributeMap.SingleOrDefault(a => a.Key.EqualsInsensitive(answer.Uuid));
			var dependentForms = attributeToFormDependencyMap.Where(a => a.Key.EqualsInsensitive(question.Value)).SelectMany(d => d.Value).ToList();
			if (dependentForms == null || !dependentForms.Any()) return;

            var rulebase = (SyncResult)syncResult;
		    var applicationFormUuid = caseModel.GetApplicationUuidForLife(lifeIndex);
            var applicationForm = rulebase.ApplicationForms.Single(a => a.Uuid.EqualsInsensitive(applicationFormUuid));
		    var navigationModel = caseModel.NavigationModels.Single(n => n.LifeIndex == lifeIndex).NavigationModel;
		    var formNavigationModel = caseModel.FormModels.Single(n => n.LifeIndex == lifeIndex);

            foreach (var dependableFormUuid in dependentForms)
			{
			    Logger.Debug($"ProcessConditionsForForms {dependableFormUuid}");
                var form = applicationForm.Elements.SingleOrDefault(f => f.Uuid.EqualsInsensitive(dependableFormUuid));
			    // Only base forms are toggled; other element types are left untouched.
			    if (form.Type == ApplicationFormElementType.BaseForm)
			    {
			        var newValue = conditionEvaluator.EvaluateCondition(form.ConditionalObject);
			        var existingForm = formNavigationModel.FormElementNavigation.Any(f => f.Uuid.EqualsInsensitive(form.FormDefinition.Uuid));
			        // Condition false while the form is present removes it; true while absent
			        // inserts it; in the other two cases nothing changes.
			        if (!newValue && existingForm)
			        {
			            caseModel.RemoveFormAndNavigationByUuid(lifeIndex, form.FormDefinition.Uuid, null);
			        }
			        else if (newValue && !existingForm)
			        {
			            var formDefinition = rulebase.GetFormDefinitionByUuid(form.FormDefinition.Uuid);
			            var navigationElementModel = CaseModelExtensions.CreateNavigationModelForForm(form.FormDefinition.Uuid, rulebase, caseModel.Language, rulebase.GetDefaultLanguageCode(), translationService);
                        // Computed before the insert, so the index reflects the navigation list as
                        // it was.
                        var indexInApplicationForm = GetPositionInApplicationFormNavigation(applicationForm, form, navigationModel);
			            navigationModel.NavigationList.Insert(indexInApplicationForm, navigationElementModel);
			            var formNavigationElementModel = new FormNavigationElementModel { Uuid = formDefinition.Uuid, FormElements = new List<FormElementBase>() };
                        // Added with an empty element list before the prebuild call, which looks
                        // the entry up with Single and, finding no elements, fills it instead of
                        // returning early.
                        formNavigationModel.FormElementNavigation.Add(formNavigationElementModel);
			            PrebuildFormModelForFormDefinition(formDefinition, navigationElementModel.Uuid, navigationElementModel.Index, caseModel, lifeIndex, rulebase, conditionEvaluator);
                    }
                }
			}
		}

		/// <summary>
		/// Keeps application form order: the new entry goes just before the next later base form
		/// already in navigation. Example: forms with indexes 1, 2 and 3, where 1 and 3 are listed
		/// and 2 becomes visible; the next present base form after 2 is 3, so 2 is inserted at the
		/// list position of 3.
		/// </summary>
		private int GetPositionInApplicationFormNavigation(ApplicationFormModel appForm, ApplicationFormElementModel formElement, NavigationModel navigationModel)
		{
			var nextBaseForm = appForm?.Elements.Where(e => e.Type == ApplicationFormElementType.BaseForm && e.Index > formElement.Index && navigationModel.NavigationList.Any(f => f.Uuid.EqualsInsensitive(e.FormDefinition.Uuid))).OrderBy(a => a.Index).FirstOrDefault();
		    // When no later base form is in the navigation, the entry is appended at the end of the list.
		    if (nextBaseForm == null) return navigationModel.NavigationList.Count; // no other forms

		    // Single throws if two navigation entries share that form uuid.
		    var nextFormNavigationElement = navigationModel.NavigationList.Single(f => f.Uuid.EqualsInsensitive(nextBaseForm.FormDefinition.Uuid));
		    return navigationModel.NavigationList.IndexOf(nextFormNavigationElement);
		}

		private void ProcessConditionForQuestion(ProcessQuestionModel answer, FormDefinitionModel formDefinition, CaseModel caseModel, int lifeIndex, SyncResult rulebase, IConditionEvaluator conditionEvaluator, Action<ProcessQuestionModel, ProcessQuestionModelVisibility> visibilityCallback)
		{
            // A non-empty inline locator switches the whole lookup to the inline form definition
            // and its navigation element.
            var isInlineForm = !string.IsNullOrEmpty(answer.InlineLocator);
			var inlineFormDefinition = isInlineForm ? rulebase.GetFormDefinitionByUuid(answer.InlineUuid) : formDefinition;
			var navigationElement = caseModel.GetFormModelElementForNavigationLocator(lifeIndex, isInlineForm ? answer.InlineLocator : answer.NavigationLocator);
			if (isInlineForm)
			{
				// Inline dependencies are merged into the shared maps and stay there until the
				// next rebuild replaces them.
				AddInlineDependencies(inlineFormDefinition.MainSection);
			}

            var question = questionAttributeMap.SingleOrDefault(a => a.Key.EqualsInsensitive(answer.Uuid));
            var dependentQuestions = attributeToQuestionDependencyMap.Where(a => a.Key.EqualsInsensitive(question.Value)).SelectMany(d => d.Value).ToList();
            if (dependentQuestions == null || !dependentQuestions.Any()) return;

            // Context falls back from the answer's root entity to the resolved root data entity
            // and finally to the locator string itself.
            var contextEntity = answer.RootEntity ?? CaseDataModelRootExtensions.GetRootDataEntity(answer.Locator, isInlineForm ? answer.InlineLocator : answer.NavigationLocator, caseModel, lifeIndex, rulebase, formDefinition) ?? (object)answer.Locator;
			foreach (var dependableQuestionUuid in dependentQuestions)
			{
				// Dependents that are not defined in the current or inline form are logged and
				// skipped rather than failing the whole update.
				var dependableQuestionModel = inlineFormDefinition.MainSection.GetDefinitionByUuid(dependableQuestionUuid) as ConditionFormElementModel;
			    if (dependableQuestionModel == null)
			    {
			        Logger.Warn($"Conditions: definition {dependableQuestionUuid} out of scope of current form {inlineFormDefinition.Uuid}");
			        continue;
			    }

			    // One definition can resolve to several locators, such as its copies in repeating
			    // instances; the condition is evaluated once and the same value is applied to each
			    // of them.
			    var locators = DefinitionModelLocatorResolver.BuildMultipleLocatorsForElementUuid(inlineFormDefinition, navigationElement, dependableQuestionUuid, answer.Locator, answer.InlineLocator);
				var newValue = conditionEvaluator.EvaluateCondition(dependableQuestionModel.ConditionalObject, contextEntity);
				foreach (var locator in locators)
				{
					// The inline locator, when present, takes precedence as the navigation
					// locator.
					var visibilityModel = new ProcessQuestionModelVisibility { Locator = locator, Visibility = newValue, NavigationLocator = answer.InlineLocator ?? answer.NavigationLocator, InlineLocator = answer.InlineLocator };
					answer.VisibilityChanges.Add(visibilityModel);
					visibilityCallback(answer, visibilityModel);
				}
			}
		}

		public void RebuildDependencies(SectionDefinitionModel mainSection, IRulebaseSyncResult rulebaseSyncResult, string applicationFormUuid, bool isForced = false)
		{
            // isForced bypasses the cache, and a missing map also triggers a rebuild even when the
            // uuid matches.
            if (isForced || !string.Equals(currentDependencyUuid, mainSection.Uuid) || attributeToQuestionDependencyMap == null || questionAttributeMap == null || attributeToFormDependencyMap == null)
            {
				// All three maps are replaced together through out parameters, then the uuid is
				// recorded so the next call for this section can skip the rebuild.
				ConditionDependencyBuilder.RebuildDependencies(mainSection, rulebaseSyncResult, applicationFormUuid, out attributeToQuestionDependencyMap, out questionAttributeMap, out attributeToFormDependencyMap);
                currentDependencyUuid = mainSection.Uuid;
			}
		}

		public void AddInlineDependencies(SectionDefinitionModel ddfSection)
		{
			ConditionDependencyBuilder.AddDependencies(ddfSection, ref attributeToQuestionDependencyMap, ref questionAttributeMap, ref attributeToFormDependencyMap);
		}

		/// <summary>
		/// Questions become leaf elements with evaluated visibility, and sections recurse through a
		/// callback into their children; children of hidden sections are still built and evaluated.
		/// Children that are neither questions nor sections are skipped.
		/// </summary>
		private void BuildFormModelWithVisibility(SectionDefinitionModel mainSectionDefinition, IList<FormElementBase> elementList, DataEntity contextEntity, IConditionEvaluator conditionEvaluator, SyncResult rulebase, Func<SectionDefinitionModel, int> getIndexFunc)
		{
			foreach (var child in mainSectionDefinition.ChildDefinitions)
			{
				var question = child as QuestionDefinitionModel;
				if (question != null)
				{
					FormElementQuestion questionFormElement = new FormElementQuestion { Uuid = question.Uuid, IsVisible = conditionEvaluator.EvaluateCondition(question.ConditionalObject, contextEntity) };
					elementList.Add(questionFormElement);
				}

				var sectionDefinition = child as SectionDefinitionModel;
				if (sectionDefinition != null)
				{

					var isVisible = conditionEvaluator.EvaluateCondition(sectionDefinition.ConditionalObject, contextEntity);
					Action<IList<FormElementBase>> createChildCallback = childList => BuildFormModelWithVisibility(sectionDefinition, childList, contextEntity, conditionEvaluator, rulebase, getIndexFunc);
					var formElement = BuildFormElementForDefinition(sectionDefinition, isVisible, createChildCallback, getIndexFunc);
					elementList.Add(formElement);
				}
			}
		}

		private FormElementBase BuildFormElementForDefinition(SectionDefinitionModel sectionDefinition, bool isVisible, Action<IList<FormElementBase>> createChildCallback, Func<SectionDefinitionModel, int> getIndexFunc)
		{
			// Inline wins over repeating when both flags are set; inline containers never call the
			// callback, so they get no children and an empty instance list.
			if (sectionDefinition.InLine)
			{
				return GetInlineContainer(sectionDefinition, isVisible);
			}

			if (sectionDefinition.Repeating)
			{
				return GetRepeatingContainer(sectionDefinition, isVisible, createChildCallback, getIndexFunc);
			}

			var formElementSection = new FormElementSection { Uuid = sectionDefinition.Uuid, ChildElements = new List<FormElementBase>(), IsVisible = isVisible };
			createChildCallback(formElementSection.ChildElements);
			return formElementSection;
		}

		private FormElementInlineContainer GetInlineContainer(SectionDefinitionModel sectionDefinition, bool isVisible)
		{
		    return new FormElementInlineContainer {
		        Uuid = sectionDefinition.Uuid,
		        ClassifierTypeUuid = sectionDefinition.ClassifierTypeUuid,
		        InlineInstances = new List<int>(),
		        IsVisible = isVisible
		    };
		}

		/// <summary>
		/// The container holds a template at index -1 and one first instance whose index comes from
		/// getIndexFunc; the callback runs for each, so the children are built and evaluated twice.
		/// </summary>
		private FormElementRepeatingContainer GetRepeatingContainer(SectionDefinitionModel sectionDefinition, bool isVisible, Action<IList<FormElementBase>> createChildCallback, Func<SectionDefinitionModel, int> getIndexFunc)
		{
		    var index = getIndexFunc(sectionDefinition);
			return new FormElementRepeatingContainer {
				Uuid = sectionDefinition.Uuid,
				IsVisible = isVisible,
                SectionTemplate = CreateTemplateSection(sectionDefinition, createChildCallback, -1), // start with template (index = -1)...
                RepeatingInstances = new List<FormElementSection> {
                    CreateTemplateSection(sectionDefinition, createChildCallback, index) // ...add the first repeating instance
                }
            };
		}

        private FormElementSection CreateTemplateSection(SectionDefinitionModel sectionDefinition, Action<IList<FormElementBase>> createChildCallback, int index)
        {
            // Template and instance sections are always visible; the section's own condition
            // result sits on the container instead.
            var formElementSection = new FormElementSection { Uuid = sectionDefinition.Uuid, ChildElements = new List<FormElementBase>(), RepeatingIndex = index, IsVisible = true };
            createChildCallback(formElementSection.ChildElements);

            return formElementSection;
        }
    }
}
