/*
 * Turns a case and its rulebase into an answer model for a table view. The model has one entry per
 * life with its status and, on request, a tree of forms, sections, containers and questions.
 * CaseAnswerBuilder holds the walk: GetCaseAnswerModel maps each life, GetFormsForLife follows the
 * life's navigation list form by form, and GetFormElementsRecursive descends through the visible
 * elements. The subclasses decide how text, drill-down titles and answers become a resource:
 * either one string in the case language, or a list of TranslatedText with one entry per rulebase
 * language. CaseAnswerBuilderService picks the builder for each public request.
 */
using Common.Core;
using Common.Core.Extensions;
using JalleTro.Core.Extensions;
using JalleTro.Engine.Interface;
using JalleTro.Engine.Wrapper.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;


namespace JalleTro.Engine.Wrapper
{
    /// <summary>
    /// TResource is the type of every displayed text. The single-language builder uses string and
    /// the multilingual one uses a list of TranslatedText. The abstract methods below are the only
    /// places that produce it.
    /// </summary>
    public abstract class CaseAnswerBuilder<TLifeAnswerModel, TCaseAnswerModel, TFormAnswerModel, TResource>
        where TLifeAnswerModel : LifeAnswerModelBase<TFormAnswerModel>, new()
        where TCaseAnswerModel : CaseAnswerModelBase<TLifeAnswerModel>, new()
        where TFormAnswerModel : FormAnswerModelBase<TResource, TFormAnswerModel>, new()
        where TResource : class
    {
        protected readonly ITranslationService translationService;
        private readonly IConditionEvaluator conditionEvaluator;


        /// <summary>
        /// Resolves a rulebase text resource into a TResource. In GetFormsForLife it is called only
        /// after the translation service has been given the rulebase, the case, the life and the
        /// form's root entity.
        /// </summary>
        protected abstract TResource GetResource(TextResourceModel textResource, SyncResult rulebase,
            string caseLanguage, string defaultLanguage);

        /// <summary>
        /// Builds the displayed title of a drill-down form, which replaces the plain definition
        /// title.
        /// </summary>
        protected abstract TResource GetDrillDownTitle(FormNavigationElementDrilldownModel drilldownModel,
            FormDefinitionModel formDefinition, SyncResult rulebase, CaseModel caseModel, int lifeIndex,
            string defaultLanguage);

        /// <summary>
        /// Turns a raw answer string into its display form. The attribute definition UUID lets the
        /// subclass choose a date, reference or plain rendering.
        /// </summary>
        protected abstract TResource GetNormalizedAnswer(string answer, string attributeUuid,
            CaseModel caseModel, FormElementDefinitionModel elementDefinition, SyncResult rulebase,
            string language, string defaultLanguage);

        protected CaseAnswerBuilder(ITranslationService translationService, IConditionEvaluator conditionEvaluator)
        {
            this.translationService = translationService;
            this.conditionEvaluator = conditionEvaluator;
        }

        /// <summary>
        /// When isForForms is false, only life and case statuses are built and every Forms list
        /// stays null. In that case syncResult is not read and may be null, which is what
        /// GetStatusForCaseModel passes.
        /// </summary>
        public TCaseAnswerModel GetCaseAnswerModel(CaseModel caseModel, IRulebaseSyncResult syncResult, bool isForForms)
        {
            // This is a deferred query. It runs once for the case completeness and again for
            // LifeList, so each run creates new life models and, when isForForms is true, builds
            // their forms again. The models in LifeList come from the second run.
            var lifeList = caseModel.NavigationModels.Select(a => new TLifeAnswerModel
            {
                LifeIndex = a.LifeIndex,
                FullName = a.FullName,
                Icon = a.Icon,

                ExternalId = caseModel.GetExternalIdForLife(a.LifeIndex),
                LifeStatus = CaseStatusBuilder.GetStatusForLife(caseModel, a.LifeIndex),
                Forms = isForForms
                    ? GetFormsForLife(a.LifeIndex, caseModel, syncResult as SyncResult)
                    : null
            });
            return new TCaseAnswerModel
            {
                CaseUuid = caseModel.Uuid,
                CaseStatus = caseModel.CaseStatus,
                CaseCompleteness = CaseStatusBuilder.GetStatusForCase(lifeList.Select(s => s.LifeStatus).ToList()),
                LifeList = lifeList.ToList()
            };
        }

        public TResource GetDisplayValueForAttribute(DataAttribute attribute, CaseModel caseModel, SyncResult rulebase)
        {
            // The question that produced the attribute supplies the definition used for
            // normalizing. With no question UUID, the answer is normalized without one.
            string questionUuid = attribute.GetQuestionSourceUuid();
            FormElementDefinitionModel questionDef = string.IsNullOrEmpty(questionUuid)
                ? null
                : rulebase.GetElementDefinitionByElementUuid(questionUuid);

            // The disclosed value takes precedence over the raw value, which is turned into a
            // string only when present. The result is rendered in the case language.
            return GetNormalizedAnswer(attribute.DisclosedValue ?? attribute.Value?.ToString(), attribute.DefinitionUuid,
                    caseModel, questionDef, rulebase, caseModel.Language, rulebase.GetDefaultLanguageCode());
        }

        private IList<TFormAnswerModel> GetFormsForLife(int lifeIndex, CaseModel caseModel, SyncResult rulebase)
        {
            // Single requires exactly one form model and one navigation model for this life, and
            // throws otherwise.
            var lifeCaseModel = caseModel.FormModels.Single(f => f.LifeIndex == lifeIndex);
            var lifeNavigation = caseModel.NavigationModels.Single(n => n.LifeIndex == lifeIndex).NavigationModel
                .NavigationList;
            string defaultLanguage = rulebase.GetDefaultLanguageCode();

            // The translation service gets the rulebase, case and life once, before any resource
            // of this life is resolved below.
            translationService.SetCurrentRulebaseAndCase(rulebase, caseModel, lifeIndex);

            List<TFormAnswerModel> formList = new List<TFormAnswerModel>();
            foreach (NavigationElementModel navigation in lifeNavigation)
            {
                var formDefinition = rulebase.GetFormDefinitionByUuid(navigation.Uuid);
                // A navigation entry matches a form model with the same UUID that is either a base
                // form or a drill-down with the same index. For example, two drill-downs of one
                // form with indexes 0 and 1 are told apart by navigation.Index. Single throws
                // unless exactly one model matches.
                var formModel = lifeCaseModel.FormElementNavigation.Single(f =>
                    (f.Uuid.Equals(navigation.Uuid) && (f.Type == NavigationElementModelType.Base ||
                                                        ((FormNavigationElementDrilldownModel) f).DrilldownIndex ==
                                                        navigation.Index)));
                var rootDataEntity = formModel.GetRootEntityForFormModel(caseModel.DataModel.GetLife(lifeIndex),
                    rulebase);
                // The context is set per form, before that form's title and preambles are
                // resolved, so they are resolved with the form's root data entity as context.
                translationService.SetContext(rootDataEntity);
                var formTitle = GetResource(formDefinition.Title, rulebase, caseModel.Language, defaultLanguage);
                // A drill-down form's title comes from GetDrillDownTitle and replaces the
                // definition title resolved just above.
                if (formModel is FormNavigationElementDrilldownModel ddf)
                {
                    formTitle = GetDrillDownTitle(ddf, formDefinition, rulebase, caseModel, lifeIndex, defaultLanguage);
                }

                // A standalone drill-down form uses its own preamble when DrillDownHelpers returns
                // one, and the definition's entry preamble when it returns null. All other forms
                // use the definition's entry preamble.
                var entryPreamble = formDefinition.Type == FormDefinitionType.DrillDownForm
                    ? DrillDownHelpers.GetStandaloneDDFPreamble(formDefinition, rulebase, caseModel, lifeIndex,
                          conditionEvaluator) ??
                      formDefinition.EntryPreamble
                    : formDefinition.EntryPreamble;

                // Top-level entries are always typed Form. Their children come from the form
                // model's elements, which are looked up in this form's definition.
                var answerModel = new TFormAnswerModel
                {
                    Uuid = navigation.Uuid,
                    Type = FormAnswerType.Form,
                    Title = formTitle,
                    Preamble = GetResource(formDefinition.Preamble, rulebase, caseModel.Language, defaultLanguage),
                    EntryPreamble = GetResource(entryPreamble, rulebase, caseModel.Language, defaultLanguage),
                    Icon = navigation.Icon,
                    ChildElements =
                        GetFormElementsRecursive(formModel.FormElements, formDefinition, caseModel, lifeIndex,
                            rulebase, caseModel.Language, defaultLanguage),
                };
                formList.Add(answerModel);
            }

            return formList;
        }

        private IList<TFormAnswerModel> GetFormElementsRecursive(IList<FormElementBase> formElements, FormDefinitionModel formDefinition,
            CaseModel caseModel, int lifeIndex, SyncResult rulebase, string language, string defaultLanguage)
        {
            var formElementList = new List<TFormAnswerModel>();
            foreach (var baseFormElement in formElements)
            {
                // A hidden element is skipped together with its whole subtree.
                if (baseFormElement.IsVisible)
                {
                    // Definitions are looked up in formDefinition's main section. For the children
                    // of an inline drill-down, this is the drill-down form's own definition.
                    var elementDefinition =
                        formDefinition.MainSection.GetDefinitionByUuid(baseFormElement.Uuid);

                    var formElement = new TFormAnswerModel
                    {
                        Uuid = elementDefinition.Uuid,
                        Title = GetResource(elementDefinition.Title, rulebase, language, defaultLanguage),
                        Preamble = GetResource(elementDefinition.Preamble, rulebase, language, defaultLanguage)
                    };

                    // A question takes its optional flag, its pre- and post-texts and, only when
                    // it has no error and a non-empty answer, the normalized answer. Otherwise
                    // Answer stays default, which is null for both string and list resources.
                    if (baseFormElement is FormElementQuestion question)
                    {
                        var questionDefinition = elementDefinition as QuestionDefinitionModel;
                        formElement.Type = FormAnswerType.Question;
                        formElement.IsOptional = questionDefinition.Optional;

                        formElement.PreText =
                            GetResource(questionDefinition?.PreText, rulebase, language, defaultLanguage);
                        formElement.PostText =
                            GetResource(questionDefinition?.PostText, rulebase, language, defaultLanguage);

                        formElement.Answer = !question.HasError && !string.IsNullOrEmpty(question.Answer)
                            ? GetNormalizedAnswer(question.Answer, questionDefinition.AttributeDefinitionUuid, caseModel,
                                elementDefinition, rulebase, language, defaultLanguage)
                            : default;
                    }

                    // The definition is passed to the icon lookup as a section definition; for any
                    // other kind of definition the as cast yields null.
                    var answerElement = elementDefinition as SectionDefinitionModel;
                    formElement.Icon = FormPropertyExtractor.GetIconNameFromDefinition(answerElement);

                    // A section recurses into its children using the same form definition.
                    if (baseFormElement is FormElementSection section)
                    {
                        formElement.Type = FormAnswerType.Section;
                        formElement.ChildElements = GetFormElementsRecursive(section.ChildElements, formDefinition, caseModel,
                            lifeIndex, rulebase, language, defaultLanguage);
                    }

                    // Each repeating instance without an error becomes an untitled Section child
                    // holding its own recursed elements. Instances with errors are left out.
                    if (baseFormElement is FormElementRepeatingContainer repeatingContainer)
                    {
                        formElement.Type = FormAnswerType.Container;
                        formElement.ChildElements = new List<TFormAnswerModel>();

                        foreach (FormElementSection instance in repeatingContainer
                            .RepeatingInstances)
                        {
                            if (!instance.HasError)
                            {
                                formElement.ChildElements.Add(new TFormAnswerModel
                                {
                                    Uuid = instance.Uuid,
                                    Type = FormAnswerType.Section,
                                    ChildElements = GetFormElementsRecursive(instance.ChildElements,
                                        formDefinition, caseModel, lifeIndex, rulebase, language, defaultLanguage)
                                });
                            }
                        }
                    }

                    // Each inline instance number is resolved to the life's drill-down form model
                    // for the container's classifier type. Visible ones become Section children
                    // with a drill-down title, using the drill-down form's own icon and
                    // definition. Their entry preamble comes from the container's element
                    // definition.
                    if (baseFormElement is FormElementInlineContainer inlineContainer)
                    {
                        formElement.Type = FormAnswerType.Container;
                        formElement.ChildElements = new List<TFormAnswerModel>();

                        foreach (int instance in inlineContainer.InlineInstances)
                        {
                            var ddf = caseModel.GetFormModelDDFByClassifier(lifeIndex, instance, inlineContainer.ClassifierTypeUuid);
                            if (ddf.IsVisible)
                            {
                                var ddfDefinition = rulebase.GetFormDefinitionByUuid(ddf.Uuid);
                                formElement.ChildElements.Add(new TFormAnswerModel
                                {
                                    Uuid = ddf.Uuid,
                                    Type = FormAnswerType.Section,
                                    Icon = FormPropertyExtractor.GetIconNameFromDefinition(ddfDefinition),
                                    Title = GetDrillDownTitle(ddf, ddfDefinition, rulebase, caseModel, lifeIndex,
                                        defaultLanguage),
                                    EntryPreamble = GetResource(elementDefinition?.EntryPreamble, rulebase,
                                        language,
                                        defaultLanguage),
                                    ChildElements = GetFormElementsRecursive(ddf.FormElements, ddfDefinition,
                                        caseModel, lifeIndex,
                                        rulebase, language, defaultLanguage)
                                });
                            }
                        }
                    }

                    // Only questions, answered or not, and elements left with at least one child
                    // are kept. A section or container whose contents were all hidden or in error
                    // therefore disappears.
                    if (formElement.Type == FormAnswerType.Question ||
                        (formElement.ChildElements != null && formElement.ChildElements.Any()))
                    {
                        formElementList.Add(formElement);
                    }
                }
            }

            return formElementList;
        }

        /// <summary>
        /// Both subclasses use this when the attribute is not found in the rulebase data model. For
        /// the life selection attribute the answer is a life index: "2" gives the full name of the
        /// life instance whose RepeatableIndex is 2, and a non-numeric answer gives an empty
        /// string. Any other attribute, or an empty answer, is returned unchanged.
        /// </summary>
        protected string GetNormalizedBootstrapAnswer(string answer, string attributeUuid, CaseModel caseModel)
        {
            var normalizedAnswer = "";
            if (attributeUuid.EqualsInsensitive("LIFE_SELECTION_ATTRIBUTE") && !string.IsNullOrEmpty(answer))
            {
                var lifeContainer = caseModel.DataModel.GetEntityWithName("life") as DataEntityContainer;
                if (int.TryParse(answer, out var lifeIndex))
                {
                    normalizedAnswer = FormPropertyExtractor.GetFullnameForLife(lifeContainer
                        .RepeatingInstances.SingleOrDefault(l => l.RepeatableIndex == lifeIndex));
                }
            }
            else
            {
                normalizedAnswer = answer;
            }

            return normalizedAnswer;
        }
    }

