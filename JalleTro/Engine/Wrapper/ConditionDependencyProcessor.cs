/*
 * Works out which questions, sections and whole forms of one life in a case become visible or
 * hidden after answers change, and reports each change through a caller-supplied callback. Three
 * dictionaries, rebuilt per case and life, link question definitions to attributes and attributes
 * to the form elements and forms whose conditions read them. EvaluateConditionFormVisibility first
 * refreshes those maps. Then, for each changed answer, it evaluates element conditions through
 * ProcessDependenciesForLocator and form conditions through ProcessConditionsForForms. Both paths
 * recurse: an element or form whose visibility is evaluated is fed back in as a new trigger, so
 * effects cascade through dependent conditions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common.Core;
using Common.Core.Logging;
using JalleTro.Engine.Interface;

namespace JalleTro.Engine.Wrapper
{
  /// <summary>
  /// Instances keep state between calls (the maps and the case/life key), so one instance serves
  /// one case and life at a time; switching either clears the maps on the next rebuild.
  /// </summary>
  public class ConditionDependencyProcessor : ICondtionDependencyProcessor
  {
    private readonly IConditionFormBuilder conditionFormBuilder;
    private readonly IDataModelChangesTracker dataChangesTracker;
    /// <summary>
    /// Holds "{case uuid}-{life index}" of the last completed rebuild; a different value on the
    /// next rebuild empties all three maps.
    /// </summary>
    private string currentDependencyId;
    /// <summary>
    /// Maps an attribute uuid to the forms whose own display condition reads it; filled from the
    /// application form for the life and read only by GetFormsUuidsDependentOnLocator.
    /// </summary>
    private readonly IDictionary<string, IList<FormElementDependencyModel>> attributeToFormDependencyMap;
    /// <summary>
    /// Maps an attribute uuid to the form elements whose conditions depend on it;
    /// RebuildDependencies casts these lists to List when pruning, so every value stored must be a
    /// List.
    /// </summary>
    private readonly IDictionary<string, IList<FormElementDependencyModel>> attributeToDependencyMap;
    /// <summary>
    /// Maps a question definition uuid to an attribute uuid, the key into the dependency maps; a
    /// trigger with no entry here is handled as a section.
    /// </summary>
    private readonly IDictionary<string, string> questionAttributeMap;

    public ConditionDependencyProcessor(IConditionFormBuilder conditionFormBuilder, IDataModelChangesTracker dataChangesTracker)
    {
      this.conditionFormBuilder = conditionFormBuilder;
      this.dataChangesTracker = dataChangesTracker;
      attributeToDependencyMap = new Dictionary<string, IList<FormElementDependencyModel>>();
      questionAttributeMap = new Dictionary<string, string>();
      attributeToFormDependencyMap = new Dictionary<string, IList<FormElementDependencyModel>>();
    }

    /// <summary>
    /// The navigation uuid selects the form definition used as fallback for answers without their
    /// own navigation. Answers are handled in list order, and each visibility result is both
    /// appended to the answer and passed to visibilityCallback.
    /// </summary>
    public void EvaluateConditionFormVisibility(
      IList<ProcessQuestionModel> changedAnswers,
      string navigationUuid,
      IRulebaseSyncResult syncResult,
      CaseModel caseModel,
      int lifeIndex,
      IConditionEvaluator conditionEvaluator,
      ITranslationService translationService,
      Action<ProcessQuestionModel, ProcessQuestionModelVisibility> visibilityCallback)
    {
      // A direct cast, so any other IRulebaseSyncResult implementation throws InvalidCastException
      // here.
      var rulebaseSyncResult = (SyncResult) syncResult;
      var formDefinition = rulebaseSyncResult.GetFormDefinitionByUuid(navigationUuid);
      // Not forced, so the maps are rebuilt only when the case or life changed or the element map
      // is still empty.
      RebuildDependencies(formDefinition, syncResult, caseModel, lifeIndex);
      foreach (var changedAnswer in changedAnswers)
      {
        // Reuse-selector answers trigger no condition evaluation at all.
        if (changedAnswer.IsForReuseSelector)
          continue;

        ProcessConditionForQuestion(
          changedAnswer,
          formDefinition,
          caseModel,
          lifeIndex,
          rulebaseSyncResult,
          conditionEvaluator,
          visibilityCallback);

        ProcessConditionsForForms(
          changedAnswer.Locator,
          changedAnswer,
          caseModel,
          lifeIndex,
          rulebaseSyncResult,
          conditionEvaluator,
          translationService,
          visibilityCallback);
      }
    }

    /// <summary>
    /// Brings the dependency maps in line with the forms currently in the case for this life. Newly
    /// present forms get their element dependencies added, and forms no longer present have their
    /// entries pruned. Form-level conditions are then added again. isForced makes this run even
    /// when the maps are already populated.
    /// </summary>
    public void RebuildDependencies(
      FormDefinitionModel formDefinition,
      IRulebaseSyncResult rulebaseSyncResult,
      CaseModel caseModel,
      int lifeIndex,
      bool isForced = false)
    {
      // Example: case "c1" and life 0 give "c1-0"; on the first call currentDependencyId is null,
      // which never equals this, so the maps start empty.
      var newDependencyId = $"{caseModel.Uuid}-{lifeIndex}";
      if (!string.Equals(currentDependencyId, newDependencyId))
      {
        attributeToDependencyMap.Clear();
        questionAttributeMap.Clear();
        attributeToFormDependencyMap.Clear();
      }

      // Only the element map is checked; if the forms hold no element dependencies it stays empty
      // and the full rebuild repeats on every call.
      if (!isForced && (attributeToDependencyMap.Keys.Count > 0))
        return;

      // Single throws unless exactly one form model exists for this life.
      var caseFormUuids = caseModel
        .FormModels.Where(f => f.LifeIndex == lifeIndex)
        .Single()
        .FormElementNavigation
        .Select(f => f.Uuid)
        .Distinct();

      // Deferred query: it is re-evaluated against the current map contents each time the Where
      // clauses below enumerate it.
      var dependencyFormUuids = attributeToDependencyMap
        .Values.Select(v => v)
        .SelectMany(a => a).Select(a => a.FormUuid)
        .Distinct();

      // A form counts as added when no dependency entry points at it, so a form with no
      // dependencies stays in this set and is scanned again on each rebuild.
      var addedFormUuids = caseFormUuids.Where(u => !dependencyFormUuids.Contains(u));
      var rulebase = rulebaseSyncResult as SyncResult;
      foreach (var u in addedFormUuids)
      {
        ConditionDependencyBuilder.AddFormDependencies(rulebase.GetFormDefinitionByUuid(u), attributeToDependencyMap, questionAttributeMap);
      }

      var removedFormUudis = dependencyFormUuids.Where(u => !caseFormUuids.Contains(u));
      if (removedFormUudis.Any())
      {
        // Only lists containing a removed form are touched; RemoveAll edits them in place, so the
        // dictionary itself is not modified while it is enumerated. Keys whose lists become empty
        // are kept.
        foreach (var p in attributeToDependencyMap.Where(p => p.Value.Any(f => removedFormUudis.Any(r => string.Equals(r, f.FormUuid)))))
        {
          ((List<FormElementDependencyModel>) p.Value).RemoveAll(f => removedFormUudis.Any(removedUuid => string.Equals(f.FormUuid, removedUuid)));
        }
      }

      // Form display conditions come from the application form tied to this life.
      var applicationUuid = caseModel.GetApplicationUuidForLife(lifeIndex);
      ConditionDependencyBuilder.AddFormConditionsToDependencyMap(rulebaseSyncResult, applicationUuid, attributeToFormDependencyMap);
      // Set last, so the key only advances after a rebuild that reached the end.
      currentDependencyId = newDependencyId;
    }

    /// <summary>
    /// Merges an inline form's element dependencies into the existing maps without clearing them;
    /// they remain until RebuildDependencies clears or prunes them.
    /// </summary>
    public void AddInlineDependencies(FormDefinitionModel ddfDefinition)
    {
      ConditionDependencyBuilder.AddFormDependencies(ddfDefinition, attributeToDependencyMap, questionAttributeMap);
    }

    /// <summary>
    /// Used to log an error when a trigger is neither a question nor a section that can be located.
    /// </summary>
    private static readonly ILogger Logger = LogManager.GetLogger<ConditionFormBuilder>();

    /// <summary>
    /// Re-evaluates display conditions of forms that depend on the locator's attribute or on
    /// attributes changed since the last call. For each such form it updates the visibility flag
    /// and adds or removes its navigation entry. It prebuilds the form model on first appearance.
    /// If an existing form flipped visibility, it re-runs element and form conditions for each of
    /// that form's questions.
    /// </summary>
    private void ProcessConditionsForForms(
      string locator,
      ProcessQuestionModel answer,
      CaseModel caseModel,
      int lifeIndex,
      IRulebaseSyncResult syncResult,
      IConditionEvaluator conditionEvaluator,
      ITranslationService translationService,
      Action<ProcessQuestionModel, ProcessQuestionModelVisibility> visibilityCallback)
    {
      // This call also marks pending tracked changes as consumed, so later calls no longer see
      // them.
      var formsUuids = GetFormsUuidsDependentOnLocator(locator, lifeIndex);
      if (formsUuids == null || !formsUuids.Any())
        return;

      var rulebase = (SyncResult) syncResult;

      var applicationFormUuid = caseModel.GetApplicationUuidForLife(lifeIndex);
      // Single throws unless exactly one application form matches, compared case-insensitively;
      // the navigation and form model lookups below likewise need exactly one entry for the life.
      var applicationForm = rulebase
        .ApplicationForms
        .Single(a => a.Uuid.EqualsInsensitive(applicationFormUuid));

      var navigation = caseModel
        .NavigationModels
        .Single(n => n.LifeIndex == lifeIndex).NavigationModel;

      var formNavigation = caseModel
        .FormModels
        .Single(n => n.LifeIndex == lifeIndex);

      foreach (var dependableFormUuid in formsUuids)
      {
        var form = applicationForm
          .Elements
          .SingleOrDefault(f => string.Equals(f.FormDefinition?.Uuid, dependableFormUuid));

        // Only elements of type Form are evaluated; other element types are skipped.
        if (form.Type != ApplicationFormElementType.Form)
          continue;

        // Form conditions get a null context entity, unlike element conditions, which receive one.
        var result = conditionEvaluator.EvaluateCondition(form.ConditionalObject, null);

        var navForm = formNavigation.FormElementNavigation.SingleOrDefault(f => string.Equals(f.Uuid, form.FormDefinition.Uuid));
        // A change is reported only when a navigation entry exists and its flag differs from the
        // result; once the flag is set below, another pass over the same form reports nothing.
        var updateVisibility = navForm != null && navForm.IsVisible != result;
        if (navForm != null && updateVisibility)
        {
          // The form uuid goes in NavigationLocator so receivers can tell which form changed.
          var visibilityModel = new ProcessQuestionModelVisibility
          {
            Locator = "", //Mark this visibility change as form visibility change
            Visibility = result,
            NavigationLocator = dependableFormUuid
          };

          answer.AddVisibilityChangeModel(visibilityModel);
          visibilityCallback(answer, visibilityModel);
          navForm.IsVisible = result;
        }

        var definition = rulebase.GetFormDefinitionByUuid(form.FormDefinition.Uuid);
        var navigationForId = caseModel.GetNavigationModelByForm(lifeIndex, navForm, true);
        // A false result drops the form's navigation for this life even if its flag was already
        // false.
        if (!result)
        {
          caseModel.RemoveNavigationForFormUuidAndIndex(lifeIndex, form.FormDefinition.Uuid, null);
        }

        // A visible form without navigation gets a new navigation model, inserted at the position
        // implied by the application form's element order rather than appended.
        if (result && navigationForId == null)
        {
          navigationForId = CaseModelExtensions.CreateNavigationModelForForm(form.FormDefinition.Uuid, rulebase, caseModel.Language, rulebase.GetDefaultLanguageCode(), translationService);
          var navigationModelIndex = DrillDownHelpers.GetPositionInApplicationFormNavigation(applicationForm, form, navigation);
          navigation.NavigationList.Insert(navigationModelIndex, navigationForId);
        }

        // First appearance of the form in this life: a visible, empty navigation element is added,
        // then filled by the form builder using the navigation model found or created above.
        if (result && navForm == null)
        {
          var formNavigationElement = new FormNavigationElementModel
          {
            Uuid = definition.Uuid,
            IsVisible = true,
            FormElements = new List<FormElementBase>()
          };

          formNavigation.FormElementNavigation.Add(formNavigationElement);
          conditionFormBuilder.PrebuildFormModelForFormDefinition(
            definition,
            navigationForId.Uuid,
            navigationForId.Index,
            caseModel,
            lifeIndex,
            rulebase,
            conditionEvaluator);
        }

        // Questions are replayed only when an existing form flipped visibility; newly added forms
        // are built by the builder instead.
        if (updateVisibility && navForm != null)
        {
          var navUuid = navForm.Uuid; //closure
          // Each question locator becomes a fresh trigger: element conditions and then form
          // conditions are re-run for it, which is how a form's visibility change cascades into
          // other forms.
          void ValidationRecursiveHandler(string inputLocator, DataEntity validatedContextEntity)
          {
            ProcessDependenciesForLocator(
              inputLocator,
              validatedContextEntity,
              answer,
              caseModel,
              lifeIndex,
              rulebase,
              conditionEvaluator,
              navUuid,
              definition,
              visibilityCallback);
            ProcessConditionsForForms(
              inputLocator,
              answer,
              caseModel,
              lifeIndex,
              syncResult,
              conditionEvaluator,
              translationService,
              visibilityCallback);
          }

          // Resolves the data entity for a locator inside this form, passed as context to element
          // conditions.
          DataEntity ContextRecursiveHandler(string inputLocator) => CaseDataModelRootExtensions.GetRootDataEntity(
            inputLocator,
            navUuid,
            caseModel,
            lifeIndex,
            rulebase,
            definition, true);

          // Walks the form's whole element tree, descending into sections.
          ProcessChangedFormElementsRecursive(navForm.FormElements, navForm, ValidationRecursiveHandler, ContextRecursiveHandler);
        }
      }
    }

    /// <summary>
    /// Returns uuids of forms whose display condition reads the attribute of the question named by
    /// the locator's last uuid, or any attribute changed for the life and not yet used for form
    /// conditions. Nothing is deduplicated, so a form reached through several attributes is listed
    /// once per link.
    /// </summary>
    private List<string> GetFormsUuidsDependentOnLocator(string locator, int lifeIndex)
    {
      var definitionUuid = locator.GetLastUuid();
      // A uuid that is not a question yields a default pair with a null Value; a null never
      // matches a dictionary key below.
      var question = questionAttributeMap.SingleOrDefault(a => a.Key.EqualsInsensitive(definitionUuid));

      // ToList materialises the filter before the flags are set, so marking does not alter the set
      // being enumerated.
      var changedAttributes = dataChangesTracker.GetAllChangedAttributesForLife(lifeIndex)
        .Where(a => !a.IsUsedForFormConditions)
        .ToList();

      // Each tracked change feeds form conditions only once, even if no form depends on it.
      foreach (var changedAttribute in changedAttributes)
      {
        changedAttribute.IsUsedForFormConditions = true;
      }

      var changedAttributeUuids = changedAttributes.Select(a => a.AttributeDefinitionUuid).ToList();
      changedAttributeUuids.Add(question.Value);
      return attributeToFormDependencyMap.Where(a => changedAttributeUuids.Contains(a.Key)).Select(d => d.Value).SelectMany(f => f).Select(f => f.FormUuid).ToList();
    }

    private void ProcessChangedFormElementsRecursive(
      IList<FormElementBase> formElements,
      FormNavigationElementModel formModel,
      Action<string, DataEntity> validationAction,
      Func<string, DataEntity> getContextFunc)
    {
      foreach (var formElement in formElements)
      {
        var locator = FormModelLocatorResolver.BuildLocatorForFormElement(formElement, formModel);
        var contextEntity = getContextFunc(locator);
        // Context is resolved for every element, but only questions trigger validation; sections
        // only recurse.
        if(formElement is FormElementQuestion)
          validationAction(locator, contextEntity);
        if (formElement is FormElementSection section)
          ProcessChangedFormElementsRecursive(section.ChildElements, formModel, validationAction, getContextFunc);
      }
    }

    /// <summary>
    /// Element-level pass for one answer. It picks the navigation context and loads inline
    /// dependencies, then resolves the context entity. Dependencies are evaluated for the answer's
    /// locator and then for each valid entry in its section validation list.
    /// </summary>
    private void ProcessConditionForQuestion(
      ProcessQuestionModel answer,
      FormDefinitionModel formDefinition,
      CaseModel caseModel,
      int lifeIndex,
      SyncResult rulebase,
      IConditionEvaluator conditionEvaluator,
      Action<ProcessQuestionModel, ProcessQuestionModelVisibility> visibilityCallback)
    {
      var isInline = !string.IsNullOrEmpty(answer.InlineLocator);

      // Example: with an empty InlineLocator and a null NavigationLocator, this falls back to
      // formDefinition.Uuid.
      var currentNavigationLocator = isInline
        ? answer.InlineLocator
        : answer.NavigationLocator ?? formDefinition.Uuid;
      // The locator's last uuid names the form; if the rulebase has no such form, the entry form
      // definition is used.
      var targetFormDefinition =
        rulebase.GetFormDefinitionByUuid(
          currentNavigationLocator.GetLastUuid()) ?? formDefinition;

      // Inline dependencies are merged on each inline answer so conditions inside that form can be
      // found in the maps.
      if (isInline)
        AddInlineDependencies(targetFormDefinition); // Add all conditions to dependency map

      // A root entity supplied with the answer takes precedence over resolving one from the
      // locator.
      var currentEntity = answer.RootEntity ??
                           CaseDataModelRootExtensions.GetRootDataEntity(answer.Locator, currentNavigationLocator, caseModel, lifeIndex, rulebase, formDefinition);

      // Evaluate visibility condition
      ProcessDependenciesForLocator(
        answer.Locator,
        currentEntity,
        answer,
        caseModel,
        lifeIndex,
        rulebase,
        conditionEvaluator,
        answer.NavigationLocator ?? currentNavigationLocator,
        formDefinition,
        visibilityCallback);

      // Evaluate visibility condition for validated sections in current form
      foreach (var invalidSection in answer.SectionValidationList.Where(v => v.IsValid).ToList())
      {
        // Section entities are resolved with the extra true argument, unlike the answer's entity
        // above; ToList made this loop iterate a snapshot.
        var inlineEntity = CaseDataModelRootExtensions.GetRootDataEntity(invalidSection.Locator, currentNavigationLocator, caseModel, lifeIndex, rulebase, formDefinition, true);
        ProcessDependenciesForLocator(
          invalidSection.Locator,
          inlineEntity,
          answer,
          caseModel,
          lifeIndex,
          rulebase,
          conditionEvaluator,
          answer.NavigationLocator ?? currentNavigationLocator,
          formDefinition,
          visibilityCallback);
      }
    }

    /// <summary>
    /// Finds every form element whose condition depends on the trigger and evaluates each one. A
    /// question trigger uses the attribute map. Any other trigger is looked up as a section, first
    /// in the current form and then in the inline form named by the locator, and that section's
    /// dependencies are used.
    /// </summary>
    private void ProcessDependenciesForLocator(string triggerLocator,
      DataEntity contextEntity,
      ProcessQuestionModel answer,
      CaseModel caseModel,
      int lifeIndex,
      SyncResult rulebase,
      IConditionEvaluator conditionEvaluator,
      string navigationLocator,
      FormDefinitionModel currentFormDefinition,
      Action<ProcessQuestionModel, ProcessQuestionModelVisibility> visibilityCallback)
    {
      var definitionUuid = triggerLocator.GetLastUuid();
      var question = questionAttributeMap
        .SingleOrDefault(a => a.Key.EqualsInsensitive(definitionUuid));

      // Matched case-insensitively; this list is replaced when the trigger is not a question.
      var dependencies = attributeToDependencyMap
        .Where(a => a.Key.EqualsInsensitive(question.Value))
        .SelectMany(d => d.Value)
        .ToList();

      if (question.Value == null)
      {
        // This probably means we have a section deleted that was a dependency of another
        var sectionDefinition = RulebaseExtensions.GetDefinitionByUuid(currentFormDefinition.MainSection, definitionUuid)
          as SectionDefinitionModel;
        if (sectionDefinition == null)
        {
          // If not found in the current form, the locator's inline-form part names another form to
          // search; when that form or section is missing, sectionDefinition stays null.
          var inlineForm = DefinitionModelLocatorResolver.GetInlineFormLocatorPart(currentFormDefinition, triggerLocator).GetLastUuid();
          if (!string.IsNullOrEmpty(inlineForm))
          {
            var targetFormDefinition = rulebase.GetFormDefinitionByUuid(inlineForm);
            sectionDefinition = targetFormDefinition?.MainSection.GetDefinitionByUuid(definitionUuid) as SectionDefinitionModel;
          }
          else
          {
            Logger.Error("no definition");
            return;
          }

        }

        // Distinct drops repeated entries from the builder's result.
        dependencies = ConditionDependencyBuilder.GetSectionDependencies(sectionDefinition,
          attributeToDependencyMap).Distinct().ToList();
      }

      if(dependencies == null)
        return;

      // An empty list ends the cascade for this trigger.
      if (!dependencies.Any())
        return;

      foreach (var dependencyModel in dependencies)
      {
        ProcessConditionForDependency(dependencyModel,
          contextEntity,
          triggerLocator,
          navigationLocator,
          answer,
          currentFormDefinition,
          caseModel,
          lifeIndex,
          rulebase,
          conditionEvaluator,
          visibilityCallback);
      }
    }

    /// <summary>
    /// Evaluates one dependent element's condition for each concrete locator it has in the case and
    /// reports every result. Each non-template locator is then treated as a new trigger, so
    /// visibility propagates through chains of dependent conditions.
    /// </summary>
    private void ProcessConditionForDependency(FormElementDependencyModel dependencyModel,
      DataEntity contextEntity,
      string triggerLocator,
      string navigationLocator,
      ProcessQuestionModel answer,
      FormDefinitionModel currentFormDefinition,
      CaseModel caseModel,
      int lifeIndex,
      SyncResult rulebase,
      IConditionEvaluator conditionEvaluator,
      Action<ProcessQuestionModel, ProcessQuestionModelVisibility> visibilityCallback)
    {
      // One dependency can map to several locators, such as one per drilldown instance, or to
      // none.
      var attributeLocators = BuildLocatorsForContextEntity(dependencyModel, navigationLocator, triggerLocator, answer.InlineLocator, caseModel, lifeIndex, rulebase);

      var definition = rulebase.GetFormDefinitionByUuid(navigationLocator.GetLastUuid());
      var dependencyNavigationModel = caseModel.GetFormModelElementForNavigationLocator(lifeIndex, navigationLocator);
      // When no entity is known, as on the recursive calls below, the trigger locator is passed so
      // the context can still be derived.
      var recursiveContextEntity = contextEntity ?? (object)triggerLocator; // If context entity is missing, pass in the locator

      var dependencyDefinition = rulebase.GetFormDefinitionByUuid(dependencyModel.FormUuid);

      foreach (var attributeLocator in attributeLocators)
      {
        // Computed from the same arguments on every iteration; attributeLocator is not among them.
        var validationContext = EntityContextCalculator.GetContextBasedOnTrigger(
          dependencyModel.DefinitionModel,
          recursiveContextEntity,
          currentFormDefinition,
          rulebase,
          caseModel,
          lifeIndex,
          navigationLocator,
          answer.InlineLocator);

        var result = conditionEvaluator.EvaluateCondition(dependencyModel?.DefinitionModel?.ConditionalObject, validationContext);
        // The inline part comes from the navigation form's definition first, then from the current
        // form's definition if that yields null.
        var inlineLocator = DefinitionModelLocatorResolver.GetInlineFormLocatorPart(definition, attributeLocator) 
                            ?? DefinitionModelLocatorResolver.GetInlineFormLocatorPart(currentFormDefinition, attributeLocator);

        // Substring test: if either locator contains the dependency's form uuid, the full
        // navigation locator is reported; otherwise the bare form uuid is.
        var isSameNavForm = navigationLocator.Contains(dependencyModel.FormUuid) || attributeLocator.Contains(dependencyModel.FormUuid);
        var formUuid = isSameNavForm
          ? navigationLocator
          : dependencyModel.FormUuid;

        var visibilityModel = new ProcessQuestionModelVisibility
        {
          Locator = attributeLocator,
          Visibility = result,
          NavigationLocator = formUuid,
          InlineLocator = inlineLocator
        };

        // Every evaluation is reported, whether or not visibility actually changed.
        answer.AddVisibilityChangeModel(visibilityModel);
        visibilityCallback(answer, visibilityModel);
        // Template locators are not used as triggers; recursion uses a null context and the
        // dependency's own form definition.
        if (!dependencyNavigationModel.IsLocatorForTemplate(attributeLocator))
        {
          ProcessDependenciesForLocator(attributeLocator, null, answer, caseModel, lifeIndex, rulebase, conditionEvaluator,
            formUuid, dependencyDefinition, visibilityCallback);
        }
      }
    }

    /// <summary>
    /// Turns a dependency into the concrete element locators present in the case. Application-type
    /// forms resolve through their form model. Other forms expand over each drilldown model with
    /// that form uuid, and an empty list comes back when there are none.
    /// </summary>
    private IList<string> BuildLocatorsForContextEntity(FormElementDependencyModel dependencyModel,
      string navigationUuid,
      string answerLocator,
      string inlineLocator,
      CaseModel caseModel,
      int lifeIndex,
      SyncResult rulebase)
    {
      var definition = rulebase.GetFormDefinitionByUuid(dependencyModel.FormUuid);
      if (definition.Type == FormDefinitionType.Application)
      {
        var formModel = caseModel.GetFormModelByUuidAndIndex(lifeIndex, dependencyModel.FormUuid, null);
        // The answer's locators narrow the result only when the dependency lies in the navigation
        // form itself; otherwise "" and null are passed.
        var isSameNav = string.Equals(dependencyModel.FormUuid, navigationUuid);
        return DefinitionModelLocatorResolver.BuildMultipleLocatorsForElementUuid(
          definition, formModel, dependencyModel.DefinitionUuid, isSameNav? answerLocator: "", isSameNav? inlineLocator : null);
      }

      var locators = new List<string>();
      var formNavigationModel = caseModel.GetFormModelsDDFByUuid(lifeIndex, dependencyModel.FormUuid);
      if (formNavigationModel.Any())
      {
        var navigationForm = rulebase.GetFormDefinitionByUuid(navigationUuid.GetLastUuid());
        var entity = CaseDataModelRootExtensions.GetRootDataEntity(answerLocator, navigationUuid, caseModel, lifeIndex, rulebase, navigationForm);
        foreach (var drilldown in formNavigationModel)
        {
          // When the answer's entity has this drilldown's classifier type, only the drilldown with
          // the matching repeatable index is used; drilldowns of other classifier types are all
          // kept.
          if (string.Equals(entity?.GetClassifierTypeForEntity(rulebase.GetRootDataModel()), drilldown.ClassifierTypeUuid)
              &&  drilldown.DrilldownIndex != entity?.RepeatableIndex)
            continue;

          var drilldownLocators = DefinitionModelLocatorResolver.BuildMultipleLocatorsForElementUuid(
            definition, drilldown, dependencyModel.DefinitionModel.Uuid, answerLocator, inlineLocator);

          var drilldownPlaceholderModel = DrillDownPlaceholderFinder.GetPlaceholderForDrilldown(
            drilldown,
            answerLocator,
            caseModel,
            lifeIndex,
            rulebase,
            true);
          if (drilldownPlaceholderModel.InlineContainer != null)
          {
            foreach (var drilldownLocator in drilldownLocators)
            {
              // Example: placeholder inline locator "P", drilldown uuid "D" and index 2 give
              // "P.D[2]"; locator "X" becomes "P.D[2].X", while one already containing "P.D[2]" is
              // kept as is.
              var builtInlineLocator =
                $"{drilldownPlaceholderModel.InlineLocator}.{drilldown.Uuid}[{drilldown.DrilldownIndex}]";
              var inlineDrilldownLocator = drilldownLocator.Contains(builtInlineLocator)
                ? drilldownLocator
                : builtInlineLocator + "." + drilldownLocator;
              
              locators.Add(inlineDrilldownLocator);
            }

            // Inline drilldowns were fully handled above, so their unprefixed locators are not
            // added.
            continue;
          }

          locators.AddRange(drilldownLocators);
        }
      }

      return locators;
    }
  }
}
