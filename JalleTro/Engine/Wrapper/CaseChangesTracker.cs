/*
 * Records a snapshot of one life's navigation list, drilldown forms and completeness, then
 * compares the case against it after answers are processed. For drilldowns that appeared, vanished
 * or changed visibility, it updates the case model, and it writes navigation and completeness
 * changes onto the first answer in the context. SaveInitialState must run before
 * WriteChangesForEndState on the same context, because the second method reads the snapshot fields
 * and the completeness object the first one creates. The case must hold exactly one navigation
 * model and one form model for the context's LifeIndex, and the answers list must not be empty, or
 * Single and First throw.
 */
using System.Collections.Generic;
using System.Linq;
using Common.Core.Logging;
using JalleTro.Engine.Interface;
using JalleTro.Engine.Wrapper;

namespace JalleTro.Engine.Wrapper
{
    public class CaseChangesTracker : ICaseChangesTracker
    {
        private static readonly ILogger Logger = LogManager.GetLogger<CaseChangesTracker>();

        private readonly IAnswersContext answersContext;
        private readonly IApplicationFormBuilder formBuilder;
        private readonly IConditionEvaluator conditionEvaluator;

        /**
         * The reason why we don't have a model for this, and are using copies of Navigation / DDF models is because
         * if any of this data gets modified, we would end up with same changes
         * on our initial state. If we need to track other properties too. We could
         * make copies of entire models.
         **/

        private IList<NavigationElementModel> initialNavigationList;
        /// <summary>
        /// Snapshot of drilldown forms built by GetCurrentDrilldownState, holding new objects so
        /// that later edits to the live forms do not alter it.
        /// </summary>
        private IList<FormNavigationElementDrilldownModel> initialDdfFormList;
        public CaseChangesTracker(IAnswersContext answersContext, IApplicationFormBuilder formBuilder, IConditionEvaluator conditionEvaluator)
        {
            this.conditionEvaluator = conditionEvaluator;
            this.answersContext = answersContext;
            this.formBuilder = formBuilder;
        }

        /// <summary>
        /// Must be called before any answer changes the case; everything compared later comes from
        /// what it stores here.
        /// </summary>
        public void SaveInitialState()
        {
            var currentNavigationList = answersContext.CaseModel.NavigationModels
                                                      .Single(n => n.LifeIndex == answersContext.LifeIndex)
                                                      .NavigationModel
                                                      .NavigationList;

            // Only Uuid and Index are copied, the two fields that the later navigation comparison
            // matches on.
            initialNavigationList = currentNavigationList
                .Select(n => new NavigationElementModel {Uuid = n.Uuid, Index = n.Index})
                .ToList();
            initialDdfFormList = GetCurrentDrilldownState();

            // The old statuses are stored on the first answer; HandleCompletenessChanges later
            // fills in the new ones on this same object.
            answersContext.Answers.First().CompletenessUpdates = new CaseCompletenessModel
            {
                CaseCompletenessOld = GetCurrentCaseCompleteness(),
                CurrentLifeCompletenessOld = GetCurrentLifeCompleteness()
            };
        }

        /// <summary>
        /// Drilldown handling runs first and may add or remove navigations on the case before the
        /// navigation list is compared; completeness is read last, after both kinds of change.
        /// </summary>
        public void WriteChangesForEndState()
        {
            HandleDrilldownChanges();
            HandleNavigationChanges();
            HandleCompletenessChanges();
        }

        private void HandleCompletenessChanges()
        {
            // Relies on the object created in SaveInitialState; without that call this is null.
            var completenessUpdates = answersContext.Answers.First().CompletenessUpdates;
            completenessUpdates.CaseCompletenessNew = GetCurrentCaseCompleteness();
            completenessUpdates.CurrentLifeCompletenessNew = GetCurrentLifeCompleteness();
        }

