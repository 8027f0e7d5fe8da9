/*
 * Works out where a DDF belongs, either as an index in a life's navigation list or as an index
 * among an inline container's DDFs, and finds the entry preamble of the placeholder a DDF form
 * maps to. Application-form element Index values give the coarse order, and navigation list
 * indices give the insertion point. DDFs of one classifier are ordered by the Index their type
 * value has in the rulebase reference data. The methods hold no state and read only the case model
 * and rulebase passed to them, except FindPreviousActivationFromList, which appends to the list
 * the caller passes in.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common.Core;
using JalleTro.Engine.Interface;
using Newtonsoft.Json;

namespace JalleTro.Engine.Wrapper
{
    public static class DrillDownHelpers
    {
        /// <summary>
        /// Single throws unless exactly one navigation model has this lifeIndex, and a missing
        /// application form yields null. The placeholder query is lazy, so Count() and the later
        /// ordering each re-run the condition evaluator.
        /// </summary>
        public static ApplicationFormElementModel GetDDFPlaceholderInApplicationFormNavigation(IConditionEvaluator conditionEvaluator, SyncResult rulebase, CaseModel caseModel, int lifeIndex, string formClassifierUuid, string triggerFormUuid)
        {
            LifeNavigationModel lifeNavigationModel = caseModel.NavigationModels.Single(l => l.LifeIndex == lifeIndex);
            ApplicationFormModel appForm = rulebase.ApplicationForms.SingleOrDefault(a => a.Uuid.EqualsInsensitive(lifeNavigationModel.NavigationModel.ApplicationFormUuid));
            var ddfPlaceholders = appForm?.Elements.Where(e => e.Type == ApplicationFormElementType.Placeholder && e.DrilldownClassifierType.Uuid.EqualsInsensitive(formClassifierUuid) && conditionEvaluator.EvaluateCondition(e.ConditionalObject));
            ApplicationFormElementModel triggeringForm = appForm?.Elements.FirstOrDefault(e => string.Equals(triggerFormUuid, e.FormDefinition?.Uuid));
            
            ApplicationFormElementModel ddfPlaceholder = ddfPlaceholders?.FirstOrDefault();
            // With several visible placeholders, the first by Index after the triggering form
            // wins. For example, placeholders at 2 and 7 with the trigger at 4 give 7, and a
            // trigger at 8 gives null. If the trigger is not found, the lifted comparison with
            // null is false, so the result is null.
            if (ddfPlaceholders != null && ddfPlaceholders.Count() > 1)
            {
                ddfPlaceholder = ddfPlaceholders.OrderBy(d => d.Index).FirstOrDefault(p => p.Index > triggeringForm?.Index);
            }

            return ddfPlaceholder;
        }

        /// <summary>
        /// Returns the navigation list index at which ddfModel should be inserted, or -1 when no
        /// visible placeholder lies at or after the triggering form.
        /// </summary>
        public static int GetDDFPositionInApplicationFormNavigation(FormNavigationElementDrilldownModel ddfModel,IConditionEvaluator conditionEvaluator, SyncResult rulebase, CaseModel caseModel, int lifeIndex, string formClassifierUuid, string triggerFormUuid)
        {
            LifeNavigationModel lifeNavigationModel = caseModel.NavigationModels.Single(l => l.LifeIndex == lifeIndex);
            // The "Bootstrap_Form" application form, matched in any case, skips placeholder lookup
            // and always appends at the end.
            if (lifeNavigationModel.NavigationModel.ApplicationFormUuid.EqualsInsensitive("Bootstrap_Form"))
            {
                return lifeNavigationModel.NavigationModel.NavigationList.Count;
            }
            ApplicationFormModel appForm = rulebase.ApplicationForms.SingleOrDefault(a => a.Uuid.EqualsInsensitive(lifeNavigationModel.NavigationModel.ApplicationFormUuid));
            ApplicationFormElementModel triggeringForm = appForm?.Elements.FirstOrDefault(e => string.Equals(triggerFormUuid, e.FormDefinition?.Uuid));
            
            ApplicationFormElementModel ddfPlaceholder = GetDDFPlaceholderInApplicationFormNavigation(conditionEvaluator,rulebase, caseModel, lifeIndex, formClassifierUuid, triggerFormUuid);
            // With a single candidate the placeholder lookup ignores the trigger's position, so
            // this test is what rejects a placeholder that comes before it.
            if (ddfPlaceholder == null || ddfPlaceholder.Index < triggeringForm?.Index)
            {
                return -1;
            }

            // The first base form, by application-form Index, after the placeholder that is also
            // present in this life's navigation list. It bounds the slot for the DDF.
            ApplicationFormElementModel nextBaseForm = appForm?.Elements
                .Where(e => e.Type == ApplicationFormElementType.BaseForm && lifeNavigationModel.NavigationModel.NavigationList.Any(n => n.Uuid.EqualsInsensitive(e.FormDefinition?.Uuid) && e.Index > ddfPlaceholder?.Index))
                .OrderBy(a => a.Index)
                .FirstOrDefault();

            // FindIndex gives -1 when the trigger is not in the navigation list, so the window
            // below then starts at index 0.
            int triggeringFormInNavIndex = lifeNavigationModel.NavigationModel.NavigationList.ToList().FindIndex(f => f.Uuid.EqualsInsensitive(triggeringForm?.FormDefinition?.Uuid));
            int nextFormInNavigationIndex = nextBaseForm != null ? lifeNavigationModel.NavigationModel.NavigationList.ToList().FindIndex(f => f.Uuid.EqualsInsensitive(nextBaseForm.FormDefinition?.Uuid)) : lifeNavigationModel.NavigationModel.NavigationList.Count;

            
            // Drilldown entries strictly after the trigger and up to the next base form. The upper
            // bound is the list Count when no base form follows.
            var formsInLifeCycleByOrder = lifeNavigationModel.NavigationModel.NavigationList
                .Select((form, index) => new {form, index})
                .Where(i => i.form.Type == NavigationElementModelType.Drilldown && i.index > triggeringFormInNavIndex && i.index <= nextFormInNavigationIndex);
            
            // An empty window with a following base form means the DDF goes directly before that
            // base form.
            if (nextBaseForm != null && !formsInLifeCycleByOrder.Any())
            {
                return lifeNavigationModel.NavigationModel.NavigationList.ToList().FindIndex(f => f.Uuid.EqualsInsensitive(nextBaseForm.FormDefinition.Uuid));
            }
            // The rank of the new DDF's type value in the reference data, or 0 when the value is
            // unset.
            int referenceOrder = GetReferenceDataIndexByClassifierUuid(rulebase, caseModel, lifeIndex, ddfModel.ClassifierTypeUuid, ddfModel.DrilldownIndex);
            NavigationElementModel greaterDDFOrder = null;
            // Walks the window in navigation order, looking only at DDFs with the same classifier,
            // and returns the first one whose rank is strictly greater, so equal ranks go after
            // existing ones. For example, ranks 1 and 3 at indices 5 and 6 with a new rank of 2
            // give 6.
            foreach (var formIndex in formsInLifeCycleByOrder)
            {
                var ddFormInPosition = caseModel.GetFormModelDDFByUuid(lifeIndex, formIndex.form.Index, formIndex.form.Uuid);
                if (ddfModel.ClassifierTypeUuid != ddFormInPosition.ClassifierTypeUuid)
                {
                    continue;
                }
                greaterDDFOrder = formIndex.form;
                // Index.Value throws if the navigation entry has no Index.
                var foundReferenceOrder = GetReferenceDataIndexByClassifierUuid(rulebase, caseModel, lifeIndex, ddFormInPosition.ClassifierTypeUuid, formIndex.form.Index.Value);
                if (foundReferenceOrder > referenceOrder)
                {
                    return formIndex.index;
                }
            } 
            
            // Every same-classifier rank was less than or equal to the new one, so the DDF goes
            // right after the last of them. In the example above, a new rank of 4 gives 7.
            if (greaterDDFOrder != null)
            {
                return lifeNavigationModel.NavigationModel.NavigationList.IndexOf(greaterDDFOrder) + 1; //One before the next DDF
            }

            return lifeNavigationModel.NavigationModel.NavigationList.Count; //otherwise last position
        }

        /// <summary>
        /// Returns the navigation index of the first base form after formElement that appears in
        /// the navigation list, so the element is inserted before it. When no such form exists, it
        /// returns Count.
        /// </summary>
        public static int GetPositionInApplicationFormNavigation(ApplicationFormModel appForm, ApplicationFormElementModel formElement, NavigationModel navigationModel)
        {
            ApplicationFormElementModel nextBaseForm = appForm?.Elements
                .Where(e =>
                    e.Type == ApplicationFormElementType.BaseForm &&
                    e.Index > formElement.Index &&
                    navigationModel.NavigationList.Any(n => n.Uuid.EqualsInsensitive(e.FormDefinition?.Uuid)))
                .OrderBy(a => a.Index).FirstOrDefault();

            if (nextBaseForm == null)
            {
                return navigationModel.NavigationList.Count;
            }

            // The Any filter above ensures a match exists, but Single still throws if two
            // navigation entries share the Uuid.
            NavigationElementModel navFormElement =
                navigationModel.NavigationList.Single(f => f.Uuid.EqualsInsensitive(nextBaseForm.FormDefinition.Uuid));

            return navigationModel.NavigationList.IndexOf(navFormElement);
        }

        /// <summary>
        /// Only Ddf-type forms have a preamble. The form's own Uuid is passed as the trigger, so
        /// with several placeholders the one after this form's element is chosen. Returns null for
        /// other types or when no placeholder matches.
        /// </summary>
        public static TextResourceModel GetStandaloneDDFPreamble(FormDefinitionModel formDefinition, SyncResult rulebase, CaseModel caseModel,
            int lifeIndex, IConditionEvaluator conditionEvaluator)
        {
            if (formDefinition.Type == FormDefinitionType.Ddf)
            {
                // First throws when no entity definition matches the form's EntityUuid, ignoring
                // case.
                var formClassifierUuid = rulebase.GetRootDataModel().EntityDefinitions
                    .First(e => e.Uuid.EqualsInsensitive(formDefinition.EntityUuid)).ParentClassifierTypeUuid;
                return GetDDFPlaceholderInApplicationFormNavigation(conditionEvaluator,rulebase, caseModel, lifeIndex, formClassifierUuid, formDefinition.Uuid)?.EntryPreamble;
            }

            return null;
        }
        /// <summary>
        /// Reads the type attribute value of the repeating instance whose RepeatableIndex equals
        /// ddfIndex and ranks it in that classifier's reference data.
        /// </summary>
        private static int GetReferenceDataIndexByClassifierUuid(SyncResult rulebase, CaseModel caseModel, int lifeIndex, string classifierTypeUuid, int ddfIndex)
        {
            object ddfValueUuid = caseModel.DataModel.GetLife(lifeIndex).GetEntityContainerWithClassifierTypeUuid(rulebase.GetRootDataModel(), classifierTypeUuid)
                .RepeatingInstances.SingleOrDefault(s => s.RepeatableIndex == ddfIndex)?.GetTypeAttribute()?.Value;
            if (ddfValueUuid == null) //degradeing gracefully in case the attribute value was not set. 
            {
                return 0;
            }
            // The classifier match here uses == and is case-sensitive, unlike the Uuid matches
            // elsewhere.
            var target = rulebase.GetRootDataModel().EntityDefinitions.SingleOrDefault(e => e.ClassifierTypeUuid == classifierTypeUuid);
            return GetReferenceDataIndex(rulebase, target.GetTypeAttributeDefinition(), (string)ddfValueUuid);
        }
        
        public static int GetReferenceDataIndex(SyncResult rulebase, AttributeDefinitionModel attributeDefinition, string valueUuid)
        {
            // The Uuid match is case-sensitive. A value missing from the reference data, or a
            // present item with a null Index, gives 0.
            return rulebase.GetReferenceModelForAttribute(attributeDefinition).ReferenceData
                .FirstOrDefault(s => s.Uuid.Equals(valueUuid))
                ?.Index ?? 0;
        }
        /// <summary>
        /// Ranks a DDF by its activating question's reference data rather than by its own
        /// classifier's. rulebaseSync must be a SyncResult, because the cast result is used without
        /// a null check.
        /// </summary>
        public static int GetDrilldownReferenceDataIndex(FormNavigationElementDrilldownModel drilldownModel,
            CaseModel caseModel, int lifeIndex, IRulebaseSyncResult rulebaseSync)
        {
            SyncResult rulebase = rulebaseSync as SyncResult;
            QuestionDefinitionModel activationQuestion = rulebase.GetElementDefinitionByElementUuid(drilldownModel.ActivationQuestionSource) as QuestionDefinitionModel;
            AttributeDefinitionModel attDefinition = rulebase.GetRootDataModel().GetDataModelAttributeByUuid(activationQuestion.AttributeDefinitionUuid);
            DataEntity ddfDataEntity =  caseModel.DataModel.GetLife(lifeIndex).GetEntityContainerWithClassifierTypeUuid(rulebase.GetRootDataModel(), drilldownModel.ClassifierTypeUuid)
                ?.RepeatingInstances.SingleOrDefault(e => e.RepeatableIndex == drilldownModel.DrilldownIndex);
            var activationSourceAttribute = ddfDataEntity?.GetTypeAttribute();
            if (activationSourceAttribute?.Value == null)
            {
                return 0;
            }
            //Trying to find activation UUID by destination value.
            object activationUuid = attDefinition.GetActivationUuidByDestinationUuid(rulebase, activationSourceAttribute.Value.ToString(),
                                        attDefinition.Uuid, activationSourceAttribute.DefinitionUuid) ??
                                    activationSourceAttribute.Value;//if no definition is found degrade gracefully.

            return GetReferenceDataIndex(rulebase, attDefinition, (string)activationUuid);
            
        }

        /// <summary>
        /// Returns the index within the non-null inline DDF list at which ddfModel belongs. The
        /// result can differ from an index into InlineInstances.
        /// </summary>
        public static int CalculateDrillDownPosition(CaseModel caseModel, int lifeIndex, SyncResult rulebase, string navigationUuid, FormNavigationElementDrilldownModel ddfModel, FormElementInlineContainer inlineContainer)
        {
            var allInlineDDFByUuid = inlineContainer.InlineInstances
                .Select(a => caseModel.GetFormModelDDFByClassifier(lifeIndex,  a, inlineContainer.ClassifierTypeUuid)).Where(s=>s!=null).ToList();
            // This list runs parallel to allInlineDDFByUuid, so an index in one is the same DDF in
            // the other.
            var activatingQuestions = allInlineDDFByUuid.Select(a => a.ActivationQuestionSource).ToList();
            // Siblings activated by the same question, compared case-sensitively.
            var ddfs = allInlineDDFByUuid.Where(s => string.Equals(s.ActivationQuestionSource, ddfModel.ActivationQuestionSource)).ToList();
            FormDefinitionModel form = rulebase.GetFormDefinitionByUuid(navigationUuid);
            if (ddfs.Any())
            {
                // Inside a repeater, DrilldownIndex decides the order. For example, siblings 0 and
                // 2 with a new index of 1 give the position of sibling 2. Without a larger
                // sibling, the DDF goes after the last sibling in container order.
                if (form.MainSection.IsDefinitonInsideRepeater(ddfModel.ActivationQuestionSource) == true)
                {
                    var nextDdf = ddfs.OrderBy(d => d.DrilldownIndex).FirstOrDefault(i => i.DrilldownIndex > ddfModel.DrilldownIndex);
                    if (nextDdf == null)
                    {
                        return allInlineDDFByUuid.IndexOf(ddfs.Last())+1;
                    }
                    return allInlineDDFByUuid.IndexOf(nextDdf);
                }
                //Getting reference data index by its DDF value starting from the activation source and then being able to compare indexes to define a position
                var listOfValue = ddfs.Union(new List<FormNavigationElementDrilldownModel>{ddfModel})
                    .Select(s => new { drilldownIndex = s.DrilldownIndex, referenceOrder = GetDrilldownReferenceDataIndex(s, caseModel, lifeIndex, rulebase)});
                // The stable ascending sort gives the new DDF's rank among its siblings. For
                // example, ranks 1 and 3 with a new rank of 2 give 1. ddfs[position] uses
                // container order, so the result matches the rank when the siblings are already in
                // reference order.
                var position = listOfValue.OrderBy(s => s.referenceOrder).ToList().FindIndex(s => s.drilldownIndex == ddfModel.DrilldownIndex);
                // A rank equal to the sibling count means the DDF sorts last.
                if (position >= ddfs.Count())
                {
                    return allInlineDDFByUuid.IndexOf(ddfs.Last()) + 1;
                }
                return allInlineDDFByUuid.IndexOf(ddfs[position]);
            }
            // With no siblings, look for the latest activating question that comes before this
            // DDF's question in the form's layout.
            var activationQuestionFound = FindPreviousActivationFromList(form.MainSection, activatingQuestions.Distinct().ToList(),new List<string>(), ddfModel.ActivationQuestionSource);
            //We are degrading gracefully by counting the activating questions (DDF) left to the delete potential position.
            if (string.IsNullOrEmpty(activationQuestionFound))
            {
                //a degrading to backup, we search the last ddf in the navigation based on the page_id order
                activationQuestionFound = allInlineDDFByUuid.LastOrDefault(inlineDDF => 
                        rulebase.GetFormDefinitionByUuid(inlineDDF.Uuid).HasQuestionWithUuid(ddfModel.ActivationQuestionSource))
                    ?.ActivationQuestionSource;
            }

            if (!string.IsNullOrEmpty(activationQuestionFound))
            {
                // Inserts after the last inline DDF activated by the found question.
                return activatingQuestions.LastIndexOf(activationQuestionFound)+1; 
            }
            
            return 0;//defining that in theory the first DDF.
        }
        
        /// <summary>
        /// Walks sections depth-first in child order. Activating questions seen before
        /// currentQuestion collect in foundQuestions, which the recursive calls share, so callers
        /// pass an empty list. For example, with Q1 and Q3 activating and Q4 current, the result is
        /// Q3. The result is null when currentQuestion is never reached or nothing comes before it.
        /// </summary>
        public static string FindPreviousActivationFromList(SectionDefinitionModel sectionDefinition, IList<string> activatingQuestions, IList<string> foundQuestions, string currentQuestion)
        {
            foreach (FormElementDefinitionModel formElementDefinitionModel in sectionDefinition.ChildDefinitions)
            {
                SectionDefinitionModel hasChildSecDef = formElementDefinitionModel as SectionDefinitionModel;
                if (hasChildSecDef != null)
                {
                    string activationSource = FindPreviousActivationFromList(hasChildSecDef, activatingQuestions, foundQuestions, currentQuestion);
                    if (!string.IsNullOrEmpty(activationSource))
                    {
                        return activationSource;
                    }
                }

                QuestionDefinitionModel questionDefinitionModel = formElementDefinitionModel as QuestionDefinitionModel;
                if (questionDefinitionModel != null)
                {
                    // Uuid comparison here is case-sensitive.
                    if (string.Equals(questionDefinitionModel.Uuid, currentQuestion))
                    {
                        return foundQuestions.LastOrDefault();
                    }

                    if (activatingQuestions.Contains(questionDefinitionModel.Uuid))
                    {
                        foundQuestions.Add(questionDefinitionModel.Uuid);
                    }
                }
            }

            return null;
        }
    }
}
