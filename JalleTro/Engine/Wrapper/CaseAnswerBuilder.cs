/*
 * Builds a per-life summary of a case's answers, optionally including the answered form content
 * that the UI shows. Both public entry points go through GetCaseAnswerModel, which makes one
 * LifeAnswerModel for each navigation model. Only the answers variant fills in forms. For forms,
 * each navigation element is matched to its form model entry and then walked recursively.
 * Invisible elements and empty sections or containers are dropped. Question answers are normalized
 * for dates, references and life-selection answers. The translation service is pointed at the
 * rulebase, case and life before any text of that life is translated.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common.Core;
using JalleTro.Domain;
using JalleTro.Engine;
using JalleTro.Engine.Interface;

namespace JalleTro.Engine.Wrapper
{
  public class CaseAnswerBuilder : ICaseAnswerBuilder
  {
    private readonly ITranslationService translationService;

    public CaseAnswerBuilder(ITranslationService translationService)
    {
      this.translationService = translationService;
    }

    /// <summary>
    /// Status-only variant: passes no sync result and turns form building off, so every
    /// LifeAnswerModel has Forms set to null.
    /// </summary>
    public CaseAnswerModel GetStatusForCaseModel(CaseModel caseModel)
    {
      return this.GetCaseAnswerModel(caseModel, null, false);
    }

    /// <summary>
    /// Answers variant: the forms for each life are read from syncResult, which is used as a
    /// SyncResult.
    /// </summary>
    public CaseAnswerModel GetAnswersForCaseModel(CaseModel caseModel, IRulebaseSyncResult syncResult)
    {
      return this.GetCaseAnswerModel(caseModel, syncResult, true);
    }

    private CaseAnswerModel GetCaseAnswerModel(CaseModel caseModel, IRulebaseSyncResult syncResult, bool isForForms)
    {
      // One entry per navigation model, in navigation order; the life status is computed per life
      // index before the case-level status is derived from it.
      var lifeAnswerList = caseModel.NavigationModels
        .Select(a => new LifeAnswerModel
        {
          LifeIndex = a.LifeIndex,
          FullName = a.FullName,
          Icon = a.Icon,
          ExternalId = caseModel.GetExternalIdForLife(a.LifeIndex),
          LifeStatus = CaseStatusBuilder.GetStatusForLife(caseModel, a.LifeIndex),
          Forms = isForForms ? this.GetFormsForLife(a.LifeIndex, caseModel, syncResult as SyncResult) : null
        })
        .ToList();

      return new CaseAnswerModel
      {
        CaseUuid = caseModel.Uuid,
        CaseStatus = caseModel.CaseStatus,
        CaseCompleteness = CaseStatusBuilder.GetStatusForCase(lifeAnswerList.Select(l => l.LifeStatus).ToList()),
        LifeList = lifeAnswerList
      };
    }

    private IList<FormAnswerModel> GetFormsForLife(int lifeIndex, CaseModel caseModel, SyncResult rulebase)
    {
      // Single requires exactly one form model and one navigation model per life index; zero or
      // several matches throw InvalidOperationException.
      var formModel = caseModel.FormModels.Single(f => f.LifeIndex == lifeIndex);
      var navigation = caseModel.NavigationModels.Single(n => n.LifeIndex == lifeIndex).NavigationModel.NavigationList;

      var defaultLanguage = rulebase.GetDefaultLanguageCode();
      // Sets the rulebase, case and life on the shared translation service before any
      // GetDynamicTranslation call for this life's forms.
      this.translationService.SetCurrentRulebaseAndCase(rulebase, caseModel, lifeIndex);
      
      var result = new List<FormAnswerModel>();
      foreach (var navigationElement in navigation)
      {
        var formDefinition = rulebase.GetFormDefinitionByUuid(navigationElement.Uuid);
        // Drilldown entries can repeat a uuid, so they are told apart by DrilldownIndex matching
        // the navigation Index; other types match on uuid alone. Example: drilldown entries for
        // uuid U with indices 0 and 1, and navigation element (U, 1), select the second entry.
        var correspondingFormModel = formModel.FormElementNavigation.Single(f =>
                                        f.Uuid.Equals(navigationElement.Uuid) &&
                                        (f.Type != NavigationElementModelType.Drilldown
                                          ? true
                                          : ((FormNavigationElementDrilldownModel) f).DrilldownIndex == navigationElement.Index)
                                         );
        var formAnswerModel = new FormAnswerModel
        {
          Type = FormAnswerType.Form,
          Title = navigationElement.Title,
          Preamble = this.translationService.GetDynamicTranslation(formDefinition.Preamble, rulebase, caseModel.Language, defaultLanguage),
          Icon = navigationElement.Icon,
          ChildElements = this.GetFormElementsRecursive(correspondingFormModel.FormElements, formDefinition, caseModel, lifeIndex, rulebase, caseModel.Language, defaultLanguage)
        };

        result.Add(formAnswerModel);
      }

      return result;
    }

    /// <summary>
    /// Returns only visible elements. A later cast overrides the Type set by an earlier one, and
    /// each nested level reuses the same form definition, except inline instances, which use their
    /// own.
    /// </summary>
    private IList<FormAnswerModel> GetFormElementsRecursive(IList<FormElementBase> formElements, FormDefinitionModel formDefinition, CaseModel caseModel, int lifeIndex, SyncResult rulebase, string language, string defaultLanguage)
    {
      var result = new List<FormAnswerModel>();
      foreach (var formElement in formElements)
      {
        if (!formElement.IsVisible)
        {
          continue;
        }

        // Element definitions are looked up in the MainSection of whichever form definition this
        // recursion level was given.
        var elementDefinition = formDefinition.MainSection.GetDefinitionByUuid(formElement.Uuid);
        var answerModel = new FormAnswerModel
        {
          Title = this.translationService.GetDynamicTranslation(elementDefinition.Title, rulebase, language, defaultLanguage),
          Preamble = this.translationService.GetDynamicTranslation(elementDefinition.Preamble, rulebase, language, defaultLanguage),
        };

        var question = formElement as FormElementQuestion;
        if (question != null)
        {
          answerModel.Type = FormAnswerType.Question;
          // An erroneous or empty answer leaves Answer null, but the question is still kept by the
          // filter at the end.
          var hasAnswer = !question.HasError && !string.IsNullOrEmpty(question.Answer);
          answerModel.Answer = hasAnswer ? this.GetNormalizedAnswer(question, caseModel, elementDefinition, rulebase, language, defaultLanguage) : null;

          var questionDefinition = elementDefinition as QuestionDefinitionModel;
          answerModel.IsOptional = questionDefinition.Optional;
          answerModel.PreText = this.translationService.GetDynamicTranslation(questionDefinition?.PreText, rulebase, language, defaultLanguage);
          answerModel.PostText = this.translationService.GetDynamicTranslation(questionDefinition?.PostText, rulebase, language, defaultLanguage);
        }

        var sectionDefinition = elementDefinition as SectionDefinitionModel;
        // For non-section definitions the cast yields null, and that null is what is passed for
        // the icon.
        answerModel.Icon = FormPropertyExtractor.GetIconNameFromDefinition(sectionDefinition);

        var sectionFormElement = formElement as FormElementSection;
        if (sectionFormElement != null)
        {
          answerModel.Type = FormAnswerType.Section;
          answerModel.ChildElements = this.GetFormElementsRecursive(sectionFormElement.ChildElements, formDefinition, caseModel, lifeIndex, rulebase, language, defaultLanguage);
        }

        var repeatingContainerFormElement = formElement as FormElementRepeatingContainer;
        if (repeatingContainerFormElement != null)
        {
          answerModel.Type = FormAnswerType.Container;
          answerModel.ChildElements = new List<FormAnswerModel>();
          // Each error-free repeating instance becomes an untitled Section child; instances with
          // errors are omitted entirely.
          foreach (var instanceSection in repeatingContainerFormElement.RepeatingInstances)
          {
            if (instanceSection.HasError)
            {
              continue;
            }
            answerModel.ChildElements.Add(new FormAnswerModel
            {
              Type = FormAnswerType.Section,
              ChildElements = this.GetFormElementsRecursive(instanceSection.ChildElements, formDefinition, caseModel, lifeIndex, rulebase, language, defaultLanguage),
            });
          }
        }

        var inlineContainerFormElement = formElement as FormElementInlineContainer;
        if (inlineContainerFormElement != null)
        {
          answerModel.Type = FormAnswerType.Container;
          answerModel.ChildElements = new List<FormAnswerModel>();
          foreach (var inlineInstanceIndex in inlineContainerFormElement.InlineInstances)
          {
            // Inline instances are stored as indices; each one is resolved from the case model by
            // life, index and classifier type, and its own form definition drives the recursion.
            var instance = caseModel.GetFormModelDDFByClassifier(lifeIndex, inlineInstanceIndex, inlineContainerFormElement.ClassifierTypeUuid);
            if (!instance.IsVisible)
            {
              continue;
            }
            var inlineInstanceDefinition = rulebase.GetFormDefinitionByUuid(instance.Uuid);
            answerModel.ChildElements.Add(new FormAnswerModel
            {
              Type = FormAnswerType.Section,
              Icon = FormPropertyExtractor.GetIconNameFromDefinition(inlineInstanceDefinition),
              Title = instance.DisclosedTitle,
              ChildElements = this.GetFormElementsRecursive(instance.FormElements, inlineInstanceDefinition, caseModel, lifeIndex, rulebase, language, defaultLanguage)
            });
          }
        }

        // Questions are always kept, answered or not; sections and containers are kept only if at
        // least one child survived. Example: a section whose questions are all invisible gets an
        // empty child list and is dropped.
        if (answerModel.Type == FormAnswerType.Question || (answerModel.ChildElements != null && answerModel.ChildElements.Any()))
        {
          result.Add(answerModel);
        }
      }

      return result;
    }

    private string GetNormalizedAnswer(FormElementQuestion formElementQuestion, CaseModel caseModel, FormElementDefinitionModel elementDefinition, SyncResult rulebase, string language, string defaultLanguage)
    {
      // When the question's attribute is not in the rulebase root data model, the answer is
      // treated as a bootstrap answer instead of being typed.
      var questionDefinition = (QuestionDefinitionModel)elementDefinition;
      var attributeDefinition = rulebase.GetRootDataModel().GetDataModelAttributeByUuid(questionDefinition.AttributeDefinitionUuid);
      if (attributeDefinition == null)
      {
        return this.GetNormalizedBootstrapAnswer(formElementQuestion.Answer, questionDefinition, caseModel);
      }

      // Date and partial-date attributes are normalized by the date rule, and reference attributes
      // by the reference rule; all other attribute types return the raw answer.
      if (attributeDefinition.AttributeType == AttributeType.PartialDate
        || attributeDefinition.AttributeType == AttributeType.Date)
      {
        return CaseAnswerNormalizer.GetNormalizedDateAnswer(formElementQuestion.Answer, attributeDefinition, (QuestionDefinitionModel)elementDefinition, rulebase);
      }
      if (attributeDefinition.AttributeType == AttributeType.Reference)
      {
        // The question's data type, not the attribute, decides whether a reference answer may hold
        // several selections.
        var isMultiSelect = questionDefinition.DataType == FormElementDataType.MultiSelect;

        return CaseAnswerNormalizer.GetNormalizedReferenceAnswer(formElementQuestion.Answer, attributeDefinition, rulebase, language, defaultLanguage, isMultiSelect);
      }
      return formElementQuestion.Answer;
    }

    /// <summary>
    /// For the life-selection attribute (compared case-insensitively) with a non-empty answer, the
    /// answer is parsed as a life index and replaced by that life's full name. An unparseable
    /// answer yields the empty string. Any other attribute returns the answer unchanged. Example:
    /// answer "2" looks up the life instance with RepeatableIndex 2.
    /// </summary>
    private string GetNormalizedBootstrapAnswer(string answer, QuestionDefinitionModel questionDefinition, CaseModel caseModel)
    {
      var text = "";
      
      if (StringExtensions.EqualsInsensitive(questionDefinition.AttributeDefinitionUuid, "LIFE_SELECTION_ATTRIBUTE")
          && !string.IsNullOrEmpty(answer))
      {
        var dataEntity = caseModel.DataModel.GetEntityWithName("life") as DataEntityContainer;

        // Normalize the text to the full name of the answered life
        int lifeIndex;
        if (int.TryParse(answer, out lifeIndex))
        {
          // SingleOrDefault passes null when no life has that index and throws when several do.
          text = FormPropertyExtractor.GetFullnameForLife(dataEntity.RepeatingInstances.SingleOrDefault(l => l.RepeatableIndex == lifeIndex));
        }
      }
      else
      {
        text = answer;
      }

      return text;
    }
  }
}