        private void HandleNavigationChanges()
        {
            var newList = answersContext.CaseModel.NavigationModels
                .Single(n => n.LifeIndex == answersContext.LifeIndex)
                .NavigationModel
                .NavigationList;

            // An element counts as unchanged when the other list has one with the same Uuid and
            // Index; with initial (A,0),(B,0) and new (A,0),(B,1), (B,1) is reported activated and
            // (B,0) deactivated.
            if (!newList.SequenceEqual(initialNavigationList))
            {
                var activatedNavigations =
                    newList.Where(
                        e =>
                            !initialNavigationList.Any(
                                i => i.Uuid.Equals(e.Uuid) && i.Index == e.Index));
                var deactivatedNavigations =
                    initialNavigationList.Where(
                        e =>
                            !newList.Any(
                                i => i.Uuid.Equals(e.Uuid) && i.Index == e.Index));

                // Each difference becomes a navigation update on the first answer, flagged true
                // for activated and false for deactivated.
                foreach (var a in activatedNavigations)
                {
                    answersContext.Answers.First()
                        .NavigationUpdates.Add(new ProcessNavigationUpdate(a.Uuid, a.Index, a.Title, true));
                }

                foreach (var na in deactivatedNavigations)
                {
                    answersContext.Answers.First()
                        .NavigationUpdates.Add(new ProcessNavigationUpdate(na.Uuid, na.Index, na.Title, false));
                }
            }
        }