    /// <summary>
    /// Produces every text as a list of TranslatedText, so the answer tree can be shown in any
    /// rulebase language.
    /// </summary>
    public class CaseAnswerBuilderMultilang : CaseAnswerBuilder<LifeAnswerMultilangModel, CaseAnswerMultilangModel, FormAnswerMultilangModel, IList<TranslatedText>>
    {
        public CaseAnswerBuilderMultilang(ITranslationService translationService, IConditionEvaluator conditionEvaluator) : base(translationService, conditionEvaluator)
        {
        }

        /// <summary>
        /// Finds the life's data container for the drill-down's classifier type, then the instance
        /// at DrilldownIndex; this is null when the container or the instance is missing. It then
        /// builds one title per rulebase language code through the case model.
        /// </summary>
        protected override IList<TranslatedText> GetDrillDownTitle(FormNavigationElementDrilldownModel drilldownModel,
          FormDefinitionModel formDefinition, SyncResult rulebase, CaseModel caseModel, int lifeIndex,
          string defaultLanguage)
        {
            var classifierContainer = caseModel.DataModel.GetLife(lifeIndex)
                .GetEntityContainerWithClassifierTypeUuid(rulebase.GetRootDataModel(), drilldownModel.ClassifierTypeUuid, null);

            var entity = classifierContainer?.RepeatingInstances.SingleOrDefault(e => e.RepeatableIndex == drilldownModel.DrilldownIndex);
            var languages = rulebase.Languages;
            return languages.Select(l => new TranslatedText
            {
                Lang = l.Code,
                Text = caseModel.GetDrillDownTitle(drilldownModel, entity,
                              formDefinition, rulebase, l.Code, null, translationService, conditionEvaluator: null) 
            }).ToList();
        }

