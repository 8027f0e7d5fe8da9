/*
 * Fills in reuse data for the answers held in the answers context. ProcessAnswers walks each
 * answer. For a reuse-selector answer, it copies the chosen entity's attributes into the questions
 * under the selector's parent, adding each as a ProcessAnswerUpdate to AnswerChanges. Other
 * answers only get a visibility check. GetQuestionsForReuse picks the element list holding those
 * recipients, and GetInnerQuestionListRecursive flattens it through nested sections.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace JalleTro.Engine.Wrapper
{
    public class DataReuseProcessor : IDataReuseProcessor
    {
        private readonly IApplicationFormBuilder formBuilder;
        private readonly IWidgetValidationService widgetValidationService;
        private readonly IAnswersContext answersContext;

        public DataReuseProcessor(IApplicationFormBuilder formBuilder, IWidgetValidationService widgetValidationService, IAnswersContext answersContext)
        {
            this.formBuilder = formBuilder;
            this.widgetValidationService = widgetValidationService;
            this.answersContext = answersContext;
        }

        /// <summary>
        /// Reads the rulebase, navigation form, life index and case model once for the whole batch.
        /// The rulebase must be a SyncResult, or the cast yields null and the first call on it
        /// throws.
        /// </summary>
        public void ProcessAnswers()
        {
            var rulebase = answersContext.Rulebase as SyncResult;
            var formDefinition = rulebase.GetFormDefinitionByUuid(answersContext.NavigationUuid);
            var lifeIndex = answersContext.LifeIndex;
            var caseModel = answersContext.CaseModel;
            foreach (var answer in answersContext.Answers)
            {
                // The out parameter carries the selector question's definition, which is used
                // further down to fetch the chosen entity.
                answer.IsForReuseSelector = formDefinition.IsQuestionForReuse(rulebase, answer.Uuid, out var questionDefinition);
                answer.InlineLocator = formDefinition.GetInlineFormLocatorPart(answer.Locator);
                // A non-selector answer whose element is hidden at its inline-qualified locator is
                // flagged as a selector as well. In either case it gets no copied values.
                if (!answer.IsForReuseSelector)
                {
                    var itemForFormDrilldown = caseModel.GetFormModelElementForNavigationLocator(lifeIndex, answer.InlineLocator ?? answer.NavigationLocator);
                    var inlineLocator = LocatorUtils.GetLocatorWithInline(answer.Locator, answer.InlineLocator);
                    var visibilityForLocator = itemForFormDrilldown.GetElementVisibilityForLocator(inlineLocator);
                    if (!visibilityForLocator)
                    {
                        answer.IsForReuseSelector = true;
                    }
                    continue;
                }
                
                caseModel.GetFormModelElementForNavigationLocator(lifeIndex, answer.NavigationLocator);

                // Recipients are the questions that share the selector's parent element, including
                // questions nested inside sub-sections.
                var parentLocator = LocatorUtils.GetLastElementParent(answer.Locator);
                var listForReuse = GetQuestionsForReuse(formDefinition, lifeIndex, caseModel, answer, parentLocator);

                var formList = formBuilder.GetEntityHolderForReuse(answer.Answer, questionDefinition as ReusableDataSelectorModel);

                // Inside an inline form, locators and allowed values come from the inline form's
                // own definition, found by the last uuid of the inline locator.
                var currentformDefinition = string.IsNullOrEmpty(answer.InlineLocator)
                    ? formDefinition
                    : rulebase.GetFormDefinitionByUuid(LocatorUtils.GetLastUuid(answer.InlineLocator));

                foreach (var recepientQuestion in listForReuse)
                {
                    var attributeUuid = widgetValidationService.GetAttributeDefinitionForQuestionUuid(recepientQuestion.Uuid);
                    var attributeHolder =
                        formList.AttributeList.FirstOrDefault(a => string.Equals(a.AttributeUuid, attributeUuid));

                    // An attribute the chosen entity does not carry leaves that recipient
                    // untouched rather than cleared.
                    if (attributeHolder == null)
                    {
                        continue;
                    }

                    // The disclosed value wins over the raw one. A date with no disclosed value is
                    // written day/month/year, so 5 March 2021 becomes 05/03/2021. An empty
                    // DisclosedValue gives an empty string unless Value is a date.
                    string ans = attributeHolder.DisclosedValue ?? attributeHolder.Value.ToString();
                    if (string.IsNullOrEmpty(attributeHolder.DisclosedValue) && attributeHolder.Value is DateTime dt)
                    {
                        ans = dt.ToString("dd/MM/yyyy", System.Globalization.CultureInfo.InvariantCulture);
                    }

                    // References keep both parts, raw value first: Value 42 with DisclosedValue
                    // "Smith" gives "42;Smith".
                    if (!string.IsNullOrEmpty(attributeHolder.DisclosedValue) && attributeHolder.AttributeType == AttributeDataType.Reference)
                    {
                        ans = $"{attributeHolder.Value.ToString()};{attributeHolder.DisclosedValue}";
                    }

                    var locator = currentformDefinition.BuildLocatorForElementUuid(recepientQuestion.Uuid, answer.Locator, answer.InlineLocator);
                    // A value the recipient element does not allow is sent as an empty string, so
                    // the update clears the field instead of being dropped.
                    var newValue = currentformDefinition.IsValueAllowedForFormElement(recepientQuestion.Uuid, ans) ? ans : "";
                    answer.AnswerChanges.Add(new ProcessAnswerUpdate(locator, newValue));
                }
            }
        }

        /// <summary>
        /// Starts from the navigation form's top-level elements at the answer's navigation index.
        /// It narrows to the parent element's children when that parent resolves to a section.
        /// </summary>
        private IEnumerable<FormElementQuestion> GetQuestionsForReuse(
            FormDefinitionModel formDefinition, int lifeIndex, CaseModel caseModel, ProcessQuestionModel answer, string parentLocator)
        {
            var parentFormList = caseModel.GetFormModelByUuidAndIndex(lifeIndex, answersContext.NavigationUuid,
                                          answer.GetNavigationIndex()).FormElements;
            var locatorForParentElement = FormModelLocatorResolver.GetFormElementForLocator(caseModel, lifeIndex, parentLocator, answer.InlineLocator, answersContext.NavigationUuid, answer.GetNavigationIndex());
            // For an inline form, the part of the parent locator after the inline locator is
            // resolved inside the drilldown element. An empty remainder means the selector sits at
            // the drilldown's top level, so the drilldown's own elements are used.
            if (!string.IsNullOrEmpty(answer.InlineLocator))
            {
                var formNavigationElementModel = caseModel.GetFormModelElementForNavigationLocator(lifeIndex, answer.InlineLocator);
                var elementLocator = parentLocator.Substring(parentLocator.IndexOf(answer.InlineLocator, StringComparison.Ordinal) + answer.InlineLocator.Length);
                if (string.IsNullOrEmpty(elementLocator))
                {
                    parentFormList = formNavigationElementModel.FormElements;
                }
                else
                {
                    locatorForParentElement = formNavigationElementModel.GetElementForLocator(elementLocator);
                }
            }

            if(locatorForParentElement is FormElementSection formSection)
            {
                parentFormList = formSection.ChildElements;
            }

            return GetInnerQuestionListRecursive(parentFormList);
        }

        /// <summary>
        /// Works depth-first in list order: questions are kept, sections are expanded in place, and
        /// any other element type is dropped.
        /// </summary>
        private IEnumerable<FormElementQuestion> GetInnerQuestionListRecursive(IList<FormElementBase> formElementList)
        {
            var returnList = new List<FormElementQuestion>();
            foreach (var element in formElementList)
            {
                if (element is FormElementQuestion formElementQuestion)
                {
                    returnList.Add(formElementQuestion);
                    continue;
                }
                if (element is FormElementSection formElementSection)
                {
                    returnList.AddRange(GetInnerQuestionListRecursive(formElementSection.ChildElements));
                }
            }

            return returnList;
        }
    }
}