        private void HandleDrilldownChanges()
        {
            // Live references, not copies, so that title updates and later edits act on the case's
            // own drilldown objects.
            var newState = GetCurrentDrilldownState(true);
            var currentProcessQuestionModel = answersContext.Answers.First();
            var currentCaseModel = answersContext.CaseModel;
            var currentRulebase = answersContext.Rulebase as SyncResult;
            var currentLifeIndex = answersContext.LifeIndex;

            // The evaluator gets the current rulebase, case and life before
            // CreateNavigationForDrilldown is handed it below.
            conditionEvaluator.SetCurrentRulebaseAndCase(currentRulebase, currentCaseModel, currentLifeIndex);

            // First - find DDFs that are no longer activated
            var deactivatedDDFs = initialDdfFormList.Where(oldDDF =>
                !newState.Any(newDdf => IsDrilldownStateSame(oldDDF, newDdf))
            ).ToList();

            // deactivatedDDFs is a materialized list, passed whole to the placeholder finder on
            // each iteration alongside the single drilldown being removed.
            foreach (var deactivatedDDF in deactivatedDDFs)
            {
                var placeholder = DrillDownPlaceholderFinder.GetPlaceholderForDrilldown(deactivatedDDF, currentProcessQuestionModel.Locator,
                    currentCaseModel, currentLifeIndex, currentRulebase, true, deactivatedDDFs);

                // No inline container means the drilldown is shown as its own navigation entry, so
                // that entry is removed; otherwise it lives inside another form's container.
                if (placeholder.InlineContainer == null)
                {
                    currentCaseModel.RemoveNavigationForFormUuidAndIndex(currentLifeIndex, deactivatedDDF.Uuid, deactivatedDDF.DrilldownIndex);
                }
                else
                {
                    // Removes the index by value, not by position: index 3 is removed wherever it
                    // sits in the list.
                    placeholder.InlineContainer.InlineInstances.Remove(deactivatedDDF.DrilldownIndex);

                    // Remove section that corresponds to that DDF
                    var section = placeholder.InlineContainer.ChildElements?.FirstOrDefault(c => c.RepeatingIndex == deactivatedDDF.DrilldownIndex);

                    if (section != null)
                    {
                        placeholder.InlineContainer.ChildElements.Remove(section);
                    }

                    // The containing form's contents changed, so its navigation progress is
                    // recalculated.
                    UpdateNavigationProgressForDdf(placeholder.AffectedForm, currentCaseModel, currentLifeIndex, currentRulebase);

                    // An answer describing the change is only built when the affected form is the
                    // one the request is on.
                    if (string.Equals(answersContext.NavigationUuid, placeholder.AffectedForm.Uuid))
                    {
                        DrilldownAnswerBuilder.BuildDeactivationAnswerForDDF(currentProcessQuestionModel, deactivatedDDF, placeholder.InlineLocator);
                    }
                }
            }

            // New drilldowns are those with no matching entry in the snapshot under
            // IsDrilldownStateSame.
            var activatedDDFs = newState.Where(newDDF =>
                !initialDdfFormList.Any(oldDDF => IsDrilldownStateSame(oldDDF, newDDF)));

            foreach (var activatedDDF in activatedDDFs)
            {
                // The form title is updated on the live object before the drilldown is placed.
                formBuilder.UpdateFormTitle(activatedDDF, answersContext.CaseModel, answersContext.LifeIndex, currentRulebase);

                var placeholder = DrillDownPlaceholderFinder.GetPlaceholderForDrilldown(activatedDDF, currentProcessQuestionModel.Locator,
                    currentCaseModel, currentLifeIndex, currentRulebase, false);

                // Mirror of the removal branch: a drilldown without an inline container gets its
                // own navigation entry.
                if (placeholder.InlineContainer == null)
                {
                    DrillDownPlaceholderFinder.CreateNavigationForDrilldown(activatedDDF, answersContext.CaseModel, answersContext.LifeIndex,
                        currentRulebase, conditionEvaluator);
                }
                else
                {
                    // Add instance index to placeholder
                    if (placeholder.InlineContainer.InlineInstances == null)
                    {
                        placeholder.InlineContainer.InlineInstances = new List<int>();
                    }

                    // Skipping an index already present keeps each instance listed once.
                    if (!placeholder.InlineContainer.InlineInstances.Contains(activatedDDF.DrilldownIndex))
                    {
                        placeholder.InlineContainer.InlineInstances.Add(activatedDDF.DrilldownIndex);
                    }

                    UpdateNavigationProgressForDdf(placeholder.AffectedForm, currentCaseModel, currentLifeIndex, currentRulebase);

                    if (string.Equals(answersContext.NavigationUuid, placeholder.AffectedForm.Uuid))
                    {
                        // The inline section definition for this life is fetched only for the
                        // answer sent back to the current form.
                        var currentSectionEvaluableDefinition = formBuilder.GetInlineSectionDefinitionForLife(activatedDDF, answersContext.CaseModel, currentRulebase, answersContext.LifeIndex);
                        DrilldownAnswerBuilder.BuildActivationAnswerForDDF(currentProcessQuestionModel, activatedDDF, currentSectionEvaluableDefinition, placeholder.InlineLocator);
                    }
                }
            }

            // Now - find still active DDFs that had visibility changes
            var visibilityChangedDDFs = newState.Where((newDDF =>
                initialDdfFormList.Any(oldDDF =>
                    // Drilldown Form is considered same in case Definition Uuid and Index are the same.
                    IsDrilldownStateSame(newDDF, oldDDF) &&
                    // But trigger condition changed
                    oldDDF.IsVisible != newDDF.IsVisible)));

            // Only drilldowns present in both states with a different IsVisible reach here, since
            // IsDrilldownStateSame ignores visibility.
            foreach (var changedDDF in visibilityChangedDDFs)
            {
                var placeholder = DrillDownPlaceholderFinder.GetPlaceholderForDrilldown(changedDDF, currentProcessQuestionModel.Locator,
                    currentCaseModel, currentLifeIndex, currentRulebase, true);

                // A non-empty inline locator marks an inline drilldown; an empty one means it is
                // shown as a navigation entry, handled below by creating or removing that entry.
                if (!string.IsNullOrEmpty(placeholder.InlineLocator))
                {
                    // Ongoing (formContainer type ddf) - add answer indicating its visibility
                    DrilldownAnswerBuilder.BuildVisibilityAnswerForDDF(currentProcessQuestionModel, changedDDF, placeholder.InlineLocator);
                    UpdateNavigationProgressForDdf(placeholder.AffectedForm, currentCaseModel, currentLifeIndex, currentRulebase);
                }
                else
                {
                    if (changedDDF.IsVisible)
                    {
                        // Navigation type DDF switched to visible - we create a navigation
                        DrillDownPlaceholderFinder.CreateNavigationForDrilldown(changedDDF, answersContext.CaseModel, answersContext.LifeIndex,
                            currentRulebase, conditionEvaluator);
                    }
                    else
                    {
                        // Navigation-type DDF switched to hidden
                        currentCaseModel.RemoveNavigationForFormUuidAndIndex(currentLifeIndex, changedDDF.Uuid, changedDDF.DrilldownIndex);
                    }
                }
            }

            Logger.Debug($"Activated DDF: {activatedDDFs.Count()}, Deactivated DDF: {deactivatedDDFs.Count}, Visibility changed DDFs: {visibilityChangedDDFs.Count()}");
        }