        /// <summary>
        /// Follows the same branches as the single-language builder. A bootstrap, date, duration or
        /// plain answer is one value copied into an entry for each rulebase language. Reference
        /// answers get their list directly from CaseAnswerNormalizer.
        /// </summary>
        protected override IList<TranslatedText> GetNormalizedAnswer(string answer, string attributeUuid,
           CaseModel caseModel, FormElementDefinitionModel elementDefinition, SyncResult rulebase,
           string language, string defaultLanguage)
        {
            var attributeDefinition = rulebase.GetRootDataModel().GetDataModelAttributeByUuid(attributeUuid);
            var questionDefinition = elementDefinition as QuestionDefinitionModel;

            var languages = rulebase.Languages.Select(s => s.Code);
            if (attributeDefinition == null) //bootstrap case
            {
                return GetNormalizedBootstrapAnswer(answer, attributeUuid, caseModel).GenerateTranslationsWithValue(languages);
            }

            if (attributeDefinition.AttributeType == AttributeType.Date ||
                attributeDefinition.AttributeType == AttributeType.Duration)
            {
                return CaseAnswerNormalizer
                    .GetNormalizedDateAnswer(answer, attributeDefinition, questionDefinition, rulebase)
                    .GenerateTranslationsWithValue(languages);
            }

            if (attributeDefinition.AttributeType == AttributeType.Reference)
            {
                // isInline is true only for a question whose data type is InlineClassifier, and
                // false when there is no question definition.
                var isInline = questionDefinition != null && questionDefinition.DataType == FormElementDataType.InlineClassifier;
                return CaseAnswerNormalizer.GetNormalizedReferenceAnswerMultilang(answer, attributeDefinition, rulebase,
                   isInline);
            }

            return answer.GenerateTranslationsWithValue(languages);
        }

