/*
 * Applies a batch of submitted answers from IAnswersContext to one life's form models and
 * refreshes the progress of each touched form. For each answer, ProcessAnswers finds the matching
 * navigation element, comparing the index as well for drilldowns. When InlineLocator is set, it
 * resolves the inline drilldown form instead. ProcessAnswer then resolves the locator and does one
 * of three things: removes a repeating section, appends a new one from its template, or writes the
 * answer text and error state onto a question. The navigation element's progress is recalculated
 * through FormProgressCalculator after every answer, against the models as updated so far.
 */
using System.Collections.Generic;
using System.Linq;
using Common.Core;
using Common.Core.Logging;
using JalleTro.Engine;

namespace JalleTro.Engine.Wrapper
{
    public class FormModelProcessor : IFormModelProcessor
    {
        /// <summary>
        /// Used only to log answers whose locator does not resolve to a question.
        /// </summary>
        private static readonly ILogger Logger = LogManager.GetLogger<FormModelProcessor>();

        private readonly IEngineSerializationService serializer;
        private readonly IAnswersContext answersContext;

        public FormModelProcessor(IEngineSerializationService serializer, IAnswersContext answersContext)
        {
            this.serializer = serializer;
            this.answersContext = answersContext;
        }

        public void ProcessAnswers()
        {
            // The context is read once per batch. If its rulebase is not a SyncResult, null is
            // what reaches the progress calculator.
            CaseModel caseModel = answersContext.CaseModel;
            int lifeIndex = answersContext.LifeIndex;
            IList<ProcessQuestionModel> answers = answersContext.Answers;
            SyncResult rulebase = answersContext.Rulebase as SyncResult;

            foreach (ProcessQuestionModel answer in answers)
            {
                // Single throws unless exactly one form model has this life index. The navigation
                // element is null when nothing matches, and CalculateProgress returns 0 for a null
                // form.
                var formModel = caseModel.FormModels
                    .Single(f => f.LifeIndex == lifeIndex)
                    .FormElementNavigation
                    .SingleOrDefault(arg =>
                    {
                        bool equals = arg.Uuid.EqualsInsensitive(answer.NavigationUuid);

                        // Non-drilldown elements match on UUID alone. Drilldown elements must also
                        // have a DrilldownIndex equal to the answer's navigation index.
                        if (arg.Type != NavigationElementModelType.Drilldown)
                        {
                            return equals;
                        }

                        // The index is taken from the current answer, so each answer in a batch
                        // is matched against its own drilldown instance.
                        bool drilldownIndexEquals = ((FormNavigationElementDrilldownModel)arg).DrilldownIndex == answer.GetNavigationIndex();

                        return equals && drilldownIndexEquals;
                    });

                if (string.IsNullOrEmpty(answer.InlineLocator))
                {
                    ProcessAnswer(formModel, answer);
                }
                else
                {
                    // With an inline locator, the answer goes into the drilldown form found by
                    // inline index and UUID. Progress below is still computed for the navigation
                    // element matched above.
                    FormNavigationElementDrilldownModel formNavigationElementDrilldownModel = caseModel.GetFormModelDDFByUuid(lifeIndex, answer.GetInlineIndex(), answer.GetInlineUuid());

                    ProcessAnswer(formNavigationElementDrilldownModel, answer);
                }

                // The progress is stored as an integer percentage on the navigation entry for that
                // form.
                caseModel.GetNavigationModelByForm(lifeIndex, formModel).Progress = FormProgressCalculator.CalculateProgress(formModel, rulebase, caseModel, lifeIndex);
            }
        }

        private void ProcessAnswer(FormNavigationElementModel formModel, ProcessQuestionModel answer)
        {
            // The locator is resolved with the third argument true, except when the answer asks
            // for a section removal.
            bool isSectionRemove = answer.IsForSectionRemove();
            FormElementBase formElement = FormModelLocatorResolver.GetElementForLocator(formModel, answer.Locator, !isSectionRemove, serializer);
            FormElementSection formElementSection;

            // Removal happens only when the locator resolves to a section. Otherwise the answer
            // falls through to the add and question branches.
            if (isSectionRemove && (formElementSection = formElement as FormElementSection) != null)
            {
                ProcessSectionRemove(formModel, formElementSection, answer.Locator);
                return;
            }

            FormElementRepeatingContainer formElementRepeatingContainer;

            // For an add, the answer text carries the new section's repeating index; for example,
            // "2" gives RepeatingIndex 2. Text that is not a number makes int.Parse throw
            // FormatException. The section is appended at the end of RepeatingInstances, whatever
            // its index.
            if (answer.ShouldAddFormElement && (formElementRepeatingContainer = formElement as FormElementRepeatingContainer) != null)
            {
                FormElementSection newFormElementSection = formElementRepeatingContainer.CreateNewSectionElementFromTemplate(serializer);
                newFormElementSection.RepeatingIndex = int.Parse(answer.Answer);
                formElementRepeatingContainer.RepeatingInstances.Add(newFormElementSection);

                return;
            }

            FormElementQuestion formElementQuestion;

            if ((formElementQuestion = formElement as FormElementQuestion) != null)
            {
                // Answer, HasError and ErrorText are overwritten together, so an answer sent with
                // HasError false clears an earlier error on the question.
                formElementQuestion.Answer = answer.Answer;
                formElementQuestion.HasError = answer.HasError;
                formElementQuestion.ErrorText = answer.ErrorText;
            }
            else
            {
                // A locator that resolves to null, or to a section or container that no branch
                // above handles, is only logged; the answer is dropped without an exception.
                Logger.Error(string.Format("Cannot update form model: no question element found for locator: {0}", answer.Locator));
            }
        }

        private void ProcessSectionRemove(FormNavigationElementModel formModel, FormElementSection section, string locator)
        {
            // The container locator is the section locator up to its last '['; for example, "X[3]"
            // becomes "X". A locator without '[' makes Substring throw
            // ArgumentOutOfRangeException.
            var formElementRepeatingContainerLocator = locator.Substring(0, locator.LastIndexOf('['));
            FormElementRepeatingContainer formElementRepeatingContainer = FormModelLocatorResolver.GetElementForLocator(formModel, formElementRepeatingContainerLocator, false, null) as FormElementRepeatingContainer;

            if (formElementRepeatingContainer != null)
            {
                // The section instance resolved earlier is removed. If the container cannot be
                // resolved, nothing changes.
                formElementRepeatingContainer.RepeatingInstances.Remove(section);
            }
        }
    }
}
