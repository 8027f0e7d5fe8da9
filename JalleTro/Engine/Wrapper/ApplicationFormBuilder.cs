/*
 * Turns a synced rulebase and a case into what the host shows for each life: a navigation list of
 * forms, and form definitions converted into host section and question definitions with translated
 * texts and widget properties. CreateFormNavigationForCase must run first, because it stores on
 * the case the per-life navigation that GetFormDefinitionForLife and later calls look up with
 * Single. Several collaborators keep a "current rulebase, case and life" state, so each entry
 * point sets them before it builds anything. Reference-data lookups for data selectors leave their
 * option holders in an instance dictionary. GetEntityHolderForReuse later reads those holders back
 * to map a chosen answer to its entity.
 */
namespace JalleTro.Engine.Wrapper
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using Common.Core;
    using Common.Core.Logging;
    using Exceptions;
    using Interface;

    /// <summary>
    ///     Questions are always wrapped in sections.
    ///     Each case will always have a form.
    ///     Each form will always have one default section.
    /// </summary>
    public class ApplicationFormBuilder : IApplicationFormBuilder
    {
        /// <summary>
        /// Its validators are invalidated at the start of every form request and registered again,
        /// one question at a time, while the definition tree is converted.
        /// </summary>
        private readonly IWidgetValidationService validationService;

        /// <summary>
        /// Receives the rulebase user messages for the case language, with the default language as
        /// fallback, before each form is built.
        /// </summary>
        private readonly IUserMessagesResolver messageResolver;

        /// <summary>
        /// Is pointed at a rulebase, case and life before conditions are evaluated. It is also
        /// handed to the condition builder when form models are prebuilt.
        /// </summary>
        private readonly IConditionEvaluator conditionEvaluator;

        /// <summary>
        /// Rebuilds the dependencies of a form's main section and prebuilds form models for form
        /// definitions.
        /// </summary>
        private readonly IConditionFormBuilder conditionBuilder;

        /// <summary>
        /// Is set to the current rulebase, case and life, then passed on to validators, property
        /// extractors and reference-data builders that resolve data values.
        /// </summary>
        private readonly IDataModelLocator dataLocator;

        /// <summary>
        /// Creates drilldown entries for repeating entities in a new case, and collects drilldown
        /// dependencies while questions are converted.
        /// </summary>
        private readonly IDrillDownAnswerProcessor ddfAnswerProcessor;

        /// <summary>
        /// Translates titles, preambles and help texts into the case language, falling back to the
        /// rulebase default language.
        /// </summary>
        private readonly ITranslationService translationService;

        /// <summary>
        /// Has its dependencies rebuilt for the requested life each time a form is fetched.
        /// </summary>
        private readonly IDynamicTextInvalidator dynamicInvalidator;

        /// <summary>
        /// Only passed to the navigation normalizer when a form's navigation list is returned.
        /// </summary>
        private readonly IEngineSerializationService serializer;

        /// <summary>
        /// Used only to gather the entities that can be reused by a data selector.
        /// </summary>
        private readonly ICaseAnswerBuilderService caseAnswerBuilder;

        /// <summary>
        /// The options last listed for each data selector, by selector uuid.
        /// </summary>
        private readonly IDictionary<string, IList<ReferenceDataBuilder.ReuseEntityHolder>> reuseEntityHolders =
            new Dictionary<string, IList<ReferenceDataBuilder.ReuseEntityHolder>>();

        /// <summary>
        /// Receives the navigation and form-model timings, and each child element that gets no host
        /// definition.
        /// </summary>
        private static readonly ILogger Logger = LogManager.GetLogger<ApplicationFormBuilder>();

        public ApplicationFormBuilder(
            IWidgetValidationService validationService,
            IUserMessagesResolver messageResolver,
            IConditionEvaluator conditionEvaluator,
            IConditionFormBuilder conditionBuilder,
            IDataModelLocator dataLocator,
            IDrillDownAnswerProcessor ddfAnswerProcessor,
            ITranslationService translationService,
            IDynamicTextInvalidator dynamicInvalidator,
            IEngineSerializationService serializer,
            ICaseAnswerBuilderService caseAnswerBuilder)
        {
            this.caseAnswerBuilder = caseAnswerBuilder;
            this.serializer = serializer;
            this.dynamicInvalidator = dynamicInvalidator;
            this.translationService = translationService;
            this.ddfAnswerProcessor = ddfAnswerProcessor;
            this.dataLocator = dataLocator;
            this.conditionBuilder = conditionBuilder;
            this.conditionEvaluator = conditionEvaluator;
            this.messageResolver = messageResolver;
            this.validationService = validationService;
        }

        /// <summary>
        /// Runs once for a new case. For each life it picks the single application form whose
        /// condition holds and lists the forms whose conditions pass. It then stores the list on
        /// the case, creates drilldown entries and prebuilds every listed form model. The return
        /// value holds the same life list.
        /// </summary>
        public HostApplicationFormModel CreateFormNavigationForCase(CaseModel caseModel, IRulebaseSyncResult rulebaseSyncResult)
        {
            // A soft cast, so a sync result of another type gives a null rulebase here rather than
            // an exception.
            SyncResult rulebase = rulebaseSyncResult as SyncResult;
            var hostApplicationFormModel = new HostApplicationFormModel
                                               {
                                                   CaseId = caseModel.Uuid,
                                                   Language = caseModel.Language,
                                                   LifeList = new List<LifeNavigationModel>(),
                                                   LastLifeIndex = caseModel.LastLifeIndex
                                               };

            var timer = new Stopwatch();
            timer.Start();

            foreach (DataEntity lifeEntity in caseModel.DataModel.GetLives())
            {
                // Throws when no application form, or more than one, passes its condition for this
                // life.
                ApplicationFormModel applicationForm = this.GetApplicationForm(rulebase, caseModel, lifeEntity.RepeatableIndex.Value);

                var lifeIndex = lifeEntity.RepeatableIndex.Value;

                var lifeNavigationModel = new LifeNavigationModel
                {
                    LifeIndex = lifeIndex,
                    FullName = FormPropertyExtractor.GetFullnameForLife(lifeEntity),
                    Icon = FormPropertyExtractor.GetIconNameForLife(lifeEntity, rulebase),
                    NavigationModel =
                        new NavigationModel
                        {
                            ApplicationFormUuid = applicationForm.Uuid,
                            NavigationList = this.CreateBaseFormNavigationForLifeAndApplication(caseModel, lifeIndex, applicationForm, rulebase)
                        }
                };

                // Copied so that the NavigationModel alone carries the life's name and icon when
                // it is handed out later.
                lifeNavigationModel.NavigationModel.LifeFullName = lifeNavigationModel.FullName;
                lifeNavigationModel.NavigationModel.LifeIcon = lifeNavigationModel.Icon;

                hostApplicationFormModel.LifeList.Add(lifeNavigationModel);
            }

            // Must be assigned before PreBuildAllFormModelsForLives, which returns early when
            // NavigationModels is null, and before any GetFormDefinitionForLife call, which looks
            // up the life here.
            caseModel.NavigationModels = hostApplicationFormModel.LifeList;

            // Runs after the navigation is attached and before drilldown entries are created, so
            // those steps see the form models of the case.
            caseModel.CreateFormModels();

            this.CreateDDFNavigationForNewCase(caseModel, rulebase);

            timer.Stop();

            Logger.Debug("Elapsed time for navigation creation: {0} ms", timer.ElapsedMilliseconds);

            // Reset and restarted so the second debug line reports only the form-model prebuild
            // time, not the navigation time.
            timer.Reset();
            timer.Start();

            // WITH THIS CALL WE EXECUTE ALL CALCULATIONS AND EVALUATIONS SO PER CHANCE THE CACHE IS TOTALLY UP TO DATE
            // WE DID THIS IN ORDER TO AVOID KNOWLEDGE ABOUT UI NAVIGATION IN THE UI AND PUT IT INSIDE MAGNUM
            // IF THE CASE NAVIGATION CHANGES THEN RERUN THIS STEP AND THE CACHE WILL BE UP TO DATE AGAIN
            this.PreBuildAllFormModelsForLives(caseModel, rulebase);
            
            timer.Stop();
            Logger.Debug("Elapsed time for form model creation: {0} ms", timer.ElapsedMilliseconds);
            return hostApplicationFormModel;
        }

        /// <summary>
        /// For every life, walks the repeating entities whose classifier type has a drilldown form
        /// and asks the drilldown processor to create an entry for each instance. Entities a life
        /// lacks are skipped.
        /// </summary>
        private void CreateDDFNavigationForNewCase(CaseModel caseModel, IRulebaseSyncResult rulebaseSyncResult)
        {
            // A hard cast, so a sync result of another type throws InvalidCastException.
            SyncResult syncResult = (SyncResult)rulebaseSyncResult;
            
            // Classifier type uuids that have at least one drilldown form. The query is deferred
            // and is evaluated again each time the Contains check below runs.
            var ddfSupportedClassifiers = syncResult.DrilldownForms.Select(d => d.ClassifierType.Uuid);

            // Single() throws unless the sync result holds exactly one data model. Only repeating
            // entity definitions qualify, so non-repeating entities never get drilldown entries
            // here.
            var entitiesWithDDFRelations = 
                syncResult.DataModels.Single().EntityDefinitions.Where(e => e.Repeating && ddfSupportedClassifiers.Contains(e.ClassifierTypeUuid))
                .Select(e => e.Uuid);

            foreach (DataEntity lifeEntity in caseModel.DataModel.GetLives())
            {             
                foreach (string entityWithDDFRelationDefUuid in entitiesWithDDFRelations)
                {
                    // The lookup may yield null, or an entity that is not a container; both end up
                    // as null and are skipped.
                    var entityContainerWithDDFRelations =
                        lifeEntity.GetEntityWithUuid(entityWithDDFRelationDefUuid, null) as DataEntityContainer;

                    if (entityContainerWithDDFRelations != null)
                    {
                        if (entityContainerWithDDFRelations?.RepeatingInstances != null)
                        {
                            foreach (DataEntity entityWithDDFRelations in entityContainerWithDDFRelations.RepeatingInstances)
                            {
                                // The life index is passed along so each drilldown entry is tied
                                // to the life that owns the instance.
                                this.ddfAnswerProcessor.CreateDDFForEntityInNewCase(entityWithDDFRelations, caseModel, lifeEntity.RepeatableIndex.Value, rulebaseSyncResult);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Refreshes the title of an activated drilldown from the current data of its entity
        /// instance, in the case language with the rulebase default as fallback.
        /// </summary>
        public void UpdateFormTitle(FormNavigationElementDrilldownModel activatedDDF, CaseModel caseModel, int lifeIndex, IRulebaseSyncResult rulebaseSyncResult)
        {
            SyncResult rulebase = rulebaseSyncResult as SyncResult;
            // Finds the life's container for the drilldown's classifier type; that container holds
            // the repeating instances the drilldown can point at.
            DataEntityContainer entity = caseModel.DataModel.GetLife(lifeIndex).GetEntityContainerWithClassifierTypeUuid(rulebase.GetRootDataModel(), activatedDDF.ClassifierTypeUuid);

            // The instance is matched on its repeat index. A missing container gives null, and
            // SingleOrDefault throws if two instances share the index.
            DataEntity entityInstance = entity?.RepeatingInstances.SingleOrDefault(e => e.RepeatableIndex == activatedDDF.DrilldownIndex);
            FormDefinitionModel formDefinition = rulebase.GetFormDefinitionByUuid(activatedDDF.Uuid);

            CaseModelExtensions.UpdateDrilldownFormTitle(activatedDDF, entityInstance, formDefinition, rulebase, caseModel.Language, rulebase.GetDefaultLanguageCode(), this.translationService);
        }

        
        /// <summary>
        /// Builds one form for one life. It resets validators and messages, points the shared
        /// services at this case and life, and rebuilds dependencies. It then prebuilds the form
        /// model, converts the definition tree and appends inline drilldown sections. The life's
        /// navigation list is returned alongside.
        /// </summary>
        public NavigationModel GetFormDefinitionForLife(string navigationUuid, int? navigationIndex, CaseModel caseModel, IRulebaseSyncResult rulebaseSyncResult, int lifeIndex)     
        {
            SyncResult rulebase = rulebaseSyncResult as SyncResult;
            string defaultLanguageCode = rulebase.GetDefaultLanguageCode();

            // Messages must match the case language before validators are registered during the
            // conversion below.
            this.messageResolver.SetUserMessagesForLanguage(rulebase.UserMessages.ReferenceData, caseModel.Language, defaultLanguageCode);
            // Clears the validators of the previous form; GetHostQuestion registers fresh ones for
            // each question of this form.
            this.validationService.InvalidateValidators();

            // Single throws if the life has no navigation. The form entry needs a case-insensitive
            // uuid match and an equal index; a null index matches only an entry whose index is
            // also null.
            NavigationElementModel navigationForFormModel =
                caseModel.NavigationModels.Single(n => n.LifeIndex == lifeIndex).NavigationModel.NavigationList.SingleOrDefault(f => f.Uuid.EqualsInsensitive(navigationUuid) && f.Index == navigationIndex);
            
            // A form that exists in the rulebase but is absent from this life's navigation counts
            // as unavailable and throws.
            FormDefinitionModel formDefinition = navigationForFormModel != null ? rulebase.GetFormDefinitionByUuid(navigationUuid) : null;
            if (formDefinition == null)
            {
                throw new NoFormAvailableException();
            }
            
            // Both services must hold this case and life before dependencies are rebuilt and
            // definitions are translated or resolved.
            this.translationService.SetCurrentRulebaseAndCase(rulebase, caseModel, lifeIndex);
            this.dataLocator.SetCurrentRulebaseAndCase(rulebase, caseModel, lifeIndex);

            // REBUILD ALL DEPENDENCIES FOR THIS FORM
            this.conditionBuilder.RebuildDependencies(formDefinition.MainSection, rulebase, caseModel.GetApplicationUuidForLife(lifeIndex));
            // Dynamic text dependencies are rebuilt for the whole life, not just this form.
            this.dynamicInvalidator.RebuildDependencies(caseModel, lifeIndex, rulebase);
            // Drilldown dependencies are cleared here because GetHostQuestion registers them again
            // while this form is converted.
            this.ddfAnswerProcessor.ClearDependencies();

            // Built after the dependencies above, since evaluation of the form's conditions relies
            // on them.
            FormNavigationElementModel formModel =
                this.conditionBuilder.PrebuildFormModelForFormDefinition(formDefinition, navigationUuid, navigationIndex, caseModel, lifeIndex, rulebase, this.conditionEvaluator);

            // The navigation entry's title is passed, so it replaces the form definition's own
            // translated title unless it is null or empty.
            HostFormDefinition hostedFormDefinition = this.GetFormDefinition(formDefinition, caseModel, rulebase, navigationForFormModel.Title, defaultLanguageCode);
            FormPropertyExtractor.AddCssStyleProperty(formDefinition, hostedFormDefinition);
            // Runs after the main tree is built, because it looks up inline sections in the
            // converted definition by uuid.
            this.AddInlineInformationForDefinitionAndForm(formModel, hostedFormDefinition, caseModel, lifeIndex, rulebase);

            LifeNavigationModel lifeModel = caseModel.NavigationModels.Single(n => n.LifeIndex == lifeIndex);
            // The navigation list is taken through the normalizer on each call, so it reflects the
            // case state at the moment of the request.
            return new NavigationModel
            {
                LifeFullName = lifeModel.FullName,
                LifeIcon = lifeModel.Icon,
                ApplicationFormUuid = lifeModel.NavigationModel.ApplicationFormUuid,
                FormDefinition = hostedFormDefinition,
                FormModel = formModel,
                NavigationList = NavigationFormNormalizer.EnhanceHostNavigationModels(lifeModel.NavigationModel, rulebase, caseModel.Language, this.serializer, true).NavigationList
            };
        }

        /// <summary>
        /// The options of a data selector are the entities that hold reusable data. They are kept
        /// until the selector is listed again, so that the chosen option can be traced back to its
        /// entity. Any other question gets its reference data, without the single-use values
        /// already taken.
        /// </summary>
        public HostReferenceDataModel GetReferenceDataForLocator(string questionLocator, string navigationUuid, CaseModel caseModel, int lifeIndex, IRulebaseSyncResult rulebaseSyncResult)
        {
            SyncResult rulebase = (SyncResult)rulebaseSyncResult;
            string elementUuid = LocatorUtils.GetLastUuid(questionLocator);
            FormElementDefinitionModel elementDefinition = rulebase.GetElementDefinitionByElementUuid(elementUuid);

            this.dataLocator.SetCurrentRulebaseAndCase(rulebase, caseModel, lifeIndex);

            IList<HostReferenceDataDefinition> referenceData;
            // Data selectors are the only element type that gets its options from existing
            // entities rather than from reference data.
            if (elementDefinition is ReusableDataSelectorModel reuseDefinition)
            {
                IList<ReferenceDataBuilder.ReuseEntityHolder> holders = ReferenceDataBuilder.GetAllReusableDataEntities(reuseDefinition, caseModel, rulebase, this.dataLocator, this.caseAnswerBuilder);
                referenceData = ReferenceDataBuilder.GatherReferenceDataFromHolders(reuseDefinition, holders);
                // Replaces any earlier holders for this selector, so GetEntityHolderForReuse
                // matches answers only against the options listed last.
                this.reuseEntityHolders[reuseDefinition.Uuid] = holders;
            }
            else
            {
                // Every element that is not a data selector is cast to a question, so any other
                // element type throws InvalidCastException here.
                referenceData = ReferenceDataBuilder.GatherReferenceData((QuestionDefinitionModel)elementDefinition, rulebase, caseModel, lifeIndex, this.dataLocator, questionLocator, navigationUuid);
            }

            return new HostReferenceDataModel { Uuid = elementUuid, ReferenceData = referenceData };
        }

        /// <summary>
        /// Returns null when the selector has never been listed or when no holder has the given
        /// generated uuid. The uuid comparison is ordinal and case-sensitive, and SingleOrDefault
        /// throws if two holders share it.
        /// </summary>
        public ReferenceDataBuilder.ReuseEntityHolder GetEntityHolderForReuse(string answer, ReusableDataSelectorModel reuseDefinition)
        {
            return this.reuseEntityHolders.TryGetValue(reuseDefinition.Uuid, out var holders)
                ? holders.SingleOrDefault(h => string.Equals(h.GeneratedReferenceUuid, answer))
                : null;
        }

        /// <summary>
        /// Converts the form of one activated drilldown into a host section that can be nested
        /// inside a parent form. The title comes from the drilldown's disclosed title, and the
        /// section carries the drilldown index as its inline index.
        /// </summary>
        public HostSectionDefinition GetInlineSectionDefinitionForLife(FormNavigationElementDrilldownModel activatedDDF, CaseModel caseModel, IRulebaseSyncResult rulebaseSyncResult, int lifeIndex)
        {
            SyncResult rulebase = (SyncResult)rulebaseSyncResult;

            FormDefinitionModel formDefinition = rulebase.GetFormDefinitionByUuid(activatedDDF.Uuid);
            // Registers the inline form's main section with the condition builder;
            // GetFormDefinitionForLife rebuilds the dependencies before calling here.
            this.conditionBuilder.AddInlineDependencies(formDefinition.MainSection);
            // A null title lets the form title be translated, though the returned section takes
            // its title from the drilldown instead.
            HostFormDefinition hostedFormDefinition = this.GetFormDefinition(formDefinition, caseModel, rulebase, null, rulebase.GetDefaultLanguageCode());
            FormPropertyExtractor.AddCssStyleProperty(formDefinition, hostedFormDefinition);

            return new HostSectionDefinition
            {
                Uuid = hostedFormDefinition.Uuid,
                Title = activatedDDF.DisclosedTitle,
                Preamble = hostedFormDefinition.Preamble,
                ChildElements = hostedFormDefinition.ChildElements,
                Properties = hostedFormDefinition.Properties,
                InlineIndex = activatedDDF.DrilldownIndex,
                Icon = FormPropertyExtractor.GetIconNameFromDefinition(formDefinition)
            };
        }

        /// <summary>
        /// For each inline container of the form model, finds the matching converted section and
        /// appends a nested section for each entity instance. The instance sections are built from
        /// the drilldown found by life, repeat index and uuid.
        /// </summary>
        private void AddInlineInformationForDefinitionAndForm(
            FormNavigationElementModel formModel, 
            HostFormDefinition formDefinition,
            CaseModel caseModel,
            int lifeIndex,
            SyncResult rulebase)
        {
            foreach (FormElementInlineContainer inlineFormModel in caseModel.EnrichInlinesForHost(formModel.FormElements, lifeIndex))
            {
                // The inline container and its converted section share a uuid, so the section is
                // found by searching the converted tree.
                HostSectionDefinition inlineSectionDefinition = formDefinition.GetElementForUuid(inlineFormModel.Uuid) as HostSectionDefinition;

                // A section with no children gets an empty list first, so the instance sections
                // can be appended.
                if (inlineSectionDefinition.ChildElements == null)
                {
                    inlineSectionDefinition.ChildElements = new List<HostBaseElementDefinition>();
                }

                // One child per entity instance; its repeating index picks the matching drilldown
                // model.
                foreach (FormElementSection formModelForEntityInstance in inlineFormModel.ChildElements)
                {
                    FormNavigationElementDrilldownModel ddfModel = caseModel.GetFormModelDDFByUuid(lifeIndex, formModelForEntityInstance.RepeatingIndex, formModelForEntityInstance.Uuid);
                    HostSectionDefinition sectionForEntityInstance = this.GetInlineSectionDefinitionForLife(ddfModel, caseModel, rulebase, lifeIndex);
                    inlineSectionDefinition.ChildElements.Add(sectionForEntityInstance);
                }
            }
        }

        /// <summary>
        /// Converts a form definition into its host form: translated title and preamble, plus one
        /// host element per child of the main section. A child that converts to null is logged and
        /// left out.
        /// </summary>
        private HostFormDefinition GetFormDefinition(
            FormDefinitionModel formDefinition, CaseModel caseModel, SyncResult rulebase, string title, string defaultLanguageCode)
        {
            var uiFormDefinition = new HostFormDefinition
            {
                Uuid = formDefinition.Uuid,
                Title = string.IsNullOrEmpty(title) ? this.translationService.GetDynamicTranslation(formDefinition.Title, rulebase, caseModel.Language, defaultLanguageCode) : title,
                Preamble = this.translationService.GetDynamicTranslation(formDefinition.Preamble, rulebase, caseModel.Language, defaultLanguageCode),
                ChildElements = new List<HostBaseElementDefinition>()
            };

            foreach (FormElementDefinitionModel childElement in formDefinition.MainSection.ChildDefinitions)
            {
                // A repeating main section marks all of its descendants as inside a repeater for
                // validator registration.
                HostBaseElementDefinition childElementForUi = this.GetHostElementForChild(childElement, caseModel, defaultLanguageCode, rulebase, formDefinition.MainSection.Repeating);

                if (childElementForUi != null)
                {
                    uiFormDefinition.ChildElements.Add(childElementForUi);
                }
                else
                {
                    Logger.Debug("Not adding child element to Form: {0} - {1}", uiFormDefinition.Uuid, childElement.Uuid);
                }
            }

            return uiFormDefinition;
        }

        /// <summary>
        /// Points the condition evaluator at this life and returns the one application form whose
        /// condition holds.
        /// </summary>
        private ApplicationFormModel GetApplicationForm(SyncResult rulebase, CaseModel caseModel, int lifeIndex)
        {
            this.conditionEvaluator.SetCurrentRulebaseAndCase(rulebase, caseModel, lifeIndex);
            
            // The query is deferred, so Any, Count and Single each evaluate the conditions again.
            IEnumerable<ApplicationFormModel> applicationForms =
                rulebase.ApplicationForms.Where(f => this.conditionEvaluator.EvaluateCondition(f.ConditionalObject));

            if (applicationForms == null || !applicationForms.Any())
            {
                throw new NoFormAvailableException();
            }

            // Two or more matches throw, with their names joined, for example "A, B".
            if (applicationForms.Count() > 1)
            {
                throw new MultipleFormsFoundException(string.Join(", ", applicationForms.Select(f => f.Name)));
            }

            return applicationForms.Single();
        }

        /// <summary>
        /// Converts one definition element by its element type: sections recurse through
        /// GetHostSection and questions go to GetHostQuestion. Any other type throws a missing
        /// rulebase item exception with code "005" and the type as its parameter. CSS style
        /// properties are added after conversion.
        /// </summary>
        private HostBaseElementDefinition GetHostElementForChild(FormElementDefinitionModel childElement, CaseModel caseModel, string defaultLanguageCode, IRulebaseSyncResult rulebase, bool isInsideRepeater = false)
        {
            HostBaseElementDefinition hostedElement = null;
            switch (childElement.ElementType)
            {
                case FormElementDefinitionType.Section:
                    hostedElement = this.GetHostSection(childElement as SectionDefinitionModel, caseModel, defaultLanguageCode, rulebase, isInsideRepeater);
                    break;

                case FormElementDefinitionType.Question:
                    hostedElement = this.GetHostQuestion(childElement as QuestionDefinitionModel, caseModel, defaultLanguageCode, rulebase, isInsideRepeater);
                    break;

                default:
                    MissingRuleBaseItemException e = new MissingRuleBaseItemException("005", string.Format("Unexpected element definition type: {0}", childElement.ElementType));
                    e.Parameters = new string[] { childElement.ElementType.ToString() };
                    throw e;
            }

            FormPropertyExtractor.AddCssStyleProperty(childElement, hostedElement);
            return hostedElement;
        }

        private HostQuestionDefinition GetHostQuestion(QuestionDefinitionModel questionDefinition, CaseModel caseModel, string defaultLanguageCode, IRulebaseSyncResult rulebaseSyncResult, bool isInsideRepeater)
        {
            // REGISTER DDF DEPENDENCIES
            this.ddfAnswerProcessor.RegisterDrilldownDependenciesForQuestion(questionDefinition, rulebaseSyncResult);
            
            // Validators learn whether the question lies in a repeating section, since values
            // inside a repeater belong to each instance.
            this.validationService.RegisterValidatorsForQuestion(questionDefinition, (SyncResult)rulebaseSyncResult, this.dataLocator, isInsideRepeater);

            // Each visible text is translated on its own, with the rulebase default language as
            // fallback.
            var uiQuestion = new HostQuestionDefinition
                                 {
                                     Uuid = questionDefinition.Uuid,
                                     Title = this.translationService.GetDynamicTranslation(questionDefinition.Title, rulebaseSyncResult, caseModel.Language, defaultLanguageCode),
                                     Preamble = this.translationService.GetDynamicTranslation(questionDefinition.Preamble, rulebaseSyncResult, caseModel.Language, defaultLanguageCode),
                                     HelpText = this.translationService.GetDynamicTranslation(questionDefinition.HelpText, rulebaseSyncResult, caseModel.Language, defaultLanguageCode),
                                     PreText = this.translationService.GetDynamicTranslation(questionDefinition.PreText, rulebaseSyncResult, caseModel.Language, defaultLanguageCode),
                                     PostText = this.translationService.GetDynamicTranslation(questionDefinition.PostText, rulebaseSyncResult, caseModel.Language, defaultLanguageCode),
                                     WidgetType = this.GetQuestionType(questionDefinition),
                                     IsOptional = questionDefinition.Optional,
                                     RequiresPostProcessing = true
                                 };

            // Only widget types that need reference data get options, so text, number and date
            // questions never query the rulebase for them.
            if (uiQuestion.WidgetType.DoesRequireReferenceData())
            {
                uiQuestion.ReferenceData = this.GatherReferenceData(questionDefinition, rulebaseSyncResult, caseModel, defaultLanguageCode, uiQuestion.WidgetType);
            }

            // Runs after WidgetType is set, because the properties added depend on the widget
            // type.
            this.AddUIPropertiesForQuestion(uiQuestion, questionDefinition, rulebaseSyncResult);
            return uiQuestion;
        }
        
        /// <summary>
        /// Converts a section definition and recurses into its children. Repeating sections also
        /// get instance limits and add and remove button settings as properties.
        /// </summary>
        private HostSectionDefinition GetHostSection(SectionDefinitionModel sectionDefinition, CaseModel caseModel, string defaultLanguageCode, IRulebaseSyncResult rulebase, bool isInsideRepeater)
        {
            var uiSectionDefinition = new HostSectionDefinition
                                          {
                                              Uuid = sectionDefinition.Uuid,
                                              Icon = sectionDefinition.GetIconNameFromDefinition(),
                                              Title = this.translationService.GetDynamicTranslation(sectionDefinition.Title, rulebase, caseModel.Language, defaultLanguageCode),
                                              Preamble = this.translationService.GetDynamicTranslation(sectionDefinition.Preamble, rulebase, caseModel.Language, defaultLanguageCode),
                                              HelpText = this.translationService.GetDynamicTranslation(sectionDefinition.HelpText, rulebase, caseModel.Language, defaultLanguageCode),
                                              IsRepeating = sectionDefinition.Repeating,
                                              IsInline = sectionDefinition.InLine,
                                              ClassifierTypeUuid = sectionDefinition.ClassifierTypeUuid,
                                              ChildElements = new List<HostBaseElementDefinition>()
                                          };

            if (sectionDefinition.Repeating)
            {
                var properties = new List<IHostFormElementProperty>();

                // The minimum instance count falls back to 1 when the rulebase defines no default.
                var minInstancesValue = rulebase.GetDefaultIntPropertyValueForName(RulebasePropertyTypeName.SectionMinimumInstancesDefault) ?? 1;
                FormPropertyExtractor.AddMinInstancesProperty(sectionDefinition, properties, minInstancesValue);

                FormPropertyExtractor.AddMaxInstancesProperty(sectionDefinition, properties);

                FormPropertyExtractor.AddAddButtonIcon(sectionDefinition, properties);
                FormPropertyExtractor.AddRemoveButtonIcon(sectionDefinition, properties);                
                // The default add-button label is the "BTN_LABEL_ADD" reference model label,
                // translated into the case language and used when the section sets no label of its
                // own.
                var addButtonDefaultLabel = TranslationService.GetTranslation((rulebase as SyncResult).GetReferenceModelForCode("BTN_LABEL_ADD").Label, caseModel.Language);
                FormPropertyExtractor.AddAddButtonLabelProperty(sectionDefinition, properties, caseModel.Language, addButtonDefaultLabel);
                
                // When no property was produced, Properties is left unassigned rather than set to
                // an empty list.
                if (properties.Any())
                {
                    uiSectionDefinition.Properties = properties;
                }
            }
            
            foreach (FormElementDefinitionModel childElement in sectionDefinition.ChildDefinitions)
            {
                // The repeater flag only ever switches on as it goes down: under a repeating
                // section, every nested child is marked, even inside non-repeating subsections.
                HostBaseElementDefinition childElementForUi = this.GetHostElementForChild(
                    childElement, 
                    caseModel, 
                    defaultLanguageCode, 
                    rulebase, 
                    isInsideRepeater || sectionDefinition.Repeating);
                
                if (childElementForUi != null)
                {
                    uiSectionDefinition.ChildElements.Add(childElementForUi);
                }
                else
                {
                    Logger.Debug("Not adding child element to section: {0} - {1}", uiSectionDefinition.Uuid, childElement.Uuid);
                }
            }

            return uiSectionDefinition;
        }

        /// <summary>
        /// Lists the forms of an application form for one life. Only elements of type Form whose
        /// condition holds for this life are kept, in the application form's order.
        /// </summary>
        private IList<NavigationElementModel> CreateBaseFormNavigationForLifeAndApplication(CaseModel caseModel, int lifeIndex, ApplicationFormModel applicationFormModel, SyncResult rulebase)
        {
            List<NavigationElementModel> navigationList = new List<NavigationElementModel>();

            // The evaluator must point at this life before the conditions in the filter below are
            // evaluated.
            this.conditionEvaluator.SetCurrentRulebaseAndCase(rulebase, caseModel, lifeIndex);

            // Passed as the fallback language for titles, while the case language is the one
            // shown.
            string languageCode = rulebase.GetDefaultLanguageCode();
            foreach (ApplicationFormElementModel applicationFormElement in applicationFormModel.Elements.Where(e => e.Type == ApplicationFormElementType.Form && this.conditionEvaluator.EvaluateCondition(e.ConditionalObject)))
            {
                NavigationElementModel formNavigation = CaseModelExtensions.CreateNavigationModelForForm(applicationFormElement.FormDefinition.Uuid, rulebase, caseModel.Language, languageCode, this.translationService);
                navigationList.Add(formNavigation);
            }

            return navigationList;
        }

        /// <summary>
        /// Prebuilds the form model of every navigation entry of every life.
        /// GetFormDefinitionForLife prebuilds one form again when it is opened.
        /// </summary>
        private void PreBuildAllFormModelsForLives(CaseModel caseModel, SyncResult rulebase)
        {
            if (caseModel.NavigationModels == null)
            {
                return;
            }

            // BUILD ALL FORM MODELS
            foreach (LifeNavigationModel lifeNavigationModel in caseModel.NavigationModels)
            {
                foreach (NavigationElementModel navigationElementModel in lifeNavigationModel.NavigationModel.NavigationList)
                {
                    // Each navigation entry's uuid is a form definition uuid; the entry's index is
                    // handed on with it.
                    FormDefinitionModel formDefinition = rulebase.GetFormDefinitionByUuid(navigationElementModel.Uuid);
                    this.conditionBuilder.PrebuildFormModelForFormDefinition(
                        formDefinition,
                        navigationElementModel.Uuid,
                        navigationElementModel.Index,
                        caseModel,
                        lifeNavigationModel.LifeIndex,
                        rulebase,
                        this.conditionEvaluator);
                }
            }
        }

        /// <summary>
        /// Chooses where a question's options come from: a dictionary matched by classifier type,
        /// the lives of the case for the life-selection attribute, or the reference model of the
        /// question's attribute.
        /// </summary>
        private IList<HostReferenceDataDefinition> GatherReferenceData(QuestionDefinitionModel childElement, IRulebaseSyncResult rulebaseSyncResult, CaseModel caseModel, string defaultLanguage, HostQuestionDefinitionType widgetType)
        {
            SyncResult syncResult = (SyncResult)rulebaseSyncResult;

            // Null when the question's attribute uuid is not in the root data model, which is the
            // case for the life-selection attribute.
            AttributeDefinitionModel attributeDefinition = syncResult.GetRootDataModel().GetDataModelAttributeByUuid(childElement.AttributeDefinitionUuid);

            if (widgetType == HostQuestionDefinitionType.Dictionary)
            {
                // The dictionary matches on a case-insensitive classifier uuid; a missing
                // dictionary list gives null, and duplicate matches throw.
                var dictionary = syncResult.Dictionary?.SingleOrDefault(d => d.ClassifierTypeUuid.EqualsInsensitive(attributeDefinition.ReferenceDataType.Uuid));

                if (dictionary == null)
                {
                    return null; // no values in it
                }

                // The question's subset uuids limit which phrases are returned.
                return RulebaseExtensions.GetPhraseListForAttribute(dictionary, syncResult, caseModel.Language, defaultLanguage, childElement.GetUuidListFromSubset());
            }

            // Each option's uuid is the life's repeat index as text, so a life at index 2 gives
            // the option "2", titled with that life's full name.
            if (attributeDefinition == null && childElement.AttributeDefinitionUuid.EqualsInsensitive("LIFE_SELECTION_ATTRIBUTE"))
            {
                // CUSTOM CASE WHERE USER CAN SELECT A LIFE
                var referenceData = new List<HostReferenceDataDefinition>();
                // A case with no "life" container gets an empty option list, not null.
                var lifeContainer = caseModel.DataModel.GetEntityWithName("life") as DataEntityContainer;
                if (lifeContainer != null)
                {
                    foreach (DataEntity lifeEntity in lifeContainer.RepeatingInstances)
                    {
                        var lifeSelectionReference = new HostReferenceDataDefinition
                                                         {
                                                             Uuid = lifeEntity.RepeatableIndex.Value.ToString(),
                                                             Title = lifeEntity.GetFullnameForLife()
                                                         };

                        referenceData.Add(lifeSelectionReference);
                    }
                }

                return referenceData;
            }

            // True only for the IconButtons widget type; all other widgets pass false.
            bool isMultiselect = widgetType == HostQuestionDefinitionType.IconButtons;
            
            return RulebaseExtensions.GetReferenceListForUuid(
                syncResult.GetReferenceModelForAttribute(attributeDefinition), 
                caseModel.Language, 
                defaultLanguage, 
                childElement.ReferenceDataSubset,
                isMultiselect);
        }

        /// <summary>
        /// Maps a question's data type to the host widget type. Options and reference-data variants
        /// of a widget collapse into one type, and any unlisted data type falls back to Text.
        /// </summary>
        private HostQuestionDefinitionType GetQuestionType(QuestionDefinitionModel childElement)
        {
            switch (childElement.DataType)
            {
                case FormElementDataType.IntegerAlignHorizontal:
                    return HostQuestionDefinitionType.IntegerHorizontal;                                           
                case FormElementDataType.IntegerAlignVertical:
                    return HostQuestionDefinitionType.IntegerVertical;                                                           
                case FormElementDataType.Integer:
                    return HostQuestionDefinitionType.Integer;
                case FormElementDataType.MultilineText:
                    return HostQuestionDefinitionType.TextMultiline;                                                                                                                                    
                case FormElementDataType.String:
                    return HostQuestionDefinitionType.Text;
                case FormElementDataType.Decimal:
                    return HostQuestionDefinitionType.Float;
                case FormElementDataType.Date:
                    return HostQuestionDefinitionType.Date;
                case FormElementDataType.PartialDate:
                    return HostQuestionDefinitionType.DatePartial;
                case FormElementDataType.LabelAnswerButton:
                    return HostQuestionDefinitionType.LabelButtons;
                case FormElementDataType.LabelAnswerMultipleButton:
                    return HostQuestionDefinitionType.LabelButtonsMultiple;                
                case FormElementDataType.MultiSelectOptions:
                case FormElementDataType.MultiSelectReferenceData:
                    return HostQuestionDefinitionType.PickListMultiple;
                case FormElementDataType.IconAnswerButton:
                    return HostQuestionDefinitionType.IconButtons;
                case FormElementDataType.IconAnswerMultipleButton:
                    return HostQuestionDefinitionType.IconButtonsMultiple;
                case FormElementDataType.Dictionary:
                    return HostQuestionDefinitionType.Dictionary;
                case FormElementDataType.DropdownOptions:
                case FormElementDataType.DropdownReferenceData:
                    return HostQuestionDefinitionType.Dropdown;
                case FormElementDataType.SelectOptions:
                case FormElementDataType.SelectReferenceData:
                    return HostQuestionDefinitionType.PickListSingle;
                default:
                    return HostQuestionDefinitionType.Text;
            }
        }

        /// <summary>
        /// Builds the widget properties of a question. Every question may get a max length, and the
        /// rest depends on the widget type. Rulebase defaults are read for focus, step, height,
        /// date and format settings.
        /// </summary>
        private void AddUIPropertiesForQuestion(
            HostQuestionDefinition hostQuestion, QuestionDefinitionModel questionDefinition, IRulebaseSyncResult syncResult)
        {
            List<IHostFormElementProperty> properties = new List<IHostFormElementProperty>();

            // Checked for every widget type; no property is added when neither the question nor
            // the rulebase default yields a length.
            int? maxLength = questionDefinition.GetMaxLengthWithDefaultForQuestion((SyncResult)syncResult, this.dataLocator);
            if (maxLength != null)
            {
                FormPropertyExtractor.AddMaxLengthProperty(questionDefinition, properties, maxLength);
            }

            // Widget types without a case here keep only the max-length property, if any.
            switch (hostQuestion.WidgetType)
            {
                case HostQuestionDefinitionType.Float:
                    int? precision = questionDefinition.GetPrecisionWithDefaultForQuestion((SyncResult)syncResult, this.dataLocator);
                    if (precision != null)
                    {
                        FormPropertyExtractor.AddPrecisionProperty(questionDefinition, properties, precision);
                    }

                    // The decimal symbol comes from the rulebase default only; the question's own
                    // value is not read here.
                    string decimalSymbol = syncResult.GetDefaultStringPropertyValueForName(RulebasePropertyTypeName.DecimalSymbol);

                    FormPropertyExtractor.AddDecimalSymbolProperty(questionDefinition, properties, decimalSymbol);
                    break;

                case HostQuestionDefinitionType.IntegerVertical:
                case HostQuestionDefinitionType.IntegerHorizontal:
                    // Vertical and horizontal integer widgets read separate rulebase defaults for
                    // initial focus and step.
                    RulebasePropertyTypeName initialFocusProperty = hostQuestion.WidgetType == HostQuestionDefinitionType.IntegerVertical
                        ? RulebasePropertyTypeName.IntegerVerticalInitialFocus
                        : RulebasePropertyTypeName.IntegerHorizontalInitialFocus;
                    int? initialFocus = syncResult.GetDefaultIntPropertyValueForName(initialFocusProperty);
                    FormPropertyExtractor.AddInitialFocusIntProperty(questionDefinition, properties, initialFocus);

                    // Min and max go through the data locator, so limits can be resolved from case
                    // data for the current life.
                    FormPropertyExtractor.AddMinProperty(questionDefinition, properties, this.dataLocator);

                    FormPropertyExtractor.AddMaxProperty(questionDefinition, properties, this.dataLocator);

                    RulebasePropertyTypeName stepProperty = hostQuestion.WidgetType == HostQuestionDefinitionType.IntegerVertical
                                                                ? RulebasePropertyTypeName.IntegerVerticalStep
                                                                : RulebasePropertyTypeName.IntegerHorizontalStep;
                    int? step = syncResult.GetDefaultIntPropertyValueForName(stepProperty);
                    FormPropertyExtractor.AddStepProperty(questionDefinition, properties, step);

                    break;

                case HostQuestionDefinitionType.Dropdown:
                case HostQuestionDefinitionType.Dictionary:
                    FormPropertyExtractor.AddInitialFocusRefProperty(questionDefinition, properties);

                    RulebasePropertyTypeName heightProperty = hostQuestion.WidgetType == HostQuestionDefinitionType.Dictionary ? RulebasePropertyTypeName.DictionaryHeight : RulebasePropertyTypeName.DropdownHeight;
                    // The list height falls back to 5 when the rulebase defines no default.
                    int height = syncResult.GetDefaultIntPropertyValueForName(heightProperty) ?? 5;
                    FormPropertyExtractor.AddHeightProperty(questionDefinition, properties, height);
                    break;

                case HostQuestionDefinitionType.Date:
                case HostQuestionDefinitionType.DatePartial:

                    // Only full dates get an initial focus; partial dates share the min, max and
                    // format handling below.
                    if (hostQuestion.WidgetType == HostQuestionDefinitionType.Date)
                    {
                        int? resultDateOffsetValue = syncResult.GetDefaultIntPropertyValueForName(RulebasePropertyTypeName.DateInitialDateOffset);
                        string resultDateOffsetUnit = syncResult.GetDefaultStringPropertyValueForName(RulebasePropertyTypeName.DateInitialDateUnit);

                        DateTime? dateTimeToUse = null;
                        // The focus date needs both an offset value and a unit; if either is
                        // missing, null is passed.
                        if (resultDateOffsetValue != null && !string.IsNullOrEmpty(resultDateOffsetUnit))
                        {
                            // The offset is applied to the local current time when the form is
                            // built.
                            dateTimeToUse = DateUtils.GetDateForUnitsAndOffset(DateTime.Now, resultDateOffsetUnit, resultDateOffsetValue.Value);
                        }

                        FormPropertyExtractor.AddInitialFocusDateProperty(questionDefinition, properties, dateTimeToUse);
                    }

                    FormPropertyExtractor.AddMinDateProperty(questionDefinition, properties, this.dataLocator);

                    FormPropertyExtractor.AddMaxDateProperty(questionDefinition, properties, this.dataLocator);

                    // Full and partial dates read separate default input formats.
                    RulebasePropertyTypeName propertyName = hostQuestion.WidgetType == HostQuestionDefinitionType.Date
                        ? RulebasePropertyTypeName.DateDefaultInputFormat
                        : RulebasePropertyTypeName.PartialDateDefaultInputFormat;

                    string defaultFormatValue = syncResult.GetDefaultStringPropertyValueForName(propertyName);
                    FormPropertyExtractor.AddInputFormatProperty(questionDefinition, properties, defaultFormatValue);
                    
                    break;

                case HostQuestionDefinitionType.PickListMultiple:
                case HostQuestionDefinitionType.LabelButtonsMultiple:
                case HostQuestionDefinitionType.IconButtonsMultiple:
                    FormPropertyExtractor.AddNoValueItemProperty(questionDefinition, properties);
                    break;
                
                case HostQuestionDefinitionType.TextMultiline:
                    bool? autoExpandableValue = syncResult.GetDefaultBoolPropertyValueForName(RulebasePropertyTypeName.MultilineTextAutoExpand);
                    FormPropertyExtractor.AddAutoExpandableValueItemProperty(questionDefinition, properties, autoExpandableValue);
                    break;
            }

            // Always set, even to an empty list, unlike section properties, which stay unassigned
            // when empty.
            hostQuestion.Properties = properties;
        }
    }
}