        /// <summary>
        /// The list comes directly from the translation service's multilingual lookup, which is
        /// given the rulebase's default language code.
        /// </summary>
        protected override IList<TranslatedText> GetResource(TextResourceModel textResource, SyncResult rulebase, string caseLanguage,
           string defaultLanguage)
        {
            return translationService.GetDynamicTranslationsMultilang(textResource, rulebase, defaultLanguage);
        }
    }
    /// <summary>
    /// Routes each request to a builder: answers in one language, answers in all languages, a
    /// status-only model, or a single attribute's display value.
    /// </summary>
    public class CaseAnswerBuilderService : ICaseAnswerBuilderService
    {
        private readonly CaseAnswerBuilderSingleLang answerBuilderSingleLang;
        private readonly CaseAnswerBuilderMultilang answerBuilderMultilang;

        public CaseAnswerBuilderService(CaseAnswerBuilderSingleLang answerBuilderSingleLang, 
            CaseAnswerBuilderMultilang answerBuilderMultilang)
        {
            this.answerBuilderSingleLang = answerBuilderSingleLang;
            this.answerBuilderMultilang = answerBuilderMultilang;
        }

        public CaseAnswerModel GetAnswersForCaseModel(CaseModel caseModel, IRulebaseSyncResult syncResult)
        {
            return answerBuilderSingleLang.GetCaseAnswerModel(caseModel, syncResult, isForForms: true);
        }

       

