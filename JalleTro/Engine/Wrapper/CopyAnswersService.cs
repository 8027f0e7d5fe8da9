/*
 * Copies answers from a source case into a target case, for one life or for every life the two
 * cases share by external id. GetValidatedParameters checks the cases and builds a
 * CopyAnswersContextModel that every later step shares; it holds the counters, the error list and
 * the delegates that register validators, process answers and save. For each pair of lives, the
 * base forms are matched by Uuid and the visible drilldowns by Uuid, activation question and
 * title. Each visible target question is then looked up in the source through the target's
 * locator, checked for rulebase differences, and sent to ProcessQuestionFunc. Afterwards form
 * progress is recomputed and the target case is saved.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common.Core.Logging;
using JalleTro.Engine.Interface;
using JalleTro.Exceptions;
using Newtonsoft.Json;

namespace JalleTro.Engine.Wrapper
{
	public class CopyAnswersService : ICopyAnswersService
	{
		private static readonly ILogger Logger = LogManager.GetLogger<CopyAnswersService>();

		/// <summary>
		/// Used only by AreEqualTexts for dynamic texts; reference labels in HasReferenceChanges go
		/// through the static TranslationService instead.
		/// </summary>
		private readonly ITranslationService translationService;

		public CopyAnswersService(ITranslationService translationService)
		{
			this.translationService = translationService;
		}

		/// <summary>
		/// One context serves all lives, so question counts and Errors are totals across lives. A
		/// target life with no source life of the same external id is counted but skipped. For
		/// example, 3 target lives with 2 found in the source give TotalLifeCount 3 and
		/// TransferredLifeCount 2.
		/// </summary>
		public UpdateBootstrapModel CopyAnswersForAllLives(ICaseContext caseContext, string sourceCaseId, string targetCaseId, Action<int, CopyAnswersContextModel> registerCallbackAction)
		{
			var copyContext = this.GetValidatedParameters(caseContext, sourceCaseId, targetCaseId, null, forAllLives: true);
			var result = new UpdateBootstrapModel();
			var targetLives = copyContext.TargetCaseModel.DataModel.GetLives();

			foreach (var targetLife in targetLives)
			{
				result.TotalLifeCount++;

				var targetLifeCaseExternalId =
					copyContext.TargetCaseModel.GetExternalIdForLife(targetLife.RepeatableIndex.Value);

				// A target life without an external id aborts the whole run with an exception,
				// even if earlier lives were already processed.
				if (string.IsNullOrEmpty(targetLifeCaseExternalId))
				{
					throw new MagnumCopyCaseException("001", "Life entity doesn't have external attribute");
				}

				var sourceLifeEntity = this.GetLifeForExternalId(copyContext.SourceCaseModel, targetLifeCaseExternalId);
				if (sourceLifeEntity != null)
				{
					result.TransferredLifeCount++;
					// The callback runs before the context's life indexes are updated. The target
					// index is passed as an argument because at this point the context still holds
					// the previous life's values, or the defaults on the first life.
					registerCallbackAction(targetLife.RepeatableIndex.Value, copyContext);
					copyContext.SourceLifeIndex = sourceLifeEntity.RepeatableIndex.Value;
					copyContext.TargetLifeIndex = targetLife.RepeatableIndex.Value;
					// Overwritten for each life so that errors recorded in ProcessQuestion carry
					// the current life's id.
					copyContext.LifeExternalId = targetLifeCaseExternalId;

					// Single requires exactly one form model per life index in each case; zero or
					// several throw.
					var targetFormModel = copyContext.TargetCaseModel.FormModels.Single(f => f.LifeIndex == copyContext.TargetLifeIndex);
					var sourceFormModel = copyContext.SourceCaseModel.FormModels.Single(f => f.LifeIndex == copyContext.SourceLifeIndex);
					this.CopyFormAnswersForLife(targetFormModel, sourceFormModel, copyContext);
				}
			}

			result.TransferredQuestionCount = copyContext.TransferredQuestionCount;
			result.TotalQuestionCount = copyContext.TotalQuestionCount;
			result.InvalidQuestionCount = copyContext.InvalidQuestionCount;
			result.Errors = copyContext.Errors;

			// The case is saved once, after every life; saves per form have already happened
			// through SaveFormAction.
			copyContext.SaveCaseAction(copyContext.TargetCaseModel);
			return result;
		}

		/// <summary>
		/// GetValidatedParameters resolves both life indexes from lifeExternalId before the
		/// callback runs. The returned model is new and carries only the counts and errors, not the
		/// case models or the delegates.
		/// </summary>
		public CopyAnswersModel CopyAnswers(ICaseContext caseContext, string sourceCaseId, string targetCaseId, string lifeExternalId, Action<int, CopyAnswersContextModel> registerCallbackAction)
		{
			var copyAnswersModel = this.GetValidatedParameters(caseContext, sourceCaseId, targetCaseId, lifeExternalId);

			registerCallbackAction(copyAnswersModel.TargetLifeIndex, copyAnswersModel);

			var targetFormModel = copyAnswersModel.TargetCaseModel.FormModels.Single(f => f.LifeIndex == copyAnswersModel.TargetLifeIndex);
			var sourceFormModel = copyAnswersModel.SourceCaseModel.FormModels.Single(f => f.LifeIndex == copyAnswersModel.SourceLifeIndex);

			this.CopyFormAnswersForLife(targetFormModel, sourceFormModel, copyAnswersModel);
			copyAnswersModel.SaveCaseAction(copyAnswersModel.TargetCaseModel);

			return new CopyAnswersModel()
			{
				TransferredQuestionCount = copyAnswersModel.TransferredQuestionCount,
				InvalidQuestionCount = copyAnswersModel.InvalidQuestionCount,
				TotalQuestionCount = copyAnswersModel.TotalQuestionCount,
				Errors = copyAnswersModel.Errors
			};
		}

		/// <summary>
		/// Works in two passes. Visible base forms are matched to source navigation elements by
		/// Uuid alone. Drilldowns can repeat, so each target drilldown takes the first unused
		/// source drilldown with the same Uuid, activation question and disclosed title, pairing
		/// them in order. Progress is updated only after both passes, so it reflects drilldown
		/// answers too.
		/// </summary>
		private void CopyFormAnswersForLife(FormNavigationModel targetFormModel, FormNavigationModel sourceFormModel, CopyAnswersContextModel copyAnswersModel)
		{
			for (var index = 0; index < this.GetFormModels(targetFormModel, NavigationElementModelType.Base).Count; index++)
			{
				var targetForm = this.GetFormModels(targetFormModel, NavigationElementModelType.Base)[index];
				// The search runs over all source navigation elements whatever their type or
				// visibility. Two source elements with the target's Uuid make SingleOrDefault
				// throw; no match leaves sourceForm null, and ProcessForm skips it.
				var sourceForm = sourceFormModel.FormElementNavigation.SingleOrDefault(f => string.Equals(f.Uuid, targetForm.Uuid));

				this.ProcessForm(sourceForm, targetForm, null, copyAnswersModel);
			}

			var sourceDrilldowns = this.GetFormModels(sourceFormModel, NavigationElementModelType.Drilldown).OfType<FormNavigationElementDrilldownModel>();
			// Consumed source drilldowns are tracked so that identical ones pair one to one. Given
			// two target and two source instances of the same drilldown, the first target takes
			// the first source and the second takes the second.
			var processedSourceList = new List<FormNavigationElementDrilldownModel>();

			for (int index = 0; index < this.GetFormModels(targetFormModel, NavigationElementModelType.Drilldown).Count; index++)
			{
				var targetDDF = this.GetFormModels(targetFormModel, NavigationElementModelType.Drilldown)[index] as FormNavigationElementDrilldownModel;
				var sourceDDF = sourceDrilldowns
				.FirstOrDefault(f =>
					string.Equals(f.Uuid, targetDDF.Uuid) &&
					string.Equals(f.ActivationQuestionSource, targetDDF.ActivationQuestionSource) &&
					string.Equals(f.DisclosedTitle, targetDDF.DisclosedTitle) &&
					!processedSourceList.Contains(f)
				);

				if (sourceDDF != null)
				{
					// The drilldown index scopes validator registration to this instance; base
					// forms pass null.
					this.ProcessForm(sourceDDF, targetDDF, targetDDF.DrilldownIndex, copyAnswersModel);
                    processedSourceList.Add(sourceDDF);
				}
			}

			foreach (var formModel in this.GetFormModels(targetFormModel, NavigationElementModelType.Base))
			{
				// TargetRulebase is cast to SyncResult here, as in
				// CompareQuestionsFromDifferentRulebases.
				FormProgressCalculator.UpdateNavigationProgressForFormModel(formModel, copyAnswersModel.TargetCaseModel, copyAnswersModel.TargetLifeIndex, copyAnswersModel.TargetRulebase as SyncResult);
			}
		}

		/// <summary>
		/// The checks run in a fixed order: blank ids, identical ids (compared ignoring case, so
		/// "ABC" and "abc" are rejected), language, and then rulebase name. Rulebase versions may
		/// differ; only the names must match, and version differences are handled per question
		/// later.
		/// </summary>
		private CopyAnswersContextModel GetValidatedParameters(
			ICaseContext caseContext,
			string sourceCaseId,
			string targetCaseId,
			string lifeExternalId,
			bool forAllLives = false)
		{
			if (string.IsNullOrWhiteSpace(sourceCaseId) || string.IsNullOrWhiteSpace(targetCaseId))
			{
				throw new EmptyCaseIdException();
			}

			if (string.Equals(sourceCaseId, targetCaseId, StringComparison.OrdinalIgnoreCase))
			{
				throw new MagnumCopyCaseException("003", $"Source and target case id should be different: '{sourceCaseId}'");
			}

			var sourceCaseModel = caseContext.GetCase(sourceCaseId);
			var targetCaseModel = caseContext.GetCase(targetCaseId);
			if (!string.Equals(sourceCaseModel.Language, targetCaseModel.Language, StringComparison.OrdinalIgnoreCase))
			{
				throw new MagnumCopyCaseException("004", $"Languages are different for source and target case: '{sourceCaseModel.Language}', '{targetCaseModel.Language}'");
			}

			var sourceRulebase = caseContext.GetRulebase(sourceCaseModel.RulebaseVersion, sourceCaseModel.RulebaseUuid);
			var targetRulebase = caseContext.GetRulebase(targetCaseModel.RulebaseVersion, targetCaseModel.RulebaseUuid);
			if (!string.Equals(sourceRulebase.RulebaseName, targetRulebase.RulebaseName, StringComparison.OrdinalIgnoreCase))
			{
				throw new MagnumCopyCaseException("002", $"Rulebase names are different for source and target case: '{sourceRulebase.RulebaseName}', '{targetRulebase.RulebaseName}'");
			}

			var copyContext = new CopyAnswersContextModel()
			{
				SourceCaseModel = sourceCaseModel,
				TargetCaseModel = targetCaseModel,
				SourceRulebase = sourceRulebase,
				TargetRulebase = targetRulebase,
				LifeExternalId = lifeExternalId
			};

			if (forAllLives)
			{
				// validations will be performed for each life separately
				return copyContext;
			}

			// Both lookups run before either null check. GetLifeForExternalId itself throws when
			// the case's first life has no external attribute name.
			var sourceLifeEntity = this.GetLifeForExternalId(sourceCaseModel, lifeExternalId);
			var targetLifeEntity = this.GetLifeForExternalId(targetCaseModel, lifeExternalId);

			if (sourceLifeEntity == null)
			{
				throw new MagnumCopyCaseException("001", $"Life with external id '{lifeExternalId}' not found on source case '{sourceCaseId}'");
			}

			if (targetLifeEntity == null)
			{
				throw new MagnumCopyCaseException("001", $"Life with external id '{lifeExternalId}' not found on target case '{targetCaseId}'");
			}

			copyContext.SourceLifeIndex = sourceLifeEntity.RepeatableIndex.Value;
			copyContext.TargetLifeIndex = targetLifeEntity.RepeatableIndex.Value;

			return copyContext;
		}

		private IList<FormNavigationElementModel> GetFormModels(FormNavigationModel formModel, NavigationElementModelType type)
		{
			// Returns a new filtered list on every call, keeping only visible elements of the
			// requested type.
			return formModel.FormElementNavigation.Where(f => f.Type == type && f.IsVisible).ToList();
		}

		/// <summary>
		/// A missing form on either side is skipped silently and adds nothing to the counts.
		/// Validators are registered before the answers are copied, and the form is saved only
		/// after all its elements are processed.
		/// </summary>
		private void ProcessForm(
			FormNavigationElementModel sourceForm,
			FormNavigationElementModel targetForm,
			int? targetFormIndex,
			CopyAnswersContextModel copyAnswersModel)
		{
			if (targetForm == null || sourceForm == null)
			{
				return;
			}

			copyAnswersModel.RegisterValidatorsAction(targetForm.Uuid, targetFormIndex);
			this.ProcessFormElementsRecursive(targetForm.FormElements, sourceForm, targetForm, copyAnswersModel);
			copyAnswersModel.SaveFormAction(targetForm);
		}

		/// <summary>
		/// Callers pass the target form's elements, so the walk follows the target tree; each
		/// target element is then looked up in the source. Sections recurse with the same source
		/// context; repeating containers change it.
		/// </summary>
		private void ProcessFormElementsRecursive(IList<FormElementBase> sourceElements, FormNavigationElementModel sourceForm, FormNavigationElementModel targetForm, CopyAnswersContextModel copyAnswersModel, FormElementBase sourceContext = null)
		{
			foreach (FormElementBase item in sourceElements)
			{
				// do nothing for invisible pages or sections
				if (!item.IsVisible)
				{
					continue;
				}

				if (item is FormElementQuestion question)
				{
					this.ProcessQuestion(question, sourceForm, targetForm, copyAnswersModel, sourceContext);
				}

				if (item is FormElementSection section)
				{
					this.ProcessFormElementsRecursive(section.ChildElements, sourceForm, targetForm, copyAnswersModel, sourceContext);
				}

				if (item is FormElementRepeatingContainer repeatingSection)
				{
					this.ProcessRepeatingSection(repeatingSection, sourceForm, targetForm, copyAnswersModel, sourceContext);
				}
			}
		}

		private void ProcessRepeatingSection(
			FormElementRepeatingContainer formElementRepeatingContainer,
			FormNavigationElementModel sourceForm,
			FormNavigationElementModel targetForm,
			CopyAnswersContextModel copyAnswersModel,
			FormElementBase sourceContext)
		{
			// The locator comes from the target container and is mapped to the source through
			// GetSourceElementForLocator.
			var repeatingContainerLocator = FormModelLocatorResolver.BuildLocatorForFormElement(formElementRepeatingContainer, targetForm);
			var sourceOfRepeatingContainer = this.GetSourceElementForLocator(sourceForm, repeatingContainerLocator, sourceContext) as FormElementRepeatingContainer;
			if (sourceOfRepeatingContainer == null)
			{
				return;
			}

			// adding or removing excess instances from the container, if the count differs from the source
			var difference = sourceOfRepeatingContainer.RepeatingInstances.Count - formElementRepeatingContainer.RepeatingInstances.Count;
			var addingInstance = difference > 0;
			var instanceChangeReason = addingInstance ? "ADD" : "REMOVE";
			for (var i = 0; i < Math.Abs(difference); i++)
			{
				var locatorForChange = addingInstance
					? $"{repeatingContainerLocator}"
					: $"{repeatingContainerLocator}[{formElementRepeatingContainer.RepeatingInstances[sourceOfRepeatingContainer.RepeatingInstances.Count + i].RepeatingIndex}]";
				// The instance change goes through the same answer channel, with the reason as the
				// answer. Its result is ignored, so a failure is only logged.
				ProcessAnswerForCopy(locatorForChange, instanceChangeReason, targetForm, copyAnswersModel);
			}

			// processing the children for each pair of repeating section with the same index
			var instanceCount = Math.Min(formElementRepeatingContainer.RepeatingInstances.Count, sourceOfRepeatingContainer.RepeatingInstances.Count);
			for (var i = 0; i < instanceCount; i++)
			{
				var targetInstance = formElementRepeatingContainer.RepeatingInstances[i];
				var sourceInstance = sourceOfRepeatingContainer.RepeatingInstances[i];
				// When both instances carry the same repeat index and no outer source context is
				// set, the child locators built from the target already address the source, so no
				// source context is passed; otherwise GetSourceElementForLocator rewrites the
				// indexes from the source instance.
				var sourceInstance2 = sourceContext == null && sourceInstance?.RepeatingIndex == targetInstance?.RepeatingIndex ? null : sourceInstance;
				this.ProcessFormElementsRecursive(targetInstance.ChildElements, sourceForm, targetForm, copyAnswersModel, sourceInstance2);
			}
		}

		/// <summary>
		/// A question counts as transferred when no error reason is set. A source answer that is
		/// empty or has an error is not sent, and without another reason it still counts as
		/// transferred. Every other outcome adds a CopyAnswerError and increments
		/// InvalidQuestionCount.
		/// </summary>
		private void ProcessQuestion(
			FormElementQuestion targetElementQuestion,
			FormNavigationElementModel sourceForm,
			FormNavigationElementModel targetForm,
			CopyAnswersContextModel copyAnswersModel,
			FormElementBase sourceContext)
		{
			copyAnswersModel.TotalQuestionCount++;

			var error = new CopyAnswerError();
			var targetLocator = FormModelLocatorResolver.BuildLocatorForFormElement(targetElementQuestion, targetForm);
			var sourceElementQuestion = this.GetSourceElementForLocator(sourceForm, targetLocator, sourceContext) as FormElementQuestion;

			if (sourceElementQuestion == null)
			{
				error.Reason = CopyAnswerErrorType.NotFoundInSource;
			}
			else if (copyAnswersModel.HasRulebaseChanges())
			{
				// Rulebase comparison happens only when the context reports changes. The source
				// answer is passed along for the dictionary phrase check.
				error.Reason = this.CompareQuestionsFromDifferentRulebases(sourceForm.Uuid, targetElementQuestion.Uuid, copyAnswersModel, sourceElementQuestion?.Answer);
			}

			var answerIsValid = sourceElementQuestion != null && !sourceElementQuestion.HasError && !string.IsNullOrEmpty(sourceElementQuestion.Answer);

			if (error.Reason == CopyAnswerErrorType.None && answerIsValid)
			{
				var processResult = ProcessAnswerForCopy(targetLocator, sourceElementQuestion.Answer, targetForm, copyAnswersModel);

				// A null result means ProcessQuestionFunc threw and ProcessAnswerForCopy logged
				// the exception.
				if (processResult == null || processResult.HasError)
				{
					error.Reason = CopyAnswerErrorType.ValidationFailed;
				}
			}

			if (error.Reason == CopyAnswerErrorType.None)
			{
				copyAnswersModel.TransferredQuestionCount++;
			}
			else
			{
				copyAnswersModel.InvalidQuestionCount++;
				error.ExternalLifeId = copyAnswersModel.LifeExternalId;
				error.NavigationLocator = targetForm.BuildNavigationLocator();
				error.QuestionLocator = targetLocator;
				error.Answer = sourceElementQuestion?.Answer;
				copyAnswersModel.Errors.Add(error);
			}
		}

		/// <summary>
		/// The navigation locator is the form Uuid, or for a drilldown the Uuid with its index, for
		/// example "abc[2]". The single question model is serialized as a one-element JSON array.
		/// ProcessQuestionFunc receives the bare form Uuid, and any exception it throws is logged
		/// and turned into a null result.
		/// </summary>
		private static ProcessQuestionModel ProcessAnswerForCopy(string targetLocator, string targetAnswer, FormNavigationElementModel targetForm, CopyAnswersContextModel copyAnswersModel)
		{
			var navLocator = targetForm.Uuid;

			// if the target form is a drilldown Index is needed
			if (targetForm is FormNavigationElementDrilldownModel drilldownModel)
			{
				navLocator = $"{drilldownModel.Uuid}[{drilldownModel.DrilldownIndex}]";
			}

			var processQuestionModel = new ProcessQuestionModel()
			{
				Locator = targetLocator,
				Answer = targetAnswer,
				NavigationLocator = navLocator
			};
			var processQuestionModels = JsonConvert.SerializeObject(new List<ProcessQuestionModel> { processQuestionModel });
			try
			{
				return copyAnswersModel.ProcessQuestionFunc(processQuestionModels, targetForm.Uuid);
			}
			catch (Exception e)
			{
				Logger.Error("Failed to migrate answer with locator '" + targetLocator + "'", e);
			}

			return null;
		}

		private FormElementBase GetSourceElementForLocator(
			FormNavigationElementModel sourceForm,
			string targetLocator,
			FormElementBase sourceContext)
		{
			// Splitting on both brackets leaves indexes at the odd positions: "A[2].B[5].C"
			// becomes "A", "2", ".B", "5", ".C". More than two parts means the locator holds at
			// least one index.
			var locatorRepeatingParts = targetLocator.Split('[', ']');
			if (sourceContext != null && locatorRepeatingParts.Count() > 2)
			{
				// In the same way it is built for the target may work for the source that is in repeating
				var repeatIndexes = LocatorUtils.GetListOfRepeatingIndexesFromLocator(FormModelLocatorResolver.BuildLocatorForFormElement(sourceContext, sourceForm));
				var destinationLocatorParts = string.Empty;

				for (var i = 0; i < locatorRepeatingParts.Count(); i++)
				{
					var locatorPart = locatorRepeatingParts[i];
					var isIndexNeeded = i % 2 != 0;

					// if we may need to add back the repeat indexes
					if (isIndexNeeded && repeatIndexes.Any())
					{
						locatorPart = "[" + repeatIndexes[0].ToString() + "]";
						repeatIndexes.RemoveAt(0);
					}
					else if (isIndexNeeded)
					{
						locatorPart = "[" + locatorPart + "]";
					}

					destinationLocatorParts += locatorPart;
				}

				targetLocator = destinationLocatorParts.Trim();
			}

			var element = FormModelLocatorResolver.GetElementForLocator(sourceForm, targetLocator, false, null);

			// An element is returned only when it exists, is visible itself, and its locator is
			// visible; otherwise the question or container is treated as absent from the source.
			if (element != null && element.IsVisible && FormModelLocatorResolver.GetElementVisibilityForLocator(sourceForm, targetLocator))
			{
				return element;
			}

			return null;
		}

		/// <summary>
		/// The external attribute name is taken from the first life and applied to every life. A
		/// case with no lives throws here. Attribute names and values are compared ignoring case,
		/// and SingleOrDefault throws if two lives share the external id.
		/// </summary>
		private DataEntity GetLifeForExternalId(CaseModel caseModel, string lifeExternalId)
		{
			var externalAttributeName = caseModel.DataModel.GetLives().FirstOrDefault()?.ExternalAttributeName;

			if (string.IsNullOrEmpty(externalAttributeName))
			{
				throw new MagnumCopyCaseException("001", "Life entity doesn't have external attribute");
			}

			return caseModel.DataModel.GetLives()
				.SingleOrDefault(l =>
					l.Attributes.Any(a =>
						string.Equals(a.Name, externalAttributeName, StringComparison.OrdinalIgnoreCase)
						&& string.Equals(a.Value.ToString(), lifeExternalId, StringComparison.OrdinalIgnoreCase)));
		}

		/// <summary>
		/// Checks run in order and the first difference found is returned: missing definition, data
		/// type, attribute type, reference data, dictionary phrase, and finally the four texts. The
		/// form Uuid comes from the source navigation element, which matches the target's because
		/// forms are paired by Uuid.
		/// </summary>
		private CopyAnswerErrorType CompareQuestionsFromDifferentRulebases(string formUuid, string questionUuid, CopyAnswersContextModel copyAnswersModel, string answer)
		{
			var sourceRulebase = copyAnswersModel.SourceRulebase as SyncResult;
			var targetRulebase = copyAnswersModel.TargetRulebase as SyncResult;

			var sourceQuestion = sourceRulebase.GetFormDefinitionByUuid(formUuid)?.MainSection?.GetDefinitionByUuid(questionUuid) as QuestionDefinitionModel;
			var targetQuestion = targetRulebase.GetFormDefinitionByUuid(formUuid)?.MainSection?.GetDefinitionByUuid(questionUuid) as QuestionDefinitionModel;

			if (sourceQuestion == null || targetQuestion == null)
			{
				return CopyAnswerErrorType.NotFoundInSource;
			}

			if (sourceQuestion.DataType != targetQuestion.DataType)
			{
				return CopyAnswerErrorType.WidgetTypeChanged;
			}

			var sourceAttribute = sourceRulebase.GetAttributeByUuid(sourceQuestion.AttributeDefinitionUuid);
			var targetAttribute = targetRulebase.GetAttributeByUuid(targetQuestion.AttributeDefinitionUuid);
			if (sourceAttribute.AttributeType != targetAttribute.AttributeType)
			{
				return CopyAnswerErrorType.AttributeDataTypeChanged;
			}

			if (this.HasReferenceChanges(sourceAttribute, targetAttribute, sourceRulebase, targetRulebase, copyAnswersModel.TargetCaseModel.Language))
			{
				return CopyAnswerErrorType.ReferenceChanged;
			}

			if (this.HasDictionaryChanges(targetQuestion, answer, copyAnswersModel.TargetCaseModel.Language, targetRulebase))
			{
				return CopyAnswerErrorType.ReferenceChanged;
			}

			if (this.AreEqualTexts(sourceQuestion.Title, targetQuestion.Title, copyAnswersModel)
				&& this.AreEqualTexts(sourceQuestion.HelpText, targetQuestion.HelpText, copyAnswersModel)
				&& this.AreEqualTexts(sourceQuestion.PreText, targetQuestion.PreText, copyAnswersModel)
				&& this.AreEqualTexts(sourceQuestion.PostText, targetQuestion.PostText, copyAnswersModel))
			{
				return CopyAnswerErrorType.None;
			}

			return CopyAnswerErrorType.QuestionTextChanged;
		}

		private bool HasDictionaryChanges(QuestionDefinitionModel targetQuestion, string answer, string language, SyncResult targetRulebase)
		{
			// The check applies only to dictionary questions with a non-empty answer.
			if (!targetQuestion.IsDictionary() || string.IsNullOrEmpty(answer))
			{
				return false;
			}

			// The answer is split on ';'. The last part must be a phrase of the target dictionary
			// in the case language, compared ignoring case. Otherwise the first part must equal
			// the entity's unrecognized reference. For "X;Y", Y must be a phrase or X must be that
			// reference; for a one-part answer "Y", both checks use "Y".
			var parsedDictionaryPhrase = answer.Split(';');
			var entityDefinition = targetRulebase.GetRootDataModel().GetEntityDefinitionByAttributeUuid(targetQuestion.AttributeDefinitionUuid);
			var phraseExists = targetRulebase
				.Dictionary
				.SingleOrDefault(d => string.Equals(d.ClassifierTypeUuid, entityDefinition.ClassifierTypeUuid))
				.GetPhraseCollectionForLanguage(targetRulebase, language, language)
				.Phrases
				.Any(p => string.Equals(p.Text, parsedDictionaryPhrase.Last(), StringComparison.OrdinalIgnoreCase));

			if (!phraseExists && !string.Equals(targetRulebase.GetUnrecognizedReferenceForEntityUuid(entityDefinition.Uuid), parsedDictionaryPhrase.First()))
			{
				return true;
			}

			return false;
		}

		private bool HasReferenceChanges(AttributeDefinitionModel sourceAttribute, AttributeDefinitionModel targetAttribute, SyncResult sourceRulebase, SyncResult targetRulebase, string language)
		{
			// Only reference attributes are compared; any other type counts as unchanged.
			if (targetAttribute.AttributeType != AttributeType.Reference)
			{
				return false;
			}

			var sourceReference = sourceRulebase.GetReferenceModelForAttribute(sourceAttribute);
			var targetReference = targetRulebase.GetReferenceModelForAttribute(targetAttribute);

			// Reference data changes when the counts differ, when a target Uuid is missing from
			// the source, or when a target label's translation matches no source label's
			// translation. Labels are matched against any source entry, not the entry with the
			// same Uuid, and the comparison is case-sensitive.
			if (sourceReference.ReferenceData.Count != targetReference.ReferenceData.Count
				|| !targetReference.ReferenceData.All(targetRef =>
					sourceReference.ReferenceData.Any(sourceRef =>
						string.Equals(sourceRef.Uuid, targetRef.Uuid)))
				|| !targetReference.ReferenceData.All(targetRef =>
					sourceReference.ReferenceData.Any(sourceRef =>
						string.Equals(TranslationService.GetTranslation(sourceRef.Label, language), TranslationService.GetTranslation(targetRef.Label, language)))))
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// Each text is translated with its own case's rulebase and language, and the results are
		/// compared ignoring case.
		/// </summary>
		private bool AreEqualTexts(TextResourceModel sourceText, TextResourceModel targetText, CopyAnswersContextModel copyAnswersModel)
		{
			var sourceValue = this.translationService.GetDynamicTranslation(sourceText, copyAnswersModel.SourceRulebase, copyAnswersModel.SourceCaseModel.Language);
			var targetValue = this.translationService.GetDynamicTranslation(targetText, copyAnswersModel.TargetRulebase, copyAnswersModel.TargetCaseModel.Language);
			return string.Equals(sourceValue, targetValue, StringComparison.OrdinalIgnoreCase);
		}
	}
}
