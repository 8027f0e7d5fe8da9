/*
 * Expands the visibility changes reported with an answer into one visibility entry per affected
 * question. GetListOfQuestionsFromVisibilityChanges runs GetListOfQuestionsFromSingleVisibility on
 * each change. That method picks either the main navigation form or the inline drilldown form and
 * resolves the element at the change's locator. GetListOfQuestionsFromVisibilityRecursive then
 * walks that element and collects the questions accepted by questionValidationFunc, with locators
 * built by DefinitionModelLocatorResolver. Both public methods remove duplicates and put entries
 * whose Visibility is true before those that are false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common.Core;
using JalleTro.Exceptions;
using JalleTro.Engine;

namespace JalleTro.Engine.Wrapper
{
    public static class ProcessAnswerModelExtensions
    {
        public static IList<ProcessQuestionModelVisibility> GetListOfQuestionsFromVisibilityChanges(this ProcessQuestionModel answer, System.Func<string, bool> questionValidationFunc, CaseModel caseModel, int lifeIndex, SyncResult rulebase, string navigationUuid)
        {
            List<ProcessQuestionModelVisibility> visibilityChanges = new List<ProcessQuestionModelVisibility>();

            // With no visibility changes, an empty list is returned and the rulebase is not
            // queried.
            if (!answer.VisibilityChanges.Any())
            {
                return visibilityChanges;
            }

            FormDefinitionModel form = rulebase.GetFormDefinitionByUuid(navigationUuid);
            // The answer's navigation index is used as the repeating index for every change that
            // has no inline locator.
            int? navigationIndex = answer.GetNavigationIndex();

            foreach (ProcessQuestionModelVisibility visibility in answer.VisibilityChanges)
            {
                IList<ProcessQuestionModelVisibility> questionsFromSingleVisibility = visibility.GetListOfQuestionsFromSingleVisibility(arg => questionValidationFunc.Invoke(arg),
                                                caseModel, lifeIndex, rulebase, navigationUuid, navigationIndex);

                visibilityChanges.AddRange(questionsFromSingleVisibility);
            }

            // OrderByDescending on the bool Visibility puts true entries first. It is a stable
            // sort, so entries with equal visibility keep their collected order.
            return visibilityChanges.Distinct().OrderByDescending(v => v.Visibility).ToList();
        }

        public static IList<ProcessQuestionModelVisibility> GetListOfQuestionsFromSingleVisibility(this ProcessQuestionModelVisibility visibility, System.Func<string, bool> questionValidationFunc,
            CaseModel caseModel, int lifeIndex, SyncResult rulebase, string navigationUuid, int? navigationIndex)
        {
            List<ProcessQuestionModelVisibility> visibilities = new List<ProcessQuestionModelVisibility>();
            FormDefinitionModel mainFormDefinition = rulebase.GetFormDefinitionByUuid(navigationUuid);

            var locator = visibility.Locator;

            string formUuid = navigationUuid;
            int? repeatingIndex = navigationIndex;
            FormDefinitionModel formDefinition = mainFormDefinition;

            // For an inline change, the locator is cut to the part after the inline locator and
            // one separator character. For example, Locator "ab/cd" with InlineLocator "ab" gives
            // start 0 + 2 + 1 = 3, leaving "cd". The form UUID and repeating index are then taken
            // from the inline locator instead of the navigation.
            if (!string.IsNullOrEmpty(visibility.InlineLocator))
            {
                int inlineIndex = visibility.Locator.IndexOf(visibility.InlineLocator, StringComparison.OrdinalIgnoreCase) + visibility.InlineLocator.Length + 1;
                var locatorWithoutInlinePart = visibility.Locator.Substring(inlineIndex);
                locator = locatorWithoutInlinePart;

                formUuid = visibility.InlineLocator.GetLastUuid();
                repeatingIndex = visibility.InlineLocator.TryToGetRepeatingIndex();
                formDefinition = rulebase.GetFormDefinitionByUuid(formUuid);
            }

            FormNavigationElementModel formModelByUuidAndIndex = caseModel.GetFormModelByUuidAndIndex(lifeIndex, formUuid, repeatingIndex);
            FormElementBase elementForLocator = FormModelLocatorResolver.GetElementForLocator(formModelByUuidAndIndex, locator, false, null);
            // The locator relative to the resolved form is used to resolve the element; the full
            // locator is the base of the locators built for nested questions.
            var list2 = GetListOfQuestionsFromVisibilityRecursive(elementForLocator, visibility, questionValidationFunc, formDefinition, mainFormDefinition, visibility.Locator, caseModel, lifeIndex, rulebase);

            visibilities.AddRange(list2);

            return visibilities.Distinct().OrderByDescending(v => v.Visibility).ToList();
        }

        private static IList<ProcessQuestionModelVisibility> GetListOfQuestionsFromVisibilityRecursive(FormElementBase elementForChangedVisibility, ProcessQuestionModelVisibility visibility, System.Func<string, bool> questionValidationFunc,
                                                                                                        FormDefinitionModel formDefinition, FormDefinitionModel mainFormDefinition, string locator, CaseModel caseModel, int lifeIndex, SyncResult rulebase)
        {
            List<ProcessQuestionModelVisibility> visibilities = new List<ProcessQuestionModelVisibility>();

            // A question is reported only if questionValidationFunc accepts its UUID. Its
            // visibility is the change's visibility combined with AND against its current
            // IsVisible, so a change to visible still reports a hidden question as hidden.
            FormElementQuestion question = elementForChangedVisibility as FormElementQuestion;
            if (question != null)
            {
                if (questionValidationFunc.Invoke(question.Uuid))
                {
                    // Without an inline locator, the current locator is passed, including any
                    // repeating indexes appended below. With one, the change's full locator is
                    // passed and those indexes are not used.
                    string parentLocatorToPassToResolver = string.IsNullOrEmpty(visibility.InlineLocator) ? locator : visibility.Locator;
                    string locatorForElementUuid = DefinitionModelLocatorResolver.BuildLocatorForElementUuid(formDefinition, question.Uuid, parentLocatorToPassToResolver, visibility.InlineLocator);
                    visibilities.Add(new ProcessQuestionModelVisibility { Locator = locatorForElementUuid, Visibility = visibility.Visibility && question.IsVisible, InlineLocator = visibility.InlineLocator, NavigationLocator = visibility.NavigationLocator });
                }
            }

            FormElementSection formElementSection = elementForChangedVisibility as FormElementSection;
            if (formElementSection != null)
            {
                // Plain sections recurse with the same locator; no index segment is added for
                // them.
                foreach (FormElementBase nestedForm in formElementSection.ChildElements)
                {
                    IList<ProcessQuestionModelVisibility> recursionList = GetListOfQuestionsFromVisibilityRecursive(nestedForm, visibility, questionValidationFunc, formDefinition, mainFormDefinition, locator, caseModel, lifeIndex, rulebase);
                    visibilities.AddRange(recursionList);
                }
            }

            FormElementRepeatingContainer formElementRepeatingContainer = elementForChangedVisibility as FormElementRepeatingContainer;
            if (formElementRepeatingContainer != null)
            {
                foreach (FormElementSection nestedForm in formElementRepeatingContainer.RepeatingInstances)
                {
                    // Each repeating instance appends its index; for example, "X" with instance 2
                    // becomes "X[2]". A container nested inside that instance then builds on
                    // "X[2]", giving for example "X[2][0]".
                    string newLocator = $"{locator}[{nestedForm.RepeatingIndex}]";
                    IList<ProcessQuestionModelVisibility> recursionList = GetListOfQuestionsFromVisibilityRecursive(nestedForm, visibility, questionValidationFunc, formDefinition, mainFormDefinition, newLocator, caseModel, lifeIndex, rulebase);
                    visibilities.AddRange(recursionList);
                }
            }

            return visibilities;
        }
    }
}
