/*
 * Keeps a map from attribute definition uuid to the forms, sections and questions whose text
 * resources depend on that attribute, and uses it to clear the answers and data under those places
 * when the attribute is answered again. RebuildDependencies fills the map from the form
 * definitions of one life's navigation, and ClearDependencies empties it; ProcessAnswers only
 * finds what an earlier rebuild put there. Each answered attribute is looked up in the map, and
 * each place found is cleared. Clearing a question's answer then looks up that question's own
 * attribute in turn, so the invalidation cascades through chains of dependent texts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common.Core;
using JalleTro.Engine.Interface;

namespace JalleTro.Engine.Wrapper
{
    /// <summary>
    /// Main class for invalidating dynamic texts for features where inputting of an answer changes the text
    /// for content shown in other locations.
    /// for current use cases (2014) only questions' titles get dynamic, but there might be other cause with other resources too.
    /// One classical case for those dynamic texts would be the natural person's name that you may want to show in the headlines of the whole case process.
    /// </summary>
    public class DynamicTextInvalidator : IDynamicTextInvalidator
    {
        #region Overridden methods

        /// <summary>
        /// Answers that remove a section, belong to a repeater or carry an inline locator are
        /// skipped. For every other answer the question's attribute uuid is looked up and
        /// everything that depends on it is invalidated.
        /// </summary>
        public void ProcessAnswers(IList<ProcessQuestionModel> answers, CaseModel caseModel, int lifeIndex, IRulebaseSyncResult rulebaseSyncResult)
        {
            var rulebase = (SyncResult)rulebaseSyncResult;
            foreach (var answer in answers)
            {
                if (answer.IsForSectionRemove() || answer.IsWithRepeater() || !string.IsNullOrEmpty(answer.InlineLocator))
                {
                    continue;
                }

                var attributeUuid = GetAttributeUuidForNavigationAndQuestionUuid(answer.NavigationUuid, answer.Uuid, rulebase);
                InvalidateDependeciesForAttributeUuid(attributeUuid, caseModel, lifeIndex, rulebase);
            }
        }

        /// <summary>
        /// Resolves the question inside the form's main section. If the uuid does not resolve to a
        /// QuestionDefinitionModel, the cast yields null and the return line throws a
        /// NullReferenceException.
        /// </summary>
        private string GetAttributeUuidForNavigationAndQuestionUuid(string navigationUuid, string qustionUuid, SyncResult rulebase)
        {
            var formDefinition = rulebase.GetFormDefinitionByUuid(navigationUuid);
            var questionDefinition = formDefinition.MainSection.GetDefinitionByUuid(qustionUuid) as QuestionDefinitionModel;

            return questionDefinition.AttributeDefinitionUuid;
        }

        /// <summary>
        /// Attributes with no entry in the map are ignored.
        /// </summary>
        private void InvalidateDependeciesForAttributeUuid(string attributeDefinitionUuid, CaseModel caseModel, int lifeIndex, SyncResult rulebase)
        {
            IList<DynamicDependencyModel> dependencies;
            if (attributeDependencyMap.TryGetValue(attributeDefinitionUuid, out dependencies))
            {
                // Sorting by the numeric enum value runs form entries (0) before section entries
                // (1) before question entries (2). Because ToList builds a new list, the list
                // stored in the map keeps its insertion order.
                dependencies = dependencies.OrderBy(d => d.ElementType).ToList();

                foreach (var dependency in dependencies)
                {
                    this.InvalidateDependency(dependency, caseModel, lifeIndex, rulebase);
                }
            }
        }
        #endregion
        #region implementation of IDynamicTextInvalidator

        public void ClearDependencies()
        {
            this.attributeDependencyMap.Clear();
        }

        /// <summary>
        /// Single throws unless exactly one navigation model exists for the life index. Entries are
        /// only added here, so they pile up across calls; only ClearDependencies removes them.
        /// </summary>
        public void RebuildDependencies(CaseModel caseModel, int lifeIndex, IRulebaseSyncResult rulebaseSyncResult)
        {
            // Remembers the life the map was built for. It stays -1 until the first rebuild.
            currentLifeIndex = lifeIndex;
            var rulebase = (SyncResult)rulebaseSyncResult;
            var navigations = caseModel.NavigationModels.Single(n => n.LifeIndex == lifeIndex).NavigationModel.NavigationList;
            foreach (var navigation in navigations)
            {
                var formDefinition = rulebase.GetFormDefinitionByUuid(navigation.Uuid);
                BuildDependenciesForForm(formDefinition);
            }
        }

        #endregion

        #region private widget dependency methods

        private void InvalidateDependency(DynamicDependencyModel dependency, CaseModel caseModel, int lifeIndex, SyncResult rulebase)
        {
            // Single throws unless exactly one form model exists for the life index.
            var formNavigationModel = caseModel.FormModels.Single(f => f.LifeIndex == lifeIndex);

            // form doesn't exists in case and can be ignored because it just has not been processed yet
            var dependendFormNavigation = formNavigationModel.FormElementNavigation.SingleOrDefault(d => d.Uuid.EqualsInsensitive(dependency.NavigationUuid));
            var dependendFormDefinition = rulebase.GetFormDefinitionByUuid(dependency.NavigationUuid);

            if (dependendFormNavigation == null)
            {
                return;
            }

            // The locator was built when the map was filled. For a main section "M", a child
            // section "S" and a question "Q", the locators are "M.M", "M.M.S" and "M.M.S.Q"; a
            // form entry uses the form uuid itself.
            switch (dependency.ElementType)
            {
                case DynamicElementType.Form:
                    InvalidateFormElements(dependendFormNavigation.FormElements, caseModel, lifeIndex, rulebase, dependency);
                    break;
                case DynamicElementType.Section:
                    var section = FormModelLocatorResolver.GetElementForLocator(dependendFormNavigation, dependency.Locator) as FormElementSection;
                    // If the locator does not resolve to a section, null is passed on, and
                    // InvalidateFormElements returns at once.
                    InvalidateFormElements(section?.ChildElements, caseModel, lifeIndex, rulebase, dependency);
                    break;
                case DynamicElementType.Question:
                    // A null result, meaning the locator did not resolve to a question, makes
                    // InvalidateQuestion return without doing anything.
                    var question = FormModelLocatorResolver.GetElementForLocator(dependendFormNavigation, dependency.Locator) as FormElementQuestion;
                    // first invalidate the question then all dependencies for its attribute
                    InvalidateQuestion(question, caseModel, lifeIndex, rulebase, dependency);
                    break;
            }
        }

        /// <summary>
        /// Walks the element tree depth first. Sections are descended into, answered questions are
        /// cleared, and repeating and inline containers are emptied.
        /// </summary>
        private void InvalidateFormElements(IList<FormElementBase> formElements, CaseModel caseModel, int lifeIndex, SyncResult rulebase, DynamicDependencyModel dependency)
        {
            if (formElements == null)
            {
                return;
            }

            foreach (var formElement in formElements)
            {
                var formSection = formElement as FormElementSection;
                if (formSection != null)
                {
                    InvalidateFormElements(formSection.ChildElements, caseModel, lifeIndex, rulebase, dependency);
                }

                var formQuestion = formElement as FormElementQuestion;
                if (formQuestion != null)
                {
                    InvalidateQuestion(formQuestion, caseModel, lifeIndex, rulebase, dependency);
                }

                var repeatingSection = formElement as FormElementRepeatingContainer;
                if (repeatingSection != null)
                {
                    InvalidateRepeatingSection(repeatingSection, caseModel, lifeIndex, rulebase, dependency);
                }

                var inlineSection = formElement as FormElementInlineContainer;
                if (inlineSection != null)
                {
                    InvalidateInlineSection(inlineSection, caseModel, lifeIndex, rulebase, dependency);
                }
            }
        }

        private void InvalidateQuestion(FormElementQuestion questionElement, CaseModel caseModel, int lifeIndex, SyncResult rulebase, DynamicDependencyModel dependency)
        {
            // Unanswered questions stop the cascade here. Because the answer is set to null before
            // the recursive call further down, reaching this question again through a cycle of
            // dependencies also ends here.
            if (questionElement == null || string.IsNullOrEmpty(questionElement.Answer))
            {
                return;
            }
            var formDefinition = rulebase.GetFormDefinitionByUuid(dependency.NavigationUuid);
            var questionDefinition = formDefinition.MainSection.GetDefinitionByUuid(questionElement.Uuid) as QuestionDefinitionModel;

            // Every data entity that holds the question's attribute loses it. Single throws if a
            // parent has zero attributes, or more than one, with that definition uuid (compared
            // case-insensitively).
            var attributeParents = caseModel.DataModel.GetParentEntitiesByAttributeUuid(lifeIndex, questionDefinition.AttributeDefinitionUuid, rulebase);
            foreach (var parentDataEntity in attributeParents)
            {
                var dataAttribute = parentDataEntity.Attributes.Single(a => a.DefinitionUuid.EqualsInsensitive(questionDefinition.AttributeDefinitionUuid));

                // remove the attribute
                parentDataEntity.Attributes.Remove(dataAttribute);
            }

            // Resets the answer and error state so the question shows as unanswered.
            questionElement.Answer = null;
            questionElement.HasError = false;
            questionElement.ErrorText = null;

            // The cleared answer may itself feed other dynamic texts, so the invalidation recurses
            // with this question's own attribute.
            this.InvalidateDependeciesForAttributeUuid(questionDefinition.AttributeDefinitionUuid, caseModel, lifeIndex, rulebase);
        }

        /// <summary>
        /// Removes every instance of the repeating container from both the form and the data model.
        /// The indices collected from the form instances select which data instances go.
        /// RepeatingIndex.Value throws if any instance has no index, and the cast on the data
        /// collection throws InvalidCastException unless that collection is a
        /// List&lt;DataEntity&gt;.
        /// </summary>
        private void InvalidateRepeatingSection(FormElementRepeatingContainer formContainer, CaseModel caseModel, int lifeIndex, SyncResult rulebase, DynamicDependencyModel dependency)
        {
            var life = caseModel.DataModel.GetLife(lifeIndex);
            var formDefinition = rulebase.GetFormDefinitionByUuid(dependency.NavigationUuid);
            var dataEntityContainer = formContainer.GetDataContainerForFormContainer(formDefinition, caseModel, lifeIndex, rulebase);

            var rootClassifier = dataEntityContainer.GetClassifierTypeForEntity(rulebase.GetRootDataModel());

            // collect repeat indices of current section. This are typically reused
            var formIndexes = formContainer.RepeatingInstances.Select(i => i.RepeatingIndex.Value).ToList();

            // remove all DDFs arising from the section
            dataEntityContainer.ClearContainerInstancesFromDDFs(caseModel, lifeIndex, rulebase, false, formIndexes);

            // remove all instances at once to ensure this is conform to DDFs
            ((List<DataEntity>)dataEntityContainer.RepeatingInstances).RemoveAll(e => formIndexes.Any(f => f == e.RepeatableIndex));
            // The form instances are cleared only after the matching data instances and DDFs are
            // gone, so the form and the data stay in step.
            formContainer.RepeatingInstances.Clear();
        }

        /// <summary>
        /// Empties only the form side of the inline container: its child elements and instances.
        /// The data model is not touched here.
        /// </summary>
        private void InvalidateInlineSection(FormElementInlineContainer inlineContainer, CaseModel caseModel, int lifeIndex, SyncResult rulebase, DynamicDependencyModel dependency)
        {
            inlineContainer.ChildElements.Clear();
            inlineContainer.InlineInstances.Clear();
        }

        #endregion

        #region private resource dependency map building methods

        /// <summary>
        /// Key: attribute definition uuid. Value: the places whose texts name that attribute. This
        /// map is the state shared between RebuildDependencies, ClearDependencies and
        /// ProcessAnswers.
        /// </summary>
        private IDictionary<string, IList<DynamicDependencyModel>> attributeDependencyMap = new Dictionary<string, IList<DynamicDependencyModel>>();
        private int currentLifeIndex = -1;

        /// <summary>
        /// Form-level entries use the form uuid both as navigation uuid and as locator. The main
        /// section is then walked with its own uuid as the parent locator.
        /// </summary>
        private void BuildDependenciesForForm(FormDefinitionModel formDefinition)
        {
            this.AddDependenciesForResource(formDefinition.Title, DynamicElementType.Form, DynamicResourceType.Title, formDefinition.Uuid, formDefinition.Uuid);
            this.AddDependenciesForResource(formDefinition.HelpText, DynamicElementType.Form, DynamicResourceType.HelpText, formDefinition.Uuid, formDefinition.Uuid);
            this.AddDependenciesForResource(formDefinition.Preamble, DynamicElementType.Form, DynamicResourceType.Preamble, formDefinition.Uuid, formDefinition.Uuid);

            this.BuildDependenciesForFormElementsRecursive(formDefinition.MainSection, formDefinition.Uuid, formDefinition.MainSection.Uuid);
        }

        private void BuildDependenciesForFormElementsRecursive(SectionDefinitionModel sectionDefinition, string formUuid, string parentLocator)
        {
            // Each level appends its own uuid to the parent locator, so the main section's locator
            // repeats its uuid ("M.M").
            var locator = String.Format("{0}.{1}", parentLocator, sectionDefinition.Uuid);
            this.AddDependenciesForResource(sectionDefinition.Title, DynamicElementType.Section, DynamicResourceType.Title, formUuid, locator);
            this.AddDependenciesForResource(sectionDefinition.HelpText, DynamicElementType.Section, DynamicResourceType.HelpText, formUuid, locator);
            this.AddDependenciesForResource(sectionDefinition.Preamble, DynamicElementType.Section, DynamicResourceType.Preamble, formUuid, locator);

            foreach (var definition in sectionDefinition.ChildDefinitions)
            {
                var childSectionDefinition = definition as SectionDefinitionModel;
                if (childSectionDefinition != null)
                {
                    this.BuildDependenciesForFormElementsRecursive(childSectionDefinition, formUuid, locator);
                }

                var questionDefinition = definition as QuestionDefinitionModel;
                if (questionDefinition != null)
                {
                    var questionLocator = String.Format("{0}.{1}", locator, questionDefinition.Uuid);
                    this.AddDependenciesForResource(questionDefinition.Title, DynamicElementType.Question, DynamicResourceType.Title, formUuid, questionLocator);
                    this.AddDependenciesForResource(questionDefinition.HelpText, DynamicElementType.Question, DynamicResourceType.HelpText, formUuid, questionLocator);
                    this.AddDependenciesForResource(questionDefinition.Preamble, DynamicElementType.Question, DynamicResourceType.Preamble, formUuid, questionLocator);
                    this.AddDependenciesForResource(questionDefinition.PreText, DynamicElementType.Question, DynamicResourceType.PreText, formUuid, questionLocator);
                    this.AddDependenciesForResource(questionDefinition.PostText, DynamicElementType.Question, DynamicResourceType.PostText, formUuid, questionLocator);
                }
            }
        }

        /// <summary>
        /// A null resource, or a null or empty dependency list, adds nothing. Otherwise every
        /// attribute uuid in TextAttributeDependencies receives an entry for this place, and the
        /// first one creates that uuid's list in the map.
        /// </summary>
        private void AddDependenciesForResource(TextResourceModel resource, DynamicElementType elementType, DynamicResourceType resourceType, string navigationUuid, string locator)
        {
            if (resource?.TextAttributeDependencies != null && resource.TextAttributeDependencies.Any())
            {
                foreach (var dependency in resource.TextAttributeDependencies)
                {
                    var dependencyModel = new DynamicDependencyModel { NavigationUuid = navigationUuid, Locator = locator, ResourceType = resourceType, ElementType = elementType };
                    if (!this.attributeDependencyMap.ContainsKey(dependency))
                    {
                        this.attributeDependencyMap.Add(dependency, new List<DynamicDependencyModel> { dependencyModel });
                    }
                    else if (!this.attributeDependencyMap[dependency].Contains(dependencyModel))
                    {
                        this.attributeDependencyMap[dependency].Add(dependencyModel);
                    }
                }
            }
        }

        #endregion

        #region nested types

        /// <summary>
        /// Records where a dependent text lives: the form's navigation uuid, the locator inside the
        /// form and which resource of the element it is.
        /// </summary>
        internal class DynamicDependencyModel
        {
            public string NavigationUuid { get; set; }

            public string Locator { get; set; }

            public DynamicResourceType ResourceType { get; set; }

            public DynamicElementType ElementType { get; set; }
        }

        /// <summary>
        /// The numeric values set the order in which InvalidateDependeciesForAttributeUuid
        /// processes the entries.
        /// </summary>
        internal enum DynamicElementType
        {
            Form = 0,
            Section = 1,
            Question = 2
        }

        /// <summary>
        /// Stored with each entry. The invalidation path switches only on the element type, never
        /// on this value.
        /// </summary>
        internal enum DynamicResourceType
        {
            Title = 0,
            Preamble = 1,
            HelpText = 2,
            PreText = 3,
            PostText = 4
        }

        #endregion
    }
}
