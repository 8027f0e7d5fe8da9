/*
 * Looks up, builds and removes per-life entries in a case model's two parallel collections:
 * NavigationModels, which holds navigation lists, and FormModels, which holds form elements. Both
 * are keyed by LifeIndex. Most lookups first pick the one container for the life with Single, so
 * an unknown or duplicated life index throws. They then filter its entries by uuid, by element
 * type and by drilldown index. CreateFormModels derives FormModels from NavigationModels, so it
 * must run before any form lookup. Removal touches both collections. Drilldown titles come from a
 * dynamic translation, a disclosed type value or a default title.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Linq;
using Common.Core;
using JalleTro.Engine.Wrapper.Property;
using JalleTro.Engine.Interface;

#endregion

#pragma warning disable 1591

namespace JalleTro.Engine.Wrapper
{
	public static class CaseModelExtensions
	{


		/// <summary>
		/// Single throws when no navigation model, or more than one, has this life index.
		/// </summary>
		public static string GetApplicationUuidForLife(this CaseModel caseModel, int lifeIndex)
		{
			return caseModel.NavigationModels.Single(f => f.LifeIndex == lifeIndex).NavigationModel.ApplicationFormUuid;
		}

		/// <summary>
		/// Returns the value of the life's attribute whose Name equals ExternalAttributeName
		/// (case-sensitive), only when that value is a string. It returns null when no name is set,
		/// no attribute matches, or the value is not a string; two attributes with that name make
		/// SingleOrDefault throw.
		/// </summary>
		public static string GetExternalIdForLife(this CaseModel caseModel, int lifeIndex)
		{
			var lifeEntity = caseModel.DataModel.GetLife(lifeIndex);

			if (!string.IsNullOrEmpty(lifeEntity.ExternalAttributeName))
			{
				var attribute = lifeEntity.Attributes.SingleOrDefault(
					attr =>
						string.Equals(lifeEntity.ExternalAttributeName, attr.Name));
				return attribute?.Value as string;
			}

			return null;
		}

		/// <summary>
		/// 	Update the disclosed title of a drilldown form
		/// </summary>
		/// <param name="ddfForm">Drilldown form whose title is updated</param>
		/// <param name="entity">Entity</param>
		/// <param name="formDefinition">Definition of the form</param>
		/// <param name="rulebase">Rulebase used for dynamic translations</param>
		/// <param name="language">Language</param>
		/// <param name="defaultLanguage">Default language</param>
		/// <param name="translationService">Translation service used for text retrieval</param>
		/// <param name="defaultTitle">If no disclosed type value applies, this title is used instead of the form definition's title</param>
		public static void UpdateDrilldownFormTitle(
			this FormNavigationElementDrilldownModel ddfForm,
			DataEntity entity,
			FormDefinitionModel formDefinition,
			SyncResult rulebase,
			string language,
			string defaultLanguage,
			ITranslationService translationService = null,
			string defaultTitle = null)
		{
			var title = ddfForm.DisclosedTitle;
			// The dynamic translation is used only when a service is given and the form title
			// depends on text attributes; its result is stored as-is, skipping the capitalisation
			// below.
			if (translationService != null && formDefinition?.Title?.TextAttributeDependencies != null && formDefinition.Title.TextAttributeDependencies.Any())
			{
				title = translationService.GetDynamicTranslation(formDefinition.Title, rulebase, language, defaultLanguage);
			}
			else
			{
				var typeAttr = entity != null ? entity.GetTypeAttribute() : null;
				// The entity's type attribute supplies the title only when it has a disclosed
				// value and one of its sources is a disclosed answer to the question that
				// activates this drilldown form.
				if (!string.IsNullOrEmpty(typeAttr?.DisclosedValue)
					&& typeAttr.Sources.Any(
						s => string.Equals(s.QuestionUuid, ddfForm.ActivationQuestionSource) && s.SourceType == AttributeSourceType.Discolsed))
				{
					title = typeAttr.DisclosedValue;
				}
				else
				{
					// An empty defaultTitle is kept; only a null one falls back to the static
					// translation of the form definition title.
					title = defaultTitle ?? TranslationService.GetTranslation(formDefinition?.Title, language, defaultLanguage);
				}

				// Upper-cases just the first character, e.g. "spouse details" becomes "Spouse
				// details"; the rest is left unchanged.
				if (!string.IsNullOrEmpty(title) && !char.IsUpper(title[0]))
				{
					title = $"{title[0].ToString().ToUpper()}{title.Substring(1)}";
				}
			}

			ddfForm.DisclosedTitle = title;
		}

		/// <summary>
		/// 	The title UpdateDrilldownFormTitle would give the drilldown form in the given language,
		/// 	leaving the form's own title unchanged
		/// </summary>
		public static string GetDrillDownTitle(this CaseModel caseModel, FormNavigationElementDrilldownModel ddfForm,
			DataEntity entity, FormDefinitionModel formDefinition, SyncResult rulebase, string language,
			string defaultLanguage, ITranslationService translationService, IConditionEvaluator conditionEvaluator = null)
		{
			// UpdateDrilldownFormTitle writes into ddfForm, so the current title is saved here and
			// restored after reading the new one. No defaultTitle is passed, so the fallback is
			// the translated form definition title.
			var disclosedTitle = ddfForm.DisclosedTitle;
			ddfForm.UpdateDrilldownFormTitle(entity, formDefinition, rulebase, language, defaultLanguage, translationService);
			var title = ddfForm.DisclosedTitle;
			ddfForm.DisclosedTitle = disclosedTitle;
			return title;
		}

		public static bool RemoveNavigationForFormUuidAndIndex(this CaseModel caseModel, int lifeIndex, string formUuid, int? formIndex)
		{
			// Removes only the navigation entry, matched by uuid (case-insensitive) and Index; a
			// null formIndex matches only entries whose Index is null.
			var life = caseModel.NavigationModels.Single(n => n.LifeIndex == lifeIndex);

			// SingleOrDefault throws if two entries share this uuid and index.
			var element = life.NavigationModel.NavigationList.SingleOrDefault(n => n.Uuid.EqualsInsensitive(formUuid) && n.Index == formIndex);

			// Returns false when no entry matched.
			return element != null && life.NavigationModel.NavigationList.Remove(element);
		}

		public static void RemoveFormAndNavigationByUuid(this CaseModel caseModel, int lifeIndex, string formUuid, int? formIndex)
		{
			// The form lookup compares uuids case-sensitively, and with a null formIndex it
			// matches by uuid alone. The navigation entry is removed only when a form was found.
			var form = GetFormModelByUuidAndIndex(caseModel, lifeIndex, formUuid, formIndex);

			if (form != null)
			{
				caseModel.FormModels.Single(f => f.LifeIndex == lifeIndex).FormElementNavigation.Remove(form);
				RemoveNavigationForFormUuidAndIndex(caseModel, lifeIndex, formUuid, formIndex);
			}
		}

		public static void CreateFormModels(this CaseModel caseModel)
		{
			// Replaces any existing FormModels; each container's LifeIndex is its position i in
			// NavigationModels.
			caseModel.FormModels = new List<FormNavigationModel>();

			for (var i = 0; i < caseModel.NavigationModels.Count; i++)
			{
				var model = new FormNavigationModel
				{
					LifeIndex = i,
					FormElementNavigation = new List<FormNavigationElementModel>()
				};

				// Only Base navigation entries get a form entry, each with an empty element list;
				// drilldown entries are not copied here.
				foreach (var child in caseModel.NavigationModels[i].NavigationModel.NavigationList.Where(n => n.Type == NavigationElementModelType.Base))
				{
					model.FormElementNavigation.Add(new FormNavigationElementModel { Uuid = child.Uuid, FormElements = new List<FormElementBase>() });
				}

				caseModel.FormModels.Add(model);
			}
		}

		/// <summary>
		/// Single throws unless exactly one base form has this uuid (case-insensitive); the new
		/// entry starts with progress 0.
		/// </summary>
		public static NavigationElementModel CreateNavigationModelForForm(string formUuid, SyncResult rulebase, string language, string defaultLanguage, ITranslationService translationService)
		{
			var formDefintion = rulebase.BaseForms.Single(f => f.Uuid.EqualsInsensitive(formUuid));

			return new NavigationElementModel
			{
				Uuid = formDefintion.Uuid,
				Title = translationService.GetDynamicTranslation(formDefintion.Title, rulebase, language, defaultLanguage),
				Type = NavigationElementModelType.Base,
				Icon = FormPropertyExtractor.GetIconNameFromDefinition(formDefintion),
				Progress = 0
			};
		}

		public static FormNavigationElementDrilldownModel GetFormModelDDFByUuidAndVisibility(
			this CaseModel caseModel,
			int lifeIndex,
			string navigationUuid,
			bool visibility)
		{
			// Uuid is compared case-sensitively; && checks the Drilldown type before the cast, so
			// base entries are never cast.
			return caseModel.FormModels.Single(f => f.LifeIndex == lifeIndex).FormElementNavigation
				.FirstOrDefault(
					f => f.Uuid.Equals(navigationUuid) && f.Type == NavigationElementModelType.Drilldown && ((FormNavigationElementDrilldownModel)f).IsVisible == visibility) as FormNavigationElementDrilldownModel;
		}

		/// <summary>
		/// 	Get the drilldown form having the passed uuid and repeating index
		/// </summary>
		/// <param name="caseModel">Case model</param>
		/// <param name="lifeIndex">Index of the life</param>
		/// <param name="repeatingIndex">
		/// 	Repeating index of the form. If it is -999 the first matching form is returned
		/// </param>
		/// <param name="formUuid">Uuid of the form</param>
		/// <returns>The matching drilldown form or null</returns>
		public static FormNavigationElementDrilldownModel GetFormModelDDFByUuid(
			this CaseModel caseModel,
			int lifeIndex,
			int? repeatingIndex,
			string formUuid)
		{
			// A null repeatingIndex matches only entries whose DrilldownIndex is null.
			var result = caseModel.FormModels.Single(f => f.LifeIndex == lifeIndex).FormElementNavigation
				.Where(e => e.Type == NavigationElementModelType.Drilldown
				&& e.Uuid.EqualsInsensitive(formUuid)
				&& ((FormNavigationElementDrilldownModel)e).DrilldownIndex == repeatingIndex)
				.OfType<FormNavigationElementDrilldownModel>();

			// With the unused-index constant, duplicates are tolerated and the first is taken; any
			// other index makes SingleOrDefault throw on more than one match.
			return repeatingIndex == EnvironmentConstants.UNUSED_DRILLDOWN_INDEX ? result.FirstOrDefault() : result.SingleOrDefault();
		}

		public static IList<FormNavigationElementDrilldownModel> GetFormModelsDDFByUuid(
			this CaseModel caseModel,
			int lifeIndex,
			string formUuid)
		{
			// Every instance of the drilldown form, whatever its index; an empty list when none.
			return
				caseModel.FormModels.Single(f => f.LifeIndex == lifeIndex).FormElementNavigation
				.OfType<FormNavigationElementDrilldownModel>()
				.Where(e => e.Uuid.EqualsInsensitive(formUuid)).ToList();
		}

		/// <summary>
		/// Every drilldown entry of the life with this index, whatever its uuid; an empty list when
		/// none.
		/// </summary>
		public static IList<FormNavigationElementDrilldownModel> GetFormModelDDFsByIndex(
			this CaseModel caseModel,
			int lifeIndex,
			int? repeatingIndex)
		{
			return
				caseModel.FormModels.Single(f => f.LifeIndex == lifeIndex).FormElementNavigation
				.Where(e => e.Type == NavigationElementModelType.Drilldown && ((FormNavigationElementDrilldownModel)e).DrilldownIndex == repeatingIndex)
				.OfType<FormNavigationElementDrilldownModel>().ToList();
		}

		/// <summary>
		/// Uuid is compared case-sensitively. With a drilldownIndex, each uuid match is cast to a
		/// drilldown model. Without one, any entry with the uuid matches, so two drilldown
		/// instances of one form make SingleOrDefault throw.
		/// </summary>
		public static FormNavigationElementModel GetFormModelByUuidAndIndex(this CaseModel caseModel, int lifeIndex, string navigationUuid, int? drilldownIndex)
		{
			return caseModel.FormModels.Single(f => f.LifeIndex == lifeIndex).FormElementNavigation
				.SingleOrDefault(f =>
				{
					if (f.Uuid.Equals(navigationUuid))
					{
						if (drilldownIndex.HasValue)
						{
							return drilldownIndex == ((FormNavigationElementDrilldownModel)f).DrilldownIndex;
						}

						return true;
					}

					return false;
				});
		}

		public static FormNavigationElementModel GetFormNavigationElementForNavigation(this CaseModel caseModel, int lifeIndex, FormNavigationElementModel navigationModel)
		{
			// Base entries pass a null index, so the lookup matches them by uuid alone.
			var repeatingIndex = navigationModel.Type == NavigationElementModelType.Drilldown ? ((FormNavigationElementDrilldownModel)navigationModel).DrilldownIndex : (int?)null;
			return GetFormModelByUuidAndIndex(caseModel, lifeIndex, navigationModel.Uuid, repeatingIndex);
		}

		public static NavigationElementModel GetFormNavigationElementForNavigationLocator(this CaseModel caseModel, int lifeIndex, string navigationLocator)
		{
			// The navigation entry must match both the locator's last uuid (case-insensitive) and
			// its repeating index; Single throws when none or several match.
			var navigationIndex = LocatorUtils.TryToGetRepeatingIndex(navigationLocator);
			var navigationUuid = LocatorUtils.GetLastUuid(navigationLocator);
			return caseModel.NavigationModels.Single(n => n.LifeIndex == lifeIndex).NavigationModel.NavigationList.Single(
				n => n.Uuid.EqualsInsensitive(navigationUuid) && n.Index == navigationIndex);
		}

		public static FormNavigationElementModel GetFormModelElementForNavigationLocator(
			this CaseModel caseModel,
			int lifeIndex,
			string navigationLocator)
		{
			var navigationIndex = LocatorUtils.TryToGetRepeatingIndex(navigationLocator);
			var navigationUuid = LocatorUtils.GetLastUuid(navigationLocator);

			return caseModel.FormModels.Single(n => n.LifeIndex == lifeIndex).FormElementNavigation.SingleOrDefault(
				n =>
				{
					// When the locator carries an index, a non-drilldown entry with this uuid is
					// rejected rather than cast.
					if (n.Uuid.EqualsInsensitive(navigationUuid))
					{
						if (navigationIndex.HasValue)
						{
							var dn = n as FormNavigationElementDrilldownModel;
							if (dn != null)
							{
								return dn.DrilldownIndex == navigationIndex;
							}

							return false;
						}

						return true;
					}

					return false;
				});
		}

		/// <summary>
		/// Drilldown entries of one life that have both the given index and the given classifier
		/// type uuid (case-insensitive).
		/// </summary>
		public static IList<FormNavigationElementDrilldownModel> GetFormModelsDDFByClassifier(
			this CaseModel caseModel,
			int lifeIndex,
			int? repeatingIndex,
			string classifier)
		{
			return
				caseModel.FormModels.Single(f => f.LifeIndex == lifeIndex)
					.FormElementNavigation.Where(
						e =>
							e.Type == NavigationElementModelType.Drilldown &&
							((FormNavigationElementDrilldownModel)e).DrilldownIndex == repeatingIndex
							&& ((FormNavigationElementDrilldownModel)e).ClassifierTypeUuid.EqualsInsensitive(classifier))
					.OfType<FormNavigationElementDrilldownModel>()
					.ToList();
		}

		/// <summary>
		/// SingleOrDefault returns null for no match and throws when more than one entry matches.
		/// </summary>
		public static FormNavigationElementDrilldownModel GetFormModelDDFByClassifier(
			this CaseModel caseModel,
			int lifeIndex,
			int? repeatingIndex,
			string classifier,
			bool allowMultiple = false)
		{
			return
				GetFormModelsDDFByClassifier(caseModel, lifeIndex, repeatingIndex, classifier).SingleOrDefault();
		}

		public static IList<FormNavigationElementDrilldownModel> GetFormModelsDDFByClassifier(
			this CaseModel caseModel,
			int lifeIndex,
			int? repeatingIndex,
			string classifier,
			bool allowMultiple = false)
		{
			return
				caseModel.FormModels.Single(f => f.LifeIndex == lifeIndex)
					.FormElementNavigation.Where(
						e =>
							e.Type == NavigationElementModelType.Drilldown &&
							((FormNavigationElementDrilldownModel)e).DrilldownIndex == repeatingIndex
							&& ((FormNavigationElementDrilldownModel)e).ClassifierTypeUuid.EqualsInsensitive(classifier))
					.OfType<FormNavigationElementDrilldownModel>()
					.ToList();
		}

		public static NavigationElementModel GetNavigationModelDDFByUuid(this CaseModel caseModel, int lifeIndex, int? repeatingIndex, string formUuid)
		{
			// Matches drilldown navigation entries by Index and uuid (case-insensitive); a null
			// repeatingIndex matches only a null Index.
			var result = caseModel.NavigationModels.Single(f => f.LifeIndex == lifeIndex).NavigationModel.NavigationList.Where(
				n =>
					n.Type == NavigationElementModelType.Drilldown && n.Index == repeatingIndex && n.Uuid.EqualsInsensitive(formUuid));

			return repeatingIndex == EnvironmentConstants.UNUSED_DRILLDOWN_INDEX ? result.FirstOrDefault() : result.SingleOrDefault();
		}

		public static NavigationElementModel GetNavigationModelByForm(
			this CaseModel caseModel,
			int lifeIndex,
			FormNavigationElementModel formModel,
			bool allowMissing = false)
		{
			// Drilldown form models are resolved through their own index, and allowMissing does
			// not apply to them.
			var dn = formModel as FormNavigationElementDrilldownModel;
			if (dn != null)
			{
				return caseModel.GetNavigationModelDDFByUuid(lifeIndex, dn.DrilldownIndex, dn.Uuid);
			}

			// Base forms are matched by uuid alone, case-insensitively.
			var navigationList = caseModel.NavigationModels.Single(n => n.LifeIndex == lifeIndex).NavigationModel.NavigationList;
			// With allowMissing, a missing form model or navigation entry gives null instead of
			// throwing.
			return allowMissing
				? navigationList.SingleOrDefault(f => formModel != null && f.Uuid.EqualsInsensitive(formModel.Uuid))
				: navigationList.Single(f => f.Uuid.EqualsInsensitive(formModel.Uuid));
		}
	}
}