        public CaseAnswerMultilangModel GetAnswersMultilangForCaseModel(CaseModel caseModel, IRulebaseSyncResult syncResult)
        {
            return answerBuilderMultilang.GetCaseAnswerModel(caseModel, syncResult, isForForms: true);
        }

        public CaseAnswerModel GetStatusForCaseModel(CaseModel caseModel)
        {
            // No rulebase is passed because isForForms is false. Only life and case statuses are
            // filled, and each life's Forms stays null.
            return answerBuilderSingleLang.GetCaseAnswerModel(caseModel, null, isForForms: false);
        }

        public string GetDisplayValueForAttribute(DataAttribute attribute, CaseModel caseModel, SyncResult rulebase)
        {
            // Display values are always produced by the single-language builder, in the case
            // language.
            return answerBuilderSingleLang.GetDisplayValueForAttribute(attribute, caseModel, rulebase);
        }
    }
    /// <summary>
    /// Produces every text as a single string, resolved for the case language with the default
    /// language passed alongside.
    /// </summary>
    public class CaseAnswerBuilderSingleLang : CaseAnswerBuilder<LifeAnswerModel, CaseAnswerModel, FormAnswerModel, string>
    {
        public CaseAnswerBuilderSingleLang(ITranslationService translationService, IConditionEvaluator conditionEvaluator) : base(translationService, conditionEvaluator)
        {
        }
        protected override string GetDrillDownTitle(FormNavigationElementDrilldownModel drilldownModel,
           FormDefinitionModel formDefinition, SyncResult rulebase, CaseModel caseModel, int lifeIndex,
            string defaultLanguage)
        {
            // The title already disclosed on the drill-down model is used as it is, with no
            // rulebase lookup.
            return drilldownModel.DisclosedTitle;
        }


