/*
 * Computes one life's form completion as a percentage: answered required questions over visible
 * required questions. CalculateProgress walks the form tree through SetVisibleAndAnsweredCount,
 * which adds into one shared CountModel across nested sections, repeating instances and inline
 * drilldown forms found through the case model. Questions the rulebase marks optional are left out
 * of both counts. IsAnswered decides what counts as answered, and
 * UpdateNavigationProgressForFormModel writes the result onto the form's navigation entry.
 */
using System.Collections.Generic;
using System.Linq;
using JalleTro.Engine;

namespace JalleTro.Engine.Wrapper
{
    public static class FormProgressCalculator
    {
        public static int CalculateProgress(
            FormNavigationElementModel formModel,
            SyncResult rulebase,
            CaseModel caseModel,
            int lifeIndex)
        {
            int result;

            // A null form or a form with no elements gives 0. A form whose elements contain no
            // visible required questions gives 100 instead, through the VisibleCount == 0 branch
            // below.
            if (formModel == null || !formModel.FormElements.Any())
            {
                result = 0;
            }
            else
            {
                CountModel countModel = new CountModel() { VisibleCount = 0, AnsweredCount = 0 };
                SetVisibleAndAnsweredCount(formModel.FormElements, formModel.Uuid, countModel, rulebase, caseModel, lifeIndex);
                // For example, 3 answered of 4 visible gives 0.75 and then 75. The int cast
                // truncates, so 2 of 3 gives 66, not 67. IsAnswered requires visibility, so
                // answered never exceeds visible and the result stays between 0 and 100.
                double progress = countModel.VisibleCount == 0 ? 1 : (double)countModel.AnsweredCount / countModel.VisibleCount;
                result = (int)(progress * 100);
            }

            return result;
        }

        /// <summary>
        /// Stores the form's current progress on its navigation entry.
        /// </summary>
        public static void UpdateNavigationProgressForFormModel(FormNavigationElementModel formModel, CaseModel caseModel, int lifeIndex, SyncResult rulebase)
        {
            caseModel.GetNavigationModelByForm(lifeIndex, formModel).Progress = CalculateProgress(formModel, rulebase, caseModel, lifeIndex);
        }

        /// <summary>
        /// hasParentError carries only the immediate section's HasError. A nested section passes
        /// its own flag, so a child section without an error is counted normally even inside a
        /// section that has one.
        /// </summary>
        private static void SetVisibleAndAnsweredCount(
            IList<FormElementBase> formElements,
            string formUuid,
            CountModel count,
            SyncResult rulebase,
            CaseModel caseModel,
            int lifeIndex,
            bool hasParentError = false)
        {
            foreach (FormElementBase elem in formElements)
            {
                FormElementQuestion formElementQuestion = elem as FormElementQuestion;

                // A question with no definition in the rulebase counts as required.
                if (formElementQuestion != null && !IsOptional(formElementQuestion, formUuid, rulebase))
                {
                    count.AnsweredCount += IsAnswered(formElementQuestion, formUuid, rulebase, hasParentError) ? 1 : 0;
                    // Hidden required questions add to neither count, so they do not lower the
                    // percentage.
                    count.VisibleCount += formElementQuestion.IsVisible ? 1 : 0;
                }

                FormElementSection formElementSection = elem as FormElementSection;

                // Hidden sections and containers are skipped with all their children, even
                // children marked visible.
                if (formElementSection != null && formElementSection.IsVisible)
                {
                    SetVisibleAndAnsweredCount(formElementSection.ChildElements, formUuid, count, rulebase, caseModel, lifeIndex, formElementSection.HasError);
                }

                FormElementRepeatingContainer formElementRepeatingContainer = elem as FormElementRepeatingContainer;

                if (formElementRepeatingContainer != null && formElementRepeatingContainer.IsVisible && formElementRepeatingContainer.RepeatingInstances != null)
                {
                    foreach (FormElementSection subForm in formElementRepeatingContainer.RepeatingInstances)
                    {
                        SetVisibleAndAnsweredCount(subForm.ChildElements, formUuid, count, rulebase, caseModel, lifeIndex, subForm.HasError);
                    }
                }

                FormElementInlineContainer formElementInlineContainer = elem as FormElementInlineContainer;

                if (formElementInlineContainer != null && formElementInlineContainer.IsVisible && formElementInlineContainer.InlineInstances != null)
                {
                    // Each inline index is looked up as a drilldown form by classifier. Its
                    // questions are counted with the drilldown's own UUID for rulebase lookups and
                    // without any parent error flag. A drilldown that is missing or hidden adds
                    // nothing.
                    foreach (int inlineIndex in formElementInlineContainer.InlineInstances)
                    {
                        FormNavigationElementDrilldownModel formNavigationElementDrilldownModel = caseModel.GetFormModelDDFByClassifier(lifeIndex, inlineIndex, formElementInlineContainer.ClassifierTypeUuid, false);

                        if (formNavigationElementDrilldownModel != null && formNavigationElementDrilldownModel.IsVisible)
                        {
                            SetVisibleAndAnsweredCount(formNavigationElementDrilldownModel.FormElements, formNavigationElementDrilldownModel.Uuid, count, rulebase, caseModel, lifeIndex);
                        }
                    }
                }
            }
        }

        private static bool IsAnswered(FormElementQuestion question, string formUuid, SyncResult rulebase, bool hasParentError)
        {
            // A question counts as answered only when it is visible, its answer is not null or
            // empty, and neither it nor its enclosing section has an error.
            bool hasErrors = hasParentError || question.HasError;
            bool questionAnswered = !string.IsNullOrEmpty(question.Answer);
            bool answered = !hasErrors && question.IsVisible && questionAnswered;

            // The literal answer "EMPTY" counts as answered only when the question's data-model
            // attribute is found and is not Multiselect. On a Multiselect attribute, or when the
            // definition or attribute cannot be found, it counts as unanswered.
            if (answered && string.Equals(question.Answer, "EMPTY"))
            {
                QuestionDefinitionModel questionDef = rulebase.GetElementDefinitionByFormAndElementUuid(formUuid, question.Uuid) as QuestionDefinitionModel;
                AttributeDefinitionModel attribute = questionDef == null ? null : rulebase.GetRootDataModel().GetDataModelAttributeByUuid(questionDef.AttributeDefinitionUuid);

                answered = attribute != null && attribute.AttributeType != AttributeType.Multiselect;
            }

            return answered;
        }

        private static bool IsOptional(FormElementQuestion question, string formUuid, SyncResult rulebase)
        {
            QuestionDefinitionModel questionDef = rulebase.GetElementDefinitionByFormAndElementUuid(formUuid, question.Uuid) as QuestionDefinitionModel;

            // A missing definition, or one that is not a QuestionDefinitionModel, means the
            // question is not optional.
            return questionDef?.Optional ?? false;
        }

        /// <summary>
        /// Mutable accumulator passed by reference through every recursive call, so all levels add
        /// into the same two totals.
        /// </summary>
        internal class CountModel
        {
            public int VisibleCount { get; set; }

            public int AnsweredCount { get; set; }
        }
    }
}
