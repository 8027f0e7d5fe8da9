/*
 * Extension methods that move a case's form tree between two shapes and then query or tidy it,
 * changing the elements passed in rather than copies. UpdateForms splits inline containers: each
 * section a container holds becomes its own drilldown navigation page, and the container keeps
 * only the list of drilldown indexes. EnrichInlinesForHost reverses this by rebuilding the
 * container's sections from the stored drilldown pages. Several recursive walkers descend through
 * sections and repeating-container instances and stop at inline containers, and the search,
 * comparison and path helpers are built on them. ClearDDFs and ClearAnswers tidy a form after
 * visibility changes, removing hidden drilldown pages with their indexes and wiping answers under
 * hidden elements.
 */
namespace JalleTro.Engine.Wrapper
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using Common.Core;

    using Newtonsoft.Json;

    using JalleTro.Exceptions;

    public static class CaseFormModelExtensions
    {
        /// <summary>
        /// Stores a navigation page in the case's form model for lifeIndex and returns every page
        /// it touched. The drilldown pages split off from inline containers come first (only when
        /// shouldHandleInline is true), and the page itself comes last. After the call, each inline
        /// container in navigationModel.FormElements holds only indexes in InlineInstances, and its
        /// ChildElements is null.
        /// </summary>
        public static IList<FormNavigationElementModel> UpdateForms(
            this CaseModel caseModel,
            FormNavigationElementModel navigationModel,
            int lifeIndex,
            bool shouldHandleInline = true)
        {
            var updatedNavigationModels = new List<FormNavigationElementModel>();
            List<FormNavigationElementModel> inlineNavigationModels = null;
            if (shouldHandleInline)
            {
                // Each inline container found here goes to HandleInlineContainer, which calls back
                // into UpdateForms with shouldHandleInline false, so sections inside a split-off
                // page are not split again. This runs before the page is stored, so the stored
                // FormElements already carry the stripped containers.
                inlineNavigationModels = caseModel.RecursivelyProcessInlines<FormNavigationElementModel>(
                        navigationModel.FormElements,
                        lifeIndex,
                        container => HandleInlineContainer(container, caseModel, lifeIndex))
                    .ToList();
                if (inlineNavigationModels.Any())
                {
                    updatedNavigationModels.AddRange(inlineNavigationModels);
                }
            }

            // When no stored page matches, the new one is appended to the form model whose
            // LifeIndex equals lifeIndex, and Single throws if there is no such form model or more
            // than one. When a page matches, only its FormElements are replaced, so its other
            // properties such as IsVisible keep their stored values.
            var existingOrNewNavigationElement = caseModel.GetFormNavigationElementForNavigation(lifeIndex, navigationModel);
            if (existingOrNewNavigationElement == null)
            {
                existingOrNewNavigationElement = navigationModel;
                caseModel.FormModels.Single(l => l.LifeIndex == lifeIndex).FormElementNavigation.Add(navigationModel);
            }
            else
            {
                existingOrNewNavigationElement.FormElements = navigationModel.FormElements;
            }

            // The page itself is always the last entry, after any drilldown pages added above.
            updatedNavigationModels.Add(existingOrNewNavigationElement);
            return updatedNavigationModels;
        }

        /// <summary>
        /// True only for a non-null answer flagged with an error whose text equals the
        /// duplicate-disclosure message, compared ignoring case; any other error text gives false.
        /// </summary>
        public static bool HasDuplicateError(this IAnswerModel answer)
        {
            return answer != null && answer.HasError
                   && string.Equals(answer.ErrorText, "Duplicate disclosures!", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Undoes the split done by UpdateForms: for each inline container in the tree,
        /// ChildElements is rebuilt from the stored drilldown pages named by InlineInstances, with
        /// one section per distinct index. Only containers with at least one index are returned,
        /// though a container with null or empty InlineInstances still has ChildElements reset to
        /// an empty list. Example: instances [2, 2, 5] become [2, 5], and the container gets two
        /// sections built from the drilldown pages with indexes 2 and 5.
        /// </summary>
        public static IList<FormElementInlineContainer> EnrichInlinesForHost(this CaseModel caseModel, IList<FormElementBase> formElements, int lifeIndex)
        {
            var enrichedContainers = caseModel.RecursivelyProcessInlines<FormElementInlineContainer>(
                formElements,
                lifeIndex,
                inlineContainer =>
                    {
                        var enrichedList = new List<FormElementInlineContainer>();
                        inlineContainer.ChildElements = new List<FormElementSection>();
                        if (inlineContainer.InlineInstances != null && inlineContainer.InlineInstances.Any())
                        {
                            // The deduplicated list replaces the old one, so the container keeps
                            // it after the call.
                            inlineContainer.InlineInstances = inlineContainer.InlineInstances.Distinct().ToList();
                            foreach (var instance in inlineContainer.InlineInstances)
                            {
                                var inlineModel = caseModel.GetFormModelDDFByClassifier(lifeIndex, instance, inlineContainer.ClassifierTypeUuid);
                                // A missing drilldown page is an error, not a skip; the exception
                                // carries code "003" with the index and classifier as parameters.
                                if (inlineModel == null)
                                {
                                    throw new MagnumInternalException("003", string.Format("Form model wasn't found for index {0} and classifier {1}", instance, inlineContainer.ClassifierTypeUuid))
                                        { Parameters = new[] { instance.ToString(), inlineContainer.ClassifierTypeUuid } };
                                }

                                var section = inlineModel.GetInlineSectionFromFormModel();
                                inlineContainer.ChildElements.Add(section);
                            }

                            enrichedList.Add(inlineContainer);
                        }

                        return enrichedList;
                    });

            return enrichedContainers;
        }

        /// <summary>
        /// The section is given the page's FormElements list itself rather than a copy, so later
        /// edits to the section's children also change the stored page. RepeatingIndex takes the
        /// drilldown index, which lets HandleInlineContainer split the section back out.
        /// </summary>
        public static FormElementSection GetInlineSectionFromFormModel(this FormNavigationElementDrilldownModel formModel)
        {
            return new FormElementSection()
                       {
                           Uuid = formModel.Uuid,
                           RepeatingIndex = formModel.DrilldownIndex,
                           ChildElements = formModel.FormElements,
                           IsVisible = formModel.IsVisible
                       };
        }

        /// <summary>
        /// Depth-first walk that applies processContainer to each inline container and joins the
        /// results in document order. It recurses into sections and into every instance of a
        /// repeating container, but not into an inline container's own children. A null child list
        /// at any level makes foreach throw.
        /// </summary>
        private static IList<T> RecursivelyProcessInlines<T>(
            this CaseModel caseModel,
            IList<FormElementBase> formList,
            int lifeIndex,
            Func<FormElementInlineContainer, IList<T>> processContainer)
        {
            var processed = new List<T>();
            foreach (var formElementBase in formList)
            {
                var nextContainer = formElementBase as FormElementInlineContainer;
                if (nextContainer != null)
                {
                    var processedContainer = processContainer(nextContainer);
                    processed.AddRange(processedContainer);
                }

                var nextSection = formElementBase as FormElementSection;
                if (nextSection != null)
                {
                    var processedSection = RecursivelyProcessInlines(caseModel, nextSection.ChildElements, lifeIndex, processContainer);
                    processed.AddRange(processedSection);
                }

                var repeatingContainer = formElementBase as FormElementRepeatingContainer;
                if (repeatingContainer != null)
                {
                    foreach (var repeatingInstance in repeatingContainer.RepeatingInstances)
                    {
                        var processedSection =
                            RecursivelyProcessInlines(caseModel, repeatingInstance.ChildElements, lifeIndex, processContainer);
                        processed.AddRange(processedSection);
                    }
                }
            }

            return processed;
        }

        /// <summary>
        /// Splits one inline container: each child section becomes a drilldown page keyed by the
        /// container's classifier and the section's RepeatingIndex, and is stored through
        /// UpdateForms without further inline handling. Example: sections with indexes 0 and 3
        /// produce pages with DrilldownIndex 0 and 3, and InlineInstances becomes [0, 3]. A section
        /// whose RepeatingIndex is null makes .Value throw.
        /// </summary>
        private static IList<FormNavigationElementModel> HandleInlineContainer(
            FormElementInlineContainer inlineContainer,
            CaseModel caseModel,
            int lifeIndex)
        {
            var processedFormModels = new List<FormNavigationElementModel>();
            // With no sections, the container ends with an empty index list and nothing is
            // returned.
            if (inlineContainer.ChildElements == null)
            {
                inlineContainer.InlineInstances = new List<int>();
            }
            else
            {
                foreach (var section in inlineContainer.ChildElements)
                {
                    var formModel = new FormNavigationElementDrilldownModel
                                        {
                                            ClassifierTypeUuid = inlineContainer.ClassifierTypeUuid,
                                            DrilldownIndex = section.RepeatingIndex.Value,
                                            Uuid = section.Uuid,
                                            IsVisible = section.IsVisible,
                                            FormElements = section.ChildElements
                                        };

                    var result = caseModel.UpdateForms(formModel, lifeIndex, false);
                    processedFormModels.AddRange(result);
                }

                // A fresh List<int> is assigned here, so the cast to List<int> below cannot fail.
                inlineContainer.InlineInstances = new List<int>();
                if (inlineContainer.ChildElements.Any())
                {
                    var indexes =
                        inlineContainer.ChildElements
                            .Select(i => i.RepeatingIndex.Value);
                    ((List<int>)inlineContainer.InlineInstances).AddRange(indexes);
                }

                // Once ChildElements is cleared, InlineInstances is the only link to the drilldown
                // pages; EnrichInlinesForHost rebuilds the sections from it.
                inlineContainer.ChildElements = null;
            }

            return processedFormModels;
        }
        
        /// <summary>
        /// Renames an entity index in every inline container with the given classifier, across all
        /// pages of the form. Remove takes out the first occurrence and Add appends, so the order
        /// changes: [1, 3, 5] with old 3 and new 7 becomes [1, 5, 7]. oldIndex must have a value
        /// whenever any container matches the classifier, and newIndex must have one whenever
        /// oldIndex is found, since .Value is read.
        /// </summary>
        public static void SwitchEntityIdsInAllInlinesWithClassifier(
            this FormNavigationModel formModel,
            int? oldIndex,
            int? newIndex,
            string classifier)
        {
            foreach (var navigationElement in formModel.FormElementNavigation)
            {
                HandleInlineForClassifierAndIndexRecursively(
                    navigationElement.FormElements,
                    classifier,
                    inlineContainer =>
                    {
                        if (inlineContainer.InlineInstances.Contains(oldIndex.Value))
                        {
                            inlineContainer.InlineInstances.Remove(oldIndex.Value);
                            inlineContainer.InlineInstances.Add(newIndex.Value);
                        }
                    });
            }
        }

        /// <summary>
        /// Finds the inline container with the given classifier whose InlineInstances contains
        /// index. The callback overwrites container on every match, so the last match in walk order
        /// wins; the result is null when nothing matches.
        /// </summary>
        public static FormElementInlineContainer GetInlineContainerForEntityIndex(
            this FormNavigationModel formModel,
            int index,
            string classifier)
        {
            FormElementInlineContainer container = null;
            foreach (var navigationElement in formModel.FormElementNavigation)
            {
                HandleInlineForClassifierAndIndexRecursively(
                    navigationElement.FormElements,
                    classifier,
                    inlineContainer =>
                    {
                        if (inlineContainer.InlineInstances.Contains(index))
                        {
                            container = inlineContainer;
                        }
                    });
            }

            return container;
        }

        /// <summary>
        /// Depth-first walk that calls the action on each inline container whose ClassifierTypeUuid
        /// matches classifier by EqualsInsensitive. Like RecursivelyProcessInlines, it enters
        /// sections and repeating-container instances but not an inline container's children.
        /// </summary>
        public static void HandleInlineForClassifierAndIndexRecursively(
            IList<FormElementBase> formElements,
            string classifier,
            Action<FormElementInlineContainer> handleFoundInlineAction)
        {
            foreach (var formElement in formElements)
            {
                var inlineContainer = formElement as FormElementInlineContainer;
                if (inlineContainer != null && inlineContainer.ClassifierTypeUuid.EqualsInsensitive(classifier))
                {
                    handleFoundInlineAction(inlineContainer);
                }

                var section = formElement as FormElementSection;
                if (section != null)
                {
                    HandleInlineForClassifierAndIndexRecursively(section.ChildElements, classifier, handleFoundInlineAction);
                }

                var repeatingContainer = formElement as FormElementRepeatingContainer;
                if (repeatingContainer != null)
                {
                    foreach (var instance in repeatingContainer.RepeatingInstances)
                    {
                        HandleInlineForClassifierAndIndexRecursively(instance.ChildElements, classifier, handleFoundInlineAction);
                    }
                }
            }
        }

        /// <summary>
        /// Compares the current section tree against an updated one by walking only the current
        /// section's children. Each question, section and repeating container must have a
        /// counterpart with the same Uuid, the same type and the same IsVisible. Questions are also
        /// compared with questionComparisonFunc and sections recursively, while repeating
        /// containers need equal instance counts with each instance matched by RepeatingIndex.
        /// Children found only in the updated section, and inline containers, are not examined.
        /// Once isSame is false, the &amp;&amp; chains skip further comparisons, but the loop keeps
        /// running.
        /// </summary>
        public static bool IsEqualToOtherFormElement(
            this FormElementSection currentSection,
            FormElementSection updatedSection,
            Func<FormElementQuestion, FormElementQuestion, bool> questionComparisonFunc)
        {
            var isSame = true;
            foreach (var element in currentSection.ChildElements)
            {
                var oldQuestion = element as FormElementQuestion;
                if (oldQuestion != null)
                {
                    // the question was either removed or not yet created
                    var updatedQuestion = updatedSection.ChildElements.SingleOrDefault(c => c.Uuid.Equals(oldQuestion.Uuid)) as FormElementQuestion;
                    // The Uuid match uses string.Equals, so it is case-sensitive, and
                    // SingleOrDefault throws when two updated children share that Uuid. A match of
                    // a different element type casts to null and counts as a difference.
                    isSame = isSame && updatedQuestion != null
                             && updatedQuestion.IsVisible == oldQuestion.IsVisible
                             && questionComparisonFunc(
                                 updatedQuestion,
                                 oldQuestion);
                }

                var oldSection = element as FormElementSection;
                if (oldSection != null)
                {
                    // the section was either removed or not yet created
                    var updatedSectionFromUpdatedList = updatedSection.ChildElements.SingleOrDefault(c => c.Uuid.Equals(oldSection.Uuid)) as FormElementSection;
                    isSame = isSame && updatedSectionFromUpdatedList != null
                             && updatedSectionFromUpdatedList.IsVisible == oldSection.IsVisible
                             && IsEqualToOtherFormElement(oldSection, updatedSectionFromUpdatedList, questionComparisonFunc);
                }

                var oldContainer = element as FormElementRepeatingContainer;
                if (oldContainer != null)
                {
                    var updatedRepeatingContainer =
                        updatedSection.ChildElements.SingleOrDefault(c => c.Uuid.Equals(oldContainer.Uuid))
                        as FormElementRepeatingContainer;
                    // Equal counts plus a partner for each old instance, found by RepeatingIndex,
                    // mean the instance sets match when indexes are unique: old [0, 1] matches
                    // updated [1, 0], while updated [0, 2] fails. The instance loop runs only
                    // while isSame is still true.
                    isSame = isSame && updatedRepeatingContainer != null
                                    && updatedRepeatingContainer.IsVisible == oldContainer.IsVisible
                             && oldContainer.RepeatingInstances.Count == updatedRepeatingContainer.RepeatingInstances.Count;
                    if (isSame)
                    {
                        foreach (var oldInstance in oldContainer.RepeatingInstances)
                        {
                            var updatedInstance = updatedRepeatingContainer.RepeatingInstances.SingleOrDefault(
                                r => r.RepeatingIndex == oldInstance.RepeatingIndex);
                            isSame = isSame && updatedInstance != null && IsEqualToOtherFormElement(
                                oldInstance,
                                updatedInstance,
                                questionComparisonFunc);
                        }
                    }
                }
            }

            return isSame;
        }

        /// <summary>
        /// Depth-first search that returns the first element whose Uuid equals uuid by
        /// EqualsInsensitive, testing each element before its children. It descends only through
        /// FormElementSection children. Returns null for a null or empty list, or when nothing
        /// matches.
        /// </summary>
        public static FormElementBase GetFormElementWithUuidForList(this IList<FormElementBase> formElements, string uuid)
        {
            if (formElements != null && formElements.Any())
            {
                foreach (var formElement in formElements)
                {
                    if (formElement.Uuid.EqualsInsensitive(uuid))
                    {
                        return formElement;
                    }

                    var section = formElement as FormElementSection;
                    if (section != null)
                    {
                        var elementInSection = GetFormElementWithUuidForList(section.ChildElements, uuid);
                        if (elementInSection != null)
                        {
                            return elementInSection;
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the Uuid of the first element in depth-first document order that appears in
        /// questionUuids, so walk order decides rather than list order: with elements A then B and
        /// questionUuids [B, A], the result is A. Like GetFormElementWithUuidForList, it descends
        /// only into sections and returns null when nothing matches.
        /// </summary>
        public static string GetElementFromUuidList(this IList<FormElementBase> formElements, IList<string> questionUuids)
        {
            if (formElements != null && formElements.Any())
            {
                foreach (var formElement in formElements)
                {
                    if (questionUuids.Contains(formElement.Uuid))
                    {
                        return formElement.Uuid;
                    }

                    var section = formElement as FormElementSection;
                    if (section != null)
                    {
                        var elementInSection = GetElementFromUuidList(section.ChildElements, questionUuids);
                        if (elementInSection != null)
                        {
                            return elementInSection;
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// True for a question with a non-empty answer, or for a section or repeating container
        /// with such a question anywhere below it; the search stops at the first answer found.
        /// Elements of any other type give false.
        /// </summary>
        public static bool HasAnswers(this FormElementBase formElement)
        {
            var question = formElement as FormElementQuestion;
            if (question != null)
            {
                return !string.IsNullOrEmpty(question.Answer);
            }

            var section = formElement as FormElementSection;
            if (section != null)
            {
                foreach (var child in section.ChildElements)
                {
                    if (child.HasAnswers())
                    {
                        return true;
                    }
                }
            }

            var repeatingContainer = formElement as FormElementRepeatingContainer;
            if (repeatingContainer != null)
            {
                foreach (var child in repeatingContainer.RepeatingInstances)
                {
                    if (child.HasAnswers())
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Removes every hidden drilldown page from the form and drops its index from each inline
        /// container with the same classifier, searching the elements of all pages. An index is
        /// removed only when a hidden page has the same classifier, compared ordinally, and the
        /// same DrilldownIndex. Example: a hidden page with classifier C and index 2 turns a C
        /// container's [1, 2] into [1], and the page is removed. The casts need InlineInstances to
        /// be a List&lt;int&gt; and FormElementNavigation a List&lt;FormNavigationElementModel&gt;,
        /// or InvalidCastException is thrown.
        /// </summary>
        public static void ClearDDFs(this FormNavigationModel formModel)
        {
            var visibleNavs = formModel.FormElementNavigation;

            var ddfsToClear = visibleNavs.Where(nav =>
            {
                var ddf = nav as FormNavigationElementDrilldownModel;
                return ddf != null && !ddf.IsVisible;
            }).OfType<FormNavigationElementDrilldownModel>();

            var allElements = visibleNavs.SelectMany(f => f.FormElements).ToList();

            var classifiers = ddfsToClear.Select(d => d.ClassifierTypeUuid).Distinct();
            foreach (var classifier in classifiers)
            {
                HandleInlineForClassifierAndIndexRecursively(
                    allElements,
                    classifier,
                    container => ((List<int>)container.InlineInstances).RemoveAll(
                        i => ddfsToClear.Any(d => string.Equals(d.ClassifierTypeUuid, container.ClassifierTypeUuid)
                                                  && d.DrilldownIndex == i)));
            }

            ((List<FormNavigationElementModel>)formModel.FormElementNavigation).RemoveAll(nav => ddfsToClear.Contains(nav));
        }

        /// <summary>
        /// Clears hidden answers on one page by passing each top-level element to
        /// ClearInvisibleAnswers with no hidden parent.
        /// </summary>
        public static void ClearAnswers(this FormNavigationElementModel formModel, IAnswersContext context, IEngineSerializationService serializer)
        {
            foreach (var formElement in formModel.FormElements)
            {
                formElement.ClearInvisibleAnswers(context, serializer);
            }
        }

        /// <summary>
        /// Clears the answer and error of every question that is hidden itself or sits under a
        /// hidden section, inline container or repeating container; isParentHidden carries that
        /// hidden state down the recursion. A hidden repeating container is not cleared element by
        /// element but reset to a single empty instance built from its template.
        /// </summary>
        private static void ClearInvisibleAnswers(
            this FormElementBase formElement,
            IAnswersContext context,
            IEngineSerializationService serializer,
            bool isParentHidden = false)
        {
            // handle question
            var question = formElement as FormElementQuestion;
            if (question != null)
            {
                if (isParentHidden || !question.IsVisible)
                {
                    question.Answer = question.ErrorText = null;
                    question.HasError = false;
                }
            }

            // handle sub-section
            var section = formElement as FormElementSection;
            if (section != null && section.ChildElements != null)
            {
                foreach (var child in section.ChildElements)
                {
                    child.ClearInvisibleAnswers(context, serializer, isParentHidden || !section.IsVisible);
                }
            }

            // handle inline
            var inlineSection = formElement as FormElementInlineContainer;
            // Inline containers split by UpdateForms have null ChildElements, so in that form this
            // branch visits nothing.
            if (inlineSection != null && inlineSection.ChildElements != null)
            {
                foreach (var child in inlineSection.ChildElements)
                {
                    child.ClearInvisibleAnswers(context, serializer, isParentHidden || !inlineSection.IsVisible);
                }
            }

            // handle repeating container
            var repeatingContainer = formElement as FormElementRepeatingContainer;
            if (repeatingContainer != null)
            {
                if (isParentHidden || !repeatingContainer.IsVisible)
                {
                    // The reset instance reuses the first index above -1, so instances with
                    // indexes -1, 3 and 5 collapse to one with index 3. Only when no such index
                    // exists is the next index requested from the case model, using the section
                    // definition found in the rulebase.
                    var index = repeatingContainer.RepeatingInstances.FirstOrDefault(r => r.RepeatingIndex > -1)?.RepeatingIndex;
                    if (index == null)
                    {
                        var rulebase = context.Rulebase as SyncResult;
                        var sectionDefinition =
                            rulebase.GetFormDefinitionByUuid(context.NavigationUuid).MainSection.GetDefinitionByUuid(repeatingContainer.Uuid) as SectionDefinitionModel;
                        index = context.CaseModel.GetNextIndexForSection(context.LifeIndex, rulebase, sectionDefinition);
                    }

                    var newSection = repeatingContainer.CreateNewSectionElementFromTemplate(serializer);
                    newSection.RepeatingIndex = index;
                    repeatingContainer.RepeatingInstances = new List<FormElementSection>() { newSection };
                }
                else
                {
                    // This branch runs only when the container and its parents are visible, so
                    // each instance is made visible and recursed with isParentHidden false. Its
                    // questions are then cleared only if they are hidden themselves or under a
                    // hidden subsection.
                    foreach (var sectionInstance in repeatingContainer.RepeatingInstances)
                    {
                        sectionInstance.IsVisible = repeatingContainer.IsVisible;
                        sectionInstance.ClearInvisibleAnswers(context, serializer, false);
                    }
                }
            }
        }

        /// <summary>
        /// Builds the new section by serializing SectionTemplate with Json.NET and deserializing it
        /// through the engine serializer, so the result is a separate object and editing it leaves
        /// the template as it was.
        /// </summary>
        public static FormElementSection CreateNewSectionElementFromTemplate(
            this FormElementRepeatingContainer repeatingContainer,
            IEngineSerializationService serializer)
        {
            var sectionAsString = JsonConvert.SerializeObject(repeatingContainer.SectionTemplate);
            return serializer.DeserializeFormModel<FormElementSection>(sectionAsString);
        }

        /// <summary>
        /// Collects the path to every inline container with the given classifier whose
        /// InlineInstances holds index: the container itself, then each ancestor on the way up,
        /// deepest first. Example: for [A], where section A holds section B and B holds the
        /// matching container C, the result is [C, B, A]. It returns null rather than an empty list
        /// when nothing matches, and the recursive call relies on that to leave non-ancestors out.
        /// </summary>
        public static IList<FormElementBase> GetParentFormElementsByElementUuid(
            this IList<FormElementBase> childElements,
            string classifierUuid,
            int index)
        {
            var parentElementsList = new List<FormElementBase>();
            foreach (var child in childElements)
            {
                var inlineContainer = child as FormElementInlineContainer;
                if (inlineContainer != null && inlineContainer.ClassifierTypeUuid.EqualsInsensitive(classifierUuid) &&
                    inlineContainer.InlineInstances.Contains(index))
                {
                    parentElementsList.Add(child);
                }

                var childElementsOfCurrentChild = child.GetChildElements();

                if (childElementsOfCurrentChild != null && childElementsOfCurrentChild.Any())
                {
                    var parentList = GetParentFormElementsByElementUuid(childElementsOfCurrentChild, classifierUuid, index);
                    if (parentList != null)
                    {
                        parentElementsList.AddRange(parentList);
                        parentElementsList.Add(child);
                    }
                }
            }

            return parentElementsList.Any() ? parentElementsList : null;
        }

        /// <summary>
        /// Gives the children a walk should visit: a section's own ChildElements list, a new list
        /// of an inline container's sections, or a new list of a repeating container's instances.
        /// Returns null for other elements, or when the relevant list is null.
        /// </summary>
        private static IList<FormElementBase> GetChildElements(this FormElementBase formElement)
        {
            var sectionNavigationElementModel = formElement as FormElementSection;

            if (sectionNavigationElementModel != null)
            {
                return sectionNavigationElementModel.ChildElements;
            }

            var inlineContainerNavigationElementModel = formElement as FormElementInlineContainer;

            if (inlineContainerNavigationElementModel != null
                && inlineContainerNavigationElementModel.ChildElements != null)
            {
                return inlineContainerNavigationElementModel.ChildElements.OfType<FormElementBase>().ToList();
            }

            var repeatingContainer = formElement as FormElementRepeatingContainer;

            if (repeatingContainer != null && repeatingContainer.RepeatingInstances != null)
            {
                return repeatingContainer.RepeatingInstances.OfType<FormElementBase>().ToList();
            }

            return null;
        }

    }
}