        /// <summary>
        /// Chooses the rendering by attribute type. No attribute definition means a bootstrap
        /// answer; dates and durations go through the date normalizer; references go through the
        /// reference normalizer; any other answer is returned unchanged.
        /// </summary>
        protected override string GetNormalizedAnswer(string answer, string attributeUuid,
           CaseModel caseModel, FormElementDefinitionModel elementDefinition, SyncResult rulebase,
           string language, string defaultLanguage)
        {
            var questionDefinition = elementDefinition as QuestionDefinitionModel;
            var attributeDefinition = rulebase.GetRootDataModel().GetDataModelAttributeByUuid(attributeUuid);

            if (attributeDefinition == null) //bootstrap case
            {
                return GetNormalizedBootstrapAnswer(answer, attributeUuid, caseModel);
            }

            if (attributeDefinition.AttributeType == AttributeType.Date ||
                attributeDefinition.AttributeType == AttributeType.Duration)
            {
                return CaseAnswerNormalizer.GetNormalizedDateAnswer(answer, attributeDefinition, questionDefinition, rulebase);
            }
            if (attributeDefinition.AttributeType == AttributeType.Reference)
            {
                var isInline = questionDefinition != null && questionDefinition.DataType == FormElementDataType.InlineClassifier;
                // An inline answer shows only its phrase; otherwise every referenced value is shown.
                return CaseAnswerNormalizer.GetNormalizedReferenceAnswer(answer, attributeDefinition, rulebase, language,
                    defaultLanguage, isLastElementPhrase: isInline);
            }
            return answer;
        }

        /// <summary>
        /// Resolves the resource for the case language and also passes the rulebase's default
        /// language.
        /// </summary>
        protected override string GetResource(TextResourceModel textResource, SyncResult rulebase, string caseLanguage, string defaultLanguage)
        {
            return translationService.GetDynamicTranslation(textResource, rulebase, caseLanguage, defaultLanguage);
        }
    }
}