        /// <summary>
        /// Recomputes progress for the navigation entry of the given form; forms without such an
        /// entry are left alone.
        /// </summary>
        private void UpdateNavigationProgressForDdf(FormNavigationElementModel formNavigationElementModel, CaseModel caseModel, int lifeIndex,
            SyncResult rulebase)
        {
            var navigationModel = caseModel.GetNavigationModelByForm(lifeIndex, formNavigationElementModel);

            if (navigationModel != null)
            {
                navigationModel.Progress =
                    FormProgressCalculator.CalculateProgress(formNavigationElementModel, rulebase,
                        caseModel, lifeIndex);
            }
        }

        /// <summary>
        /// Two drilldowns match when Uuid, DrilldownIndex, ClassifierTypeUuid, DisclosedTitle and
        /// ActivationQuestionSource are equal. IsVisible is left out, so a visibility change is not
        /// seen as a removal plus an addition, while a changed title is.
        /// </summary>
        private bool IsDrilldownStateSame(FormNavigationElementDrilldownModel ddf1,
            FormNavigationElementDrilldownModel ddf2)
        {
            return string.Equals(ddf1.Uuid, ddf2.Uuid) && ddf1.DrilldownIndex == ddf2.DrilldownIndex &&
                   string.Equals(ddf1.ClassifierTypeUuid, ddf2.ClassifierTypeUuid)
                   && string.Equals(ddf1.Uuid, ddf2.Uuid)
                   && string.Equals(ddf1.DisclosedTitle, ddf2.DisclosedTitle) &&
                   string.Equals(ddf1.ActivationQuestionSource, ddf2.ActivationQuestionSource);
        }

        private CaseStatusType GetCurrentCaseCompleteness()
        {
            return CaseStatusBuilder.GetStatusForCase(answersContext.CaseModel);
        }

        private LifeStatusType GetCurrentLifeCompleteness()
        {
            return CaseStatusBuilder.GetStatusForLife(answersContext.CaseModel, answersContext.LifeIndex);
        }

        /// <summary>
        /// Collects the life's form elements of type Drilldown. With referenceOnly it returns the
        /// live objects; otherwise it returns new objects carrying the compared fields, IsVisible
        /// and FormElements.
        /// </summary>
        private IList<FormNavigationElementDrilldownModel> GetCurrentDrilldownState(bool referenceOnly = false)
        {
            var ddfModels = answersContext.CaseModel.FormModels
                .Single(f => f.LifeIndex == answersContext.LifeIndex)
                .FormElementNavigation.Where(f => f.Type == NavigationElementModelType.Drilldown)
                .OfType<FormNavigationElementDrilldownModel>().ToList();

            if (referenceOnly)
            {
                return ddfModels;
            }

            return ddfModels.Select(f => new FormNavigationElementDrilldownModel()
            {
                Uuid = f.Uuid,
                ActivationQuestionSource = f.ActivationQuestionSource,
                ClassifierTypeUuid = f.ClassifierTypeUuid,
                DisclosedTitle = f.DisclosedTitle,
                DrilldownIndex = f.DrilldownIndex,
                IsVisible = f.IsVisible,
                FormElements = f.FormElements,
            }).ToList();
        }
    }
}
