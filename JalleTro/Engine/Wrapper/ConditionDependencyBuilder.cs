/*
 * Builds lookup tables that say which form elements must be re-evaluated when an attribute's value
 * changes. Each element's condition rows are read, and the element's UUID is listed under every
 * attribute those rows test. The relation map links each question to the attribute it answers. The
 * string-based path then expands each attribute's list transitively: through questions whose own
 * attributes drive further conditions, and through non-repeating sections whose child questions
 * do. The FormElementDependencyModel-based path records direct dependencies only, together with
 * the form UUID.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common.Core;
using JalleTro.Engine;
using JalleTro.Engine.Evaluator;
using JalleTro.Engine.Interface;

namespace JalleTro.Engine.Wrapper
{
    public static class ConditionDependencyBuilder
    {
        // build index of dependencies
        public static void AddDependencies(SectionDefinitionModel mainSection,
                                            ref IDictionary<String, IList<String>> dependencyMap,
                                            ref IDictionary<String, String> relationMap,
                                            ref IDictionary<String, IList<String>> formDependencyMap)
        {
            if (dependencyMap == null)
            {
                dependencyMap = new Dictionary<string, IList<string>>();
            }
            if (relationMap == null)
            {
                relationMap = new Dictionary<string, string>();
            }
            if (formDependencyMap == null)
            {
                formDependencyMap = new Dictionary<string, IList<string>>();
            }

            BuildConditionDependencyMap(mainSection, dependencyMap, relationMap);
            AddTransitivityToDependencyMap(mainSection, dependencyMap, relationMap);
        }

        /// <summary>
        /// Starts from empty maps on every call, so earlier results are discarded.
        /// </summary>
        public static void RebuildDependencies(SectionDefinitionModel mainSection, IRulebaseSyncResult rulebaseSyncResult, string applicationFormUuid, out IDictionary<String, IList<String>> dependencyMap, out IDictionary<String, String> relationMap, out IDictionary<String, IList<String>> formDependencyMap)
        {
            dependencyMap = new Dictionary<string, IList<string>>();
            relationMap = new Dictionary<string, string>();
            formDependencyMap = new Dictionary<string, IList<string>>();
            BuildConditionDependencyMap(mainSection, dependencyMap, relationMap);
            AddTransitivityToDependencyMap(mainSection, dependencyMap, relationMap);
            AddFormConditionsToDependencyMap(rulebaseSyncResult, applicationFormUuid, formDependencyMap);
        }

        private static void AddFormConditionsToDependencyMap(IRulebaseSyncResult rulebaseSyncResult, string applicationFormUuid, 
            IDictionary<string, IList<string>> formDependencyMap)
        {
            // The application form is matched by UUID case-insensitively, and SingleOrDefault
            // throws if two forms match. If no form matches, the map stays empty.
            var form = ((SyncResult) rulebaseSyncResult).ApplicationForms.SingleOrDefault(a => a.Uuid.EqualsInsensitive(applicationFormUuid));
            if (form != null)
            {
                foreach (var element in form.Elements)
                {
                    AddDependencyForUuid(element.Uuid, element.ConditionalObject, formDependencyMap);
                }
            }
        }

        /// <summary>
        /// Lists each question and section of the form under every attribute its condition reads,
        /// and each question under its own attribute in the relation map. Chains are not followed
        /// here; the caller re-evaluates each changed element as a new trigger.
        /// </summary>
        public static void AddFormDependencies(FormDefinitionModel formDefinition, IDictionary<string, IList<FormElementDependencyModel>> dependencyMap,
            IDictionary<string, string> relationMap)
        {
            AddSectionDependencies(formDefinition.Uuid, formDefinition.MainSection, dependencyMap, relationMap);
        }

        /// <summary>
        /// Lists each element of the application form under the attributes its condition reads,
        /// with the uuid of the form it shows. Elements without a form, such as drill-down places,
        /// are left out.
        /// </summary>
        public static void AddFormConditionsToDependencyMap(IRulebaseSyncResult rulebaseSyncResult, string applicationFormUuid,
            IDictionary<string, IList<FormElementDependencyModel>> formDependencyMap)
        {
            var form = ((SyncResult) rulebaseSyncResult).ApplicationForms.SingleOrDefault(a => a.Uuid.EqualsInsensitive(applicationFormUuid));
            // A missing form yields an empty sequence, so the map is left unchanged.
            foreach (var element in form?.Elements.Where(e => e.FormDefinition != null) ?? Enumerable.Empty<ApplicationFormElementModel>())
            {
                AddDependencyForDefinition(element.FormDefinition.Uuid, element.Uuid, null, element.ConditionalObject, formDependencyMap);
            }
        }

        /// <summary>
        /// Walks the section tree depth-first. Each question is listed by its condition and linked
        /// to its attribute. Each nested section is listed by its own condition and then walked.
        /// </summary>
        private static void AddSectionDependencies(string formUuid, SectionDefinitionModel section, IDictionary<string, IList<FormElementDependencyModel>> dependencyMap,
            IDictionary<string, string> relationMap)
        {
            foreach (var childDefinition in section.ChildDefinitions)
            {
                var questionDefinition = childDefinition as QuestionDefinitionModel;
                if (questionDefinition != null)
                {
                    AddDependencyForDefinition(formUuid, questionDefinition.Uuid, questionDefinition, questionDefinition.ConditionalObject, dependencyMap);
                    AddDependencyAttributeForQuestion(questionDefinition.Uuid, questionDefinition.AttributeDefinitionUuid, relationMap);
                }

                var sectionDefinition = childDefinition as SectionDefinitionModel;
                if (sectionDefinition != null)
                {
                    AddDependencyForDefinition(formUuid, sectionDefinition.Uuid, sectionDefinition, sectionDefinition.ConditionalObject, dependencyMap);
                    AddSectionDependencies(formUuid, sectionDefinition, dependencyMap, relationMap);
                }
            }
        }

        /// <summary>
        /// Adds one dependency under every attribute the condition rows mention; an equal entry is
        /// not added twice. A null condition adds nothing.
        /// </summary>
        private static void AddDependencyForDefinition(string formUuid, string definitionUuid, ConditionFormElementModel definitionModel,
            ConditionalObjectModel conditionModel, IDictionary<string, IList<FormElementDependencyModel>> dependencyMap)
        {
            if (conditionModel == null)
            {
                return;
            }

            foreach (var row in conditionModel.ConditionGroups.SelectMany(g => g.Conditions))
            {
                var dependency = new FormElementDependencyModel
                {
                    DefinitionUuid = definitionUuid,
                    FormUuid = formUuid,
                    AttributeUuid = row.AttributeDefinitionUuid,
                    DefinitionModel = definitionModel
                };

                // The lists are plain List instances, because callers remove entries with RemoveAll.
                if (!dependencyMap.TryGetValue(row.AttributeDefinitionUuid, out var dependencies))
                {
                    dependencies = new List<FormElementDependencyModel>();
                    dependencyMap.Add(row.AttributeDefinitionUuid, dependencies);
                }

                if (!dependencies.Any(d => d.IsEqual(dependency)))
                {
                    dependencies.Add(dependency);
                }
            }
        }

        /// <summary>
        /// For each attribute key, the list grows while it is being walked: j runs to the current
        /// Count, so appended UUIDs are expanded too. Example: A maps to [Q1], Q1 answers attribute
        /// B, and B maps to [S2]. A then becomes [Q1, S2]. S2 is a section, so the lists of the
        /// attributes of its child questions are appended as well.
        /// </summary>
        private static void AddTransitivityToDependencyMap(SectionDefinitionModel mainSection, IDictionary<string, IList<string>> dependencyMap, IDictionary<string, string> relationMap)
        {
            // Keys are read by position, and only values of existing keys are replaced, so the key
            // count stays fixed during the loop.
            for (int i = 0; i < dependencyMap.Keys.Count; i++)
            {
                string dependentDefinitionUuid = dependencyMap.Keys.ElementAt(i);

                var dependencyList = dependencyMap[dependentDefinitionUuid].ToList();
                for (int j = 0; j < dependencyList.Count; j++)
                {
                    string uuid = dependencyList[j];
                    string definitionAttributeUuid = null;
                    IList<string> definitionDependencyList = null;
                    if (relationMap.TryGetValue(uuid, out definitionAttributeUuid))
                    {
                        dependencyMap.TryGetValue(definitionAttributeUuid, out definitionDependencyList);
                    } 
                    else
                    {
                        // A UUID that is not a question is looked up in the tree. Only sections
                        // contribute here; anything else adds nothing.
                        var sectionDefinitionModel = mainSection.GetDefinitionByUuid(uuid) as SectionDefinitionModel;
                        if (sectionDefinitionModel != null)
                        {
                            definitionDependencyList = GetSectionDependencies(sectionDefinitionModel, dependencyMap);
                        }
                    }

                    if (definitionDependencyList != null)
                    {
                        foreach (var newUuid in definitionDependencyList)
                        {
                            if (!dependencyList.Contains(newUuid))
                            {
                                dependencyList.Add(newUuid);
                            }
                        }
                    }
                }

                // The expanded list replaces the stored one, so later keys that reach this
                // attribute see the expanded version.
                dependencyMap[dependentDefinitionUuid] = dependencyList.Distinct().ToList();
            }
        }

        /// <summary>
        /// Collects the dependency lists of every question attribute in the section and its nested
        /// sections. A repeating section contributes nothing, including its children. The result
        /// can hold duplicates, which callers must remove.
        /// </summary>
        public static IList<T> GetSectionDependencies<T>(SectionDefinitionModel sectionDefinition, IDictionary<string, IList<T>> dependencyMap)
        {
            var returnArray = new List<T>();

            if (!sectionDefinition.Repeating)
            {
                foreach (var childDefinition in sectionDefinition.ChildDefinitions)
                {
                    {
                        var questionDefinition = childDefinition as QuestionDefinitionModel;
                        if (questionDefinition != null)
                        {
                            // Keys are compared case-insensitively across all entries;
                            // SingleOrDefault throws if two keys differ only in case.
                            var attdependencyList = dependencyMap.SingleOrDefault(a => a.Key.EqualsInsensitive(questionDefinition.AttributeDefinitionUuid)).Value;
                            if (attdependencyList != null && attdependencyList.Any())
                            {
                                returnArray.AddRange(attdependencyList);
                            }
                        }
                    }
                    {
                        var sectionDefinition2 = childDefinition as SectionDefinitionModel;
                        if (sectionDefinition2 != null)
                        {
                            returnArray.AddRange(GetSectionDependencies(sectionDefinition2, dependencyMap));
                        }
                    }
                }
            }

            return returnArray;
        }

        /// <summary>
        /// Direct dependencies only: each question and section is listed under the attributes its
        /// own condition reads, and the walk descends into every section.
        /// </summary>
        private static void BuildConditionDependencyMap(SectionDefinitionModel mainSection, IDictionary<String, IList<String>> dependencyMap, IDictionary<String, String> relationMap)
        {
            foreach (var childDefinition in mainSection.ChildDefinitions)
            {
                {
                    var questionDefinition = childDefinition as QuestionDefinitionModel;
                    if (questionDefinition != null)
                    {
                        AddDependencyForUuid(questionDefinition.Uuid, questionDefinition.ConditionalObject, dependencyMap);
                        AddDependencyAttributeForQuestion(questionDefinition.Uuid, questionDefinition.AttributeDefinitionUuid, relationMap);
                    }
                }
                {
                    var sectionDefinition = childDefinition as SectionDefinitionModel;
                    if (sectionDefinition != null)
                    {
                        AddDependencyForUuid(sectionDefinition.Uuid, sectionDefinition.ConditionalObject, dependencyMap);

                        BuildConditionDependencyMap(sectionDefinition, dependencyMap, relationMap);
                    }
                }
            }
        }

        /// <summary>
        /// A repeated question UUID keeps the last attribute UUID seen.
        /// </summary>
        private static void AddDependencyAttributeForQuestion(string questionUuid, string attributeUuid, IDictionary<String, String> relationMap)
        {
            if (!relationMap.ContainsKey(questionUuid))
            {
                relationMap.Add(questionUuid, attributeUuid);
            } 
            else
            {
                relationMap[questionUuid] = attributeUuid;
            }
        }

        /// <summary>
        /// Lists definitionUuid under every attribute in every condition group, with no duplicate
        /// within a list. A null condition adds nothing.
        /// </summary>
        private static void AddDependencyForUuid(string definitionUuid, ConditionalObjectModel conditionModel,
                                                    IDictionary<string, IList<string>> dependencyMap)
        {
            if (conditionModel == null)
            { 
                return; 
            }

            foreach (var priorityGroup in conditionModel.ConditionGroups)
            {
                foreach (var row in priorityGroup.Conditions)
                {
                    if (dependencyMap.ContainsKey(row.AttributeDefinitionUuid))
                    {
                        if (!dependencyMap[row.AttributeDefinitionUuid].Contains(definitionUuid))
                        {
                            dependencyMap[row.AttributeDefinitionUuid].Add(definitionUuid);
                        }
                    }
                    else
                    {
                        dependencyMap.Add(row.AttributeDefinitionUuid, new List<string> { definitionUuid });
                    }
                }
            }
        }
    }
}
