/*
 * Builds an in-memory case model from a bootstrap, which is a list of attribute locators such as
 * "case.life[0].name" paired with values. It first creates an empty case with a "case" root entity
 * and a sessionDate attribute. It then walks each locator's dot-separated parts, reusing or
 * creating repeating instances by numeric index or by external id. Each value is parsed according
 * to its attribute type, added to the target entity and queued for calculation. After all
 * attributes are placed, the form and product validators run, the highest index of every repeater
 * is recorded per life, and the rule evaluator's queues are processed.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Common.Core;
using Common.Core.Logging;
using JalleTro.Engine;
using JalleTro.Engine.Interface;
using JalleTro.Exceptions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace JalleTro.Engine.Wrapper
{
	public class BootstrapProcessor : IBootstrapProcessor
	{
		private static readonly ILogger Logger = LogManager.GetLogger<BootstrapProcessor>();
		/// <summary>
		/// Per-build state: reset at the start of each bootstrap build and handed to
		/// bootstrapFormValidator.ValidateLocatorIndex for every numeric index, so what it tracks
		/// is decided by that validator.
		/// </summary>
		private IDictionary<string, int> locatorIndexWatcher;
		private readonly ICalculationRuleEvaluator ruleEvaluator;
		private readonly IBootstrapFormValidator bootstrapFormValidator;
		private readonly IBootstrapProductValidator bootstrapProductValidator;

		public BootstrapProcessor(
			ICalculationRuleEvaluator ruleEvaluator, 
			IBootstrapFormValidator formValidator,
			IBootstrapProductValidator productValidator)
		{
			bootstrapProductValidator = productValidator;
			bootstrapFormValidator = formValidator;
			this.ruleEvaluator = ruleEvaluator;
		}

		/// <summary>
		/// Only JsonReaderException is turned into MalformedBootstrapException "004", with the
		/// reader message as its parameter; any other exception from deserialisation or from the
		/// build itself propagates unchanged.
		/// </summary>
		public CaseModel CreateCaseModelFromBootstrap(string bootstrap, string caseId, string languageCode, IRulebaseSyncResult rulebaseModel)
		{
			try
			{
				var bootstrapModel = JsonConvert.DeserializeObject<BulkSubmitObject>(bootstrap);
				return CreateCaseModelFromBootstrap(bootstrapModel, caseId, languageCode, rulebaseModel);
			}
			catch (JsonReaderException jex)
			{
				throw new MalformedBootstrapException("004", string.Format("Incorrect JSON format for bootstrap: {0}", jex.Message)) { Parameters = new string[] { jex.Message } };
			}
		}

		/// <summary>
		/// The language code must match exactly one rulebase language, compared case-sensitively.
		/// The root data model must hold exactly one entity named "case" (ignoring case), otherwise
		/// Single throws. The new model starts at LastLifeIndex 0 with no index models.
		/// </summary>
		public CaseModel CreateEmptyCaseModel(string caseId, string caseStatus, string languageCode, IRulebaseSyncResult rulebaseSyncResult)
		{
			var rulebase = rulebaseSyncResult as SyncResult;

			// The evaluator is pointed at this rulebase before any entity is queued through the
			// AddChangedEntityToQueue callbacks below.
			ruleEvaluator.SetCurrentRulebase(rulebase);

			if (rulebase.Languages.SingleOrDefault(l => l.Code.Equals(languageCode)) == null)
			{
				throw new LanguageNotFoundException(languageCode);
			}

			var caseDefinition = rulebase.GetRootDataModel().EntityDefinitions.Single(e => e.Name.EqualsInsensitive("case"));

			var model = new CaseModel {
				Uuid = caseId, 
				Language = languageCode,
				LastLifeIndex = 0,
				CaseStatus = caseStatus,
				RulebaseVersion = rulebase.RulebaseVersion,
				RulebaseUuid = rulebase.RulebaseUuid,
				DataModel = new DataEntity {
					Name = "case",
					DefinitionUuid = caseDefinition.Uuid,
					Attributes = new List<DataAttribute>(),
					ChildEntities = CaseDataModelExtensions.GetSubEntitiesForNewEntity(caseDefinition.Uuid, rulebase, ruleEvaluator.AddChangedEntityToQueue)
				},
				IndexModels = new List<RepeatingIndexSequenceModel>()
			};

			//this is needed to trigger all static calculation rules
			ruleEvaluator.AddChangedEntityToQueue(model.DataModel);

			// add sessionDate to new case model
			var caseAttDef = caseDefinition.AttributeDefinitions.Single(a => a.Name.EqualsInsensitive("sessionDate"));
			// The case definition must have exactly one sessionDate attribute; its value is the
			// local current date with the time part set to midnight, marked as coming from the
			// bootstrap.
			var sessionDateModel = new DataAttribute {
				Sources = new List<DataAttributeSource> { new DataAttributeSource { SourceType = AttributeSourceType.Bootstrap } },
				DefinitionUuid = caseAttDef.Uuid,
				Name = caseAttDef.Name,
				DataType = caseAttDef.GetHostAttributeType(),
				Value = DateTime.Now.Date
			};

			model.DataModel.Attributes.Add(sessionDateModel);
			
			return model;
		}

		/// <summary>
		/// The order matters. Attributes are applied in input order, so a repeated attribute is
		/// caught against an earlier one. Validation sees the fully placed bootstrap before any
		/// rule runs, and index models are filled in before the evaluator processes the queues
		/// built up during placement.
		/// </summary>
		public CaseModel CreateCaseModelFromBootstrap(BulkSubmitObject bootstrapModel, string caseId, string languageCode, IRulebaseSyncResult rulebaseModel)
		{
			// A fresh dictionary per build keeps indexes seen in a previous bootstrap from
			// affecting ValidateLocatorIndex.
			locatorIndexWatcher = new Dictionary<string, int>();
			var rulebase = (SyncResult)rulebaseModel;

			var caseObject = CreateEmptyCaseModel(caseId, "IN_PROGRESS", languageCode, rulebaseModel);

			// populate case based on bootstrap
			foreach (var bootstrapAttribute in bootstrapModel.Attributes)
			{
				ProcessBootstrapAttribute(bootstrapAttribute, caseObject.DataModel, rulebase);
			}

			ValidateBootstrapModels(caseObject, rulebaseModel);

			FillInIndexModelsForRepeaters(caseObject);

			ruleEvaluator.ProcessAllLivesQueueWithCaseModel(caseObject, rulebase);
			
			// Static attributes for new entities are processed once per life, keyed by its index;
			// a life whose RepeatableIndex is null would throw on .Value here.
			foreach (var life in caseObject.DataModel.GetLives())
			{
				ruleEvaluator.ProcessStaticAttributesForNewDataEntitiesQueue(rulebase, life.RepeatableIndex.Value);
			}

			return caseObject;
		}

		/// <summary>
		/// The form validator runs before the product validator; either may throw and stop the
		/// build.
		/// </summary>
		public void ValidateBootstrapModels(CaseModel caseModel, IRulebaseSyncResult syncResult)
		{
			var rulebase = (SyncResult)syncResult;

			bootstrapFormValidator.Validate(caseModel, rulebase);
			bootstrapProductValidator.Validate(caseModel, rulebase);
		}

		private void FillInIndexModelsForRepeaters(CaseModel caseModel)
		{
			foreach (var life in caseModel.DataModel.GetLives())
			{
				// Each life is walked with its own index, so repeaters nested under different
				// lives get separate index models.
				ProcessRepeatersForIndexModelsRecursively(life, caseModel, life.RepeatableIndex.Value);
			}
		}

		/// <summary>
		/// Depth-first walk below one life. For every non-empty repeating container it records the
		/// highest index, then descends into each instance. For example, instances indexed 0, 2 and
		/// 5 record maxIndex 5. Empty containers record nothing.
		/// </summary>
		private void ProcessRepeatersForIndexModelsRecursively(DataEntity rootEntity, CaseModel caseModel, int lifeIndex)
		{
			if (rootEntity.ChildEntities == null)
			{
				return;
			}

			foreach (var childEntityBase in rootEntity.ChildEntities)
			{
				var childContainer = childEntityBase as DataEntityContainer;
				if (childContainer != null && childContainer.RepeatingInstances.Any())
				{
					var maxIndex = childContainer.RepeatingInstances.Max(r => r.RepeatableIndex.Value);
					caseModel.UpdateIndexModelForRepeater(lifeIndex, childContainer.DefinitionUuid, maxIndex);

					foreach (var repeatingInstance in childContainer.RepeatingInstances)
					{
						ProcessRepeatersForIndexModelsRecursively(repeatingInstance, caseModel, lifeIndex);
					}
				}
				
				// A non-repeating child entity is descended into with the same life index.
				var childEntity = childEntityBase as DataEntity;
				if (childEntity != null)
				{
					ProcessRepeatersForIndexModelsRecursively(childEntity, caseModel, lifeIndex);
				}
			}
		}

		/// <summary>
		/// "case.life[1].name" splits into ["case", "life[1]", "name"]. The first part must equal
		/// the root's name ignoring case, the middle parts are resolved one by one by
		/// GetNextEntity, and the last part names the attribute. "case.x" skips the loop and
		/// targets the root itself.
		/// </summary>
		private void ProcessBootstrapAttribute(
			BulkSubmitAttributeObject bulkAttribute, 
			DataEntity caseEntity,
			SyncResult rulebase)
		{
			var locatorList = bulkAttribute.Attribute.Split('.');

			if (!locatorList.First().EqualsInsensitive(caseEntity.Name))
			{
				throw new MalformedBootstrapException(
					"005", 
					string.Format(
						"Unknown root element – should be case.life[index].* or case.*, but got: {0}",
						bulkAttribute.Attribute)) { Parameters = new string[] { bulkAttribute.Attribute }};
			}

			var currentEntity = caseEntity;

			// go through all locators apart from the first and last
			for (var i = 1; i < locatorList.Count() - 1; i++)
			{
				currentEntity = GetNextEntity(currentEntity, bulkAttribute.Attribute, i, rulebase);
			}

			// The attribute name is matched ignoring case within the definition of the entity the
			// locator reached; SingleOrDefault throws if two definitions share that name.
			var currentEntityDefinition = rulebase.GetEntityDefinitionByUuid(currentEntity.DefinitionUuid);
			var attributeDefinition = currentEntityDefinition.AttributeDefinitions
				.SingleOrDefault(a => a.Name.EqualsInsensitive(locatorList.Last()));

			if (attributeDefinition == null)
			{
				throw new MalformedBootstrapException(
					"014",
					string.Format(
						"Cannot find attribute named '{0}' in datamodel – please check attribute: '{1}'",
						locatorList.Last(),
						bulkAttribute.Attribute
						)) { Parameters = new string[]{ locatorList.Last(), bulkAttribute.Attribute}};
			}
			
			// An attribute with the same definition uuid already on this entity makes the
			// bootstrap invalid. The value is still parsed, only to put it in the message, so a
			// value that fails to parse raises its own type error instead of "012".
			if (currentEntity.Attributes.Any(a => a.DefinitionUuid.EqualsInsensitive(attributeDefinition.Uuid)))
			{
				var duplicatedValue = ProcessAndValidateBootstrapValue(rulebase,
					bulkAttribute.ValueAsString,
					bulkAttribute.Value,
					attributeDefinition,
					out var _);
				
				throw new MalformedBootstrapException(
                    "012",
                    $"Duplicate attribute '{attributeDefinition.Name}' with value {duplicatedValue} in bootstrap")
				{
					Parameters = new string[] {attributeDefinition.Name, duplicatedValue.ToString()}
				};
			}

			// disclosedValue stays null for every type except PARTIALDATE, where it keeps the text
			// as supplied.
			var value = ProcessAndValidateBootstrapValue(rulebase, 
				bulkAttribute.ValueAsString, 
				bulkAttribute.Value,
				attributeDefinition,
				out var disclosedValue);
			var dataType = attributeDefinition.GetHostAttributeType();

			var newAttribute = new DataAttribute {
				DefinitionUuid = attributeDefinition.Uuid,
				Name = attributeDefinition.Name,
				DataType = dataType,
				Value = value,
				Sources = new List<DataAttributeSource>() { new DataAttributeSource() { SourceType = AttributeSourceType.Bootstrap, DisclosedValue = disclosedValue }}
			};

			currentEntity.Attributes.Add(newAttribute);

			// The life index is taken from the locator after the attribute is added, so the
			// evaluator queues the change against the right life.
			var lifeIndex = GetLifeIndexFromAttribute(locatorList, caseEntity, rulebase);
			ruleEvaluator.AddChangedAttributeToCalculationQueue(lifeIndex, newAttribute.DefinitionUuid, currentEntity);
		}

		/// <summary>
		/// Returns 0 when the second locator part does not start with "life", for example "case.x".
		/// For "case.life[2].x" it returns 2. For an external id it returns the index of the
		/// instance GetNextEntity already found or created, so no second instance is made. A
		/// numeric index passes through ValidateLocatorIndex a second time here.
		/// </summary>
		private int GetLifeIndexFromAttribute(
			string[] locatorList, 
			DataEntity caseEntity,
			SyncResult rulebase)
		{
			var lifeIndex = 0; // universal attribute outside lives
			if (locatorList.Count() > 1 && locatorList[1].StartsWith("life", StringComparison.OrdinalIgnoreCase))
			{
				var lifeContainer = caseEntity.ChildEntities.SingleOrDefault(e => e.Name.EqualsInsensitive("life")) as DataEntityContainer;
				var lifeDefinition = rulebase.GetRootDataModel().EntityDefinitions.SingleOrDefault(e => e.Name.EqualsInsensitive("life"));
				lifeIndex = HandleExternalAndGetIndex(locatorList, 1, lifeContainer, lifeDefinition, rulebase) ?? 0;
			}
			return lifeIndex;
		}

		/// <summary>
		/// Resolves one middle part of a locator. "life[3]" splits on brackets into ["life", "3"],
		/// and the name is the first piece. An unknown name raises "013". A repeating container
		/// needs an index, so "case.life.name" raises "010". A bracket on a non-repeating entity is
		/// ignored.
		/// </summary>
		private DataEntity GetNextEntity(DataEntity currentEntity, string fullLocator, int locatorPartIndex, SyncResult rulebase)
		{
			// child locator can contain index in square brackets
			var locatorSplittedByIndex = fullLocator.Split('.')[locatorPartIndex];
			var locatorList = locatorSplittedByIndex.Split('[', ']').Where(s => !string.IsNullOrEmpty(s)).ToList();

			var nextEntityBase = currentEntity.GetEntityWithName(locatorList.First()); // container for repeatable or single entity for not repeatable

			if (nextEntityBase == null)
			{
				throw new MalformedBootstrapException(
					"013",
					string.Format(
						"Cannot find entity named '{0}' in datamodel – please check attribute: '{1}'",
						locatorList.First(),
						fullLocator
						))
				{
					Parameters = new string[] {locatorList.First(), fullLocator}
				};
			}

			var nextEntityContainer = nextEntityBase as DataEntityContainer;
			if (nextEntityContainer != null)
			{
				var nextDefinition = rulebase.GetEntityDefinitionByUuid(nextEntityContainer.DefinitionUuid);
				// The full part list is passed so the index lookup can read the bracket text and
				// report the locator position to the validator.
				var index = HandleExternalAndGetIndex(fullLocator.Split('.'), locatorPartIndex, nextEntityContainer, nextDefinition, rulebase);

				if (index == null)
				{
					throw new MalformedBootstrapException(
						"010",
						string.Format("Index is not defined for repeatable entity '{0}' in locator '{1}'", locatorSplittedByIndex, fullLocator))
							  {Parameters = new string[]{ locatorSplittedByIndex, fullLocator}};
				}

				// After an external-id lookup, the returned index already belongs to an instance
				// in the container, so this finds it instead of creating one; SingleOrDefault
				// throws if two instances share an index.
				var nextRepeatingEntity = nextEntityContainer.RepeatingInstances.SingleOrDefault(c => c.RepeatableIndex == index);

				// for repeating entity if it doesn't exists - create it
				if (nextRepeatingEntity == null)
				{
					// A missing instance is created with empty attributes and its sub-entities,
					// whose creation is also queued through the callback.
					nextRepeatingEntity = new DataEntity {
						Name = nextDefinition.Name,
						DefinitionUuid = nextDefinition.Uuid,
						RepeatableIndex = index.Value,
						Attributes = new List<DataAttribute>(),
						ChildEntities = CaseDataModelExtensions.GetSubEntitiesForNewEntity(nextDefinition.Uuid, rulebase, ruleEvaluator.AddChangedEntityToQueue)
					};
					nextEntityContainer.RepeatingInstances.Add(nextRepeatingEntity);

					// this is needed to trigger all static calculation rules required - zeroize, entity defaults etc.
					ruleEvaluator.AddChangedEntityToQueue(nextRepeatingEntity);
				}

				return nextRepeatingEntity;
			}

			// for non-repetable entity just return it
			return nextEntityBase as DataEntity;
		}

		/// <summary>
		/// Gets index based on specified locator part [index]
		/// for example: "life[0]"
		/// it also creates external attribute with entity if external id is specified - "life[PolicyId=12345]"
		/// </summary>
		/// <returns>Index as integer</returns>
		private int? HandleExternalAndGetIndex(string[] locatorList, int entityIndex, DataEntityContainer container, EntityDefinitionModel entityDefinition, SyncResult rulebase)
		{
			// "life[0]" splits into ["life", "0", ""], so the bracket value is the second piece; a
			// part without brackets returns null. More than one external-id attribute on the
			// definition raises rulebase error "004" even when the index is numeric.
			var singleLocator = locatorList[entityIndex];
			var locatorBracketValue = singleLocator.Split('[', ']');
			if (locatorBracketValue.Count() > 1)
			{
				var indexValue = locatorBracketValue[1]; // bracket value - index or external ID

				var containerExternalAttributes = entityDefinition.AttributeDefinitions.Where(a => a.ExternalId);
				
				if (containerExternalAttributes.Count() > 1)
				{
					var externalAttributeNames = string.Join(", ", containerExternalAttributes.Select(a => a.Name));
					throw new MalformedRulebaseException("004", string.Format("Several external id attributes found for entity '{0}' : '{1}'", entityDefinition.Name, externalAttributeNames))
					{
						Parameters = new string[] {entityDefinition.Name, externalAttributeNames }
					};
				}
				
				// A bracket value that parses as an int is used directly as the index after the
				// validator checks it; it never goes through the external-id lookup.
				if (int.TryParse(indexValue, out var index))
				{
					bootstrapFormValidator.ValidateLocatorIndex(locatorList, entityIndex, index, this.locatorIndexWatcher);
					return index;
				}

				// A non-numeric bracket value with no external-id attribute on the definition
				// yields null, which callers treat as a missing index.
				var externalAttributeDefinition = containerExternalAttributes.SingleOrDefault();
				if (externalAttributeDefinition != null) // index can be not valid int or external id attribute "life[IndexNode=120074]"
				{
					return CreateExternalAttributeWithEntityAndGetIndex(container, singleLocator, indexValue, entityDefinition, externalAttributeDefinition, rulebase);
				}
			}
			return null;
		}

		private int? CreateExternalAttributeWithEntityAndGetIndex(
			DataEntityContainer container, 
			string entityLocator,
			string locatorBracketValue, 
			EntityDefinitionModel entityDefinition,
			AttributeDefinitionModel attributeDefinition,
			SyncResult rulebase)
		{
			// The external attribute must be STRING (rulebase error "003"). The bracket must split
			// on '=' into exactly two pieces, so "a=b=c" raises "016". The name must match
			// ignoring case ("017"), and the value must not be empty ("018").
			if (attributeDefinition.AttributeType != AttributeType.STRING)
			{
				var ex = new MalformedRulebaseException(
					"003", 
					string.Format("External attribute type should be string, but got: {0}", attributeDefinition.AttributeType)) { Parameters = new string[] { attributeDefinition.AttributeType.ToString() }};
				throw ex;
			}

			var externalIdParts = locatorBracketValue.Split('=');
			if (externalIdParts.Count() != 2)
			{
				throw new MalformedBootstrapException(
					"016",
					string.Format("Entity {0} should have an external id in format '{1}=xxx', but got locator: {2}", 
						entityDefinition.Name, attributeDefinition.Name, entityLocator))
				{
					Parameters = new string[] {entityDefinition.Name, attributeDefinition.Name, entityLocator}
				};
			}

			var externalAttributeName = externalIdParts.First();
			if (!externalIdParts.First().Equals(attributeDefinition.Name, StringComparison.OrdinalIgnoreCase))
			{
				throw new MalformedBootstrapException(
					"017",
					string.Format("Entity {0} should have an external id with name '{1}', but got name: {2}", 
						entityDefinition.Name, attributeDefinition.Name, externalAttributeName))
				{
					Parameters = new string[] { entityDefinition.Name, attributeDefinition.Name, externalAttributeName }
				};
			}

			var externalAttributeValue = externalIdParts.Last();
			if (string.IsNullOrEmpty(externalAttributeValue))
			{
				throw new MalformedBootstrapException(
					"018",
					string.Format("Entity {0} with external attribute '{1}' should have not empty/null value, but got: {2}", 
						entityDefinition.Name, attributeDefinition.Name, locatorBracketValue))
				{
					Parameters = new string[] { entityDefinition.Name, attributeDefinition.Name, locatorBracketValue }
				};
			}

			// Instances are matched by an attribute whose name equals the locator's spelling
			// ignoring case and whose value equals the external id exactly, case-sensitively.
			var repeatingInstance = container.RepeatingInstances
				.SingleOrDefault(e => 
				                e.Attributes.Any(a => a.Name
				                                       .EqualsInsensitive(externalAttributeName) 
				                                       && string.Equals((string)a.Value, externalAttributeValue, StringComparison.Ordinal)));

			// The next free index is one above the current maximum, or 0 for an empty container;
			// for example, instances 0 and 4 give 5. It is used only when a new instance is
			// created.
			var newIndex = container.RepeatingInstances.Any() ? container.RepeatingInstances.Max(i => i.RepeatableIndex.Value) + 1 : 0; 

			// if external id attribute doesn't exists - create it
			if (repeatingInstance == null)
			{
				// The new instance carries the external-id attribute and ExternalAttributeName,
				// and is queued so its static rules run like any other new entity.
				repeatingInstance = new DataEntity
				{
					Name = entityDefinition.Name,
					DefinitionUuid = entityDefinition.Uuid,
					RepeatableIndex = newIndex,
					ExternalAttributeName = attributeDefinition.Name,
					ChildEntities = CaseDataModelExtensions.GetSubEntitiesForNewEntity(entityDefinition.Uuid, rulebase, ruleEvaluator.AddChangedEntityToQueue),
					Attributes = new List<DataAttribute>
					{
						new DataAttribute {
							DefinitionUuid = attributeDefinition.Uuid,
							Name = attributeDefinition.Name,
							DataType = attributeDefinition.GetHostAttributeType(),
							Value = externalAttributeValue,
							Sources = new List<DataAttributeSource>() { new DataAttributeSource() { SourceType = AttributeSourceType.Bootstrap }}
						}
					}
				};
				container.RepeatingInstances.Add(repeatingInstance);
				ruleEvaluator.AddChangedEntityToQueue(repeatingInstance);
			}

			return repeatingInstance.RepeatableIndex;
		}

		/// <summary>
		/// At most one of valueAsString and value may be given, otherwise "011"; an empty
		/// valueAsString alongside a container counts as container only. A container is first
		/// reduced to a string, then every type is parsed from that string.
		/// </summary>
		private object ProcessAndValidateBootstrapValue(
			SyncResult currentRulebase,
			string valueAsString, 
			object valueAsContainer, 
			AttributeDefinitionModel attribute,
			out string disclosedValue)
		{
			disclosedValue = null;

			if (!String.IsNullOrEmpty(valueAsString) && valueAsContainer != null)
			{
				throw new MalformedBootstrapException(
					"011",
					string.Format("Only one value - 'valueAsString' or 'value' should be passed for bootstrap attribute, but got both: '{0}' and '{1}' for attribute name '{2}'", valueAsString, valueAsContainer, attribute.Name)) { Parameters = new string[] { valueAsString, valueAsContainer.ToString(), attribute.Name }};
			}

			if (valueAsContainer != null)
			{
				valueAsString = ExtractSimpleValueFromContainer(valueAsContainer, attribute);
			}

			switch (attribute.AttributeType)
			{
				case AttributeType.STRING:
				{
					// A null string is rejected, but an empty string is accepted as a STRING
					// value.
					if (valueAsString == null)
					{
						throw GetExceptionForAttributeType(
							attribute.AttributeType.ToString(),
							attribute.Name,
							valueAsString);
					}

					return valueAsString;
				}
				case AttributeType.REFERENCE:
				{
					// The whole string is matched as a single uuid within the reference type named
					// by the attribute's ReferenceDataType.
					return GetUuidForReferenceAttribute(currentRulebase, valueAsString, attribute.ReferenceDataType.Name);
				}
				case AttributeType.INTEGER:
				{
					long valueAsLong;
					// long.TryParse here uses the current culture and integer style, so "12.0" or
					// a number beyond the long range is rejected.
					if (!long.TryParse(valueAsString, out valueAsLong))
					{
						throw GetExceptionForAttributeType(
							attribute.AttributeType.ToString(),
							attribute.Name,
							valueAsString);
					}

					return valueAsLong;
				}
				case AttributeType.DECIMAL:
				{
					decimal valueAsDecimal;
					// Decimals are parsed with the invariant culture, so the point is always the
					// decimal separator whatever the thread culture.
					if (!decimal.TryParse(valueAsString, NumberStyles.Float, CultureInfo.InvariantCulture, out valueAsDecimal))
					{
						throw GetExceptionForAttributeType(
							attribute.AttributeType.ToString(),
							attribute.Name,
							valueAsString);
					}

					return valueAsDecimal;
				}
				case AttributeType.PARTIALDATE:
				{
					DateTime valueAsDateTime;
					// The partial date is normalised to ISO form first, then parsed strictly as
					// yyyy-MM-dd with the invariant culture.
					if (!DateTime.TryParseExact(FormAnswerNormalizer.NormalizePartialDateInISOFormat(valueAsString), "yyyy-MM-dd", CultureInfo.InvariantCulture,
						DateTimeStyles.None, out valueAsDateTime))
					{
						throw GetExceptionForAttributeType(
                            attribute.AttributeType.ToString(),
                            attribute.Name,
							valueAsString,
							string.Format(". Dates should be in format: {0}", "yyyy-MM-dd"));
					}

					// store initial value to bootstrap attribute for reporting
					disclosedValue = valueAsString;

					return valueAsDateTime;
				}
				case AttributeType.DATE:
				{
					DateTime valueAsDateTime;
					// No normalisation for full dates: the text must already be exactly
					// yyyy-MM-dd, so a single-digit month or day is rejected.
					if (!DateTime.TryParseExact(valueAsString, "yyyy-MM-dd", CultureInfo.InvariantCulture,
						DateTimeStyles.None, out valueAsDateTime))
					{
						throw GetExceptionForAttributeType(
							attribute.AttributeType.ToString(),
                            attribute.Name,
							valueAsString,
							string.Format(". Dates should be in format: {0}", "yyyy-MM-dd"));
					}

					return valueAsDateTime;
				}
				default:
					// Any attribute type outside the five handled above raises "009" with "Unknown
					// attribute type" as the type name.
					throw GetExceptionForAttributeType(
						"Unknown attribute type",
                        attribute.Name,
						valueAsString);
			}
		}

		/// <summary>
		/// For REFERENCE, the container's JSON is read as a list of reference values and their
		/// uuids are joined with ';'; any failure, including a missing list, becomes "006". For
		/// other types the container must be a JContainer whose first property is named for the
		/// attribute's type (mismatch gives "007"), and that property's token is returned as text.
		/// </summary>
		private string ExtractSimpleValueFromContainer(object container, AttributeDefinitionModel attribute)
		{
			if (attribute.AttributeType == AttributeType.REFERENCE)
			{
				try
				{
					var bootstrapReferenceValue = JsonConvert.DeserializeObject<BulkSubmitValueReferenceDataValues>(container.ToString());
					var valueString = String.Join(";", bootstrapReferenceValue.ReferenceDataValues.Select(a => a.Uuid));

					return valueString;
				}
				catch (Exception)
				{
					throw GetExceptionForConainerObject(attribute.Name, container);
				}
			}
			else
			{
			// for other types we use container 
				var jContainer = container as JContainer;
				if (jContainer == null)
				{
					throw GetExceptionForConainerObject(attribute.Name, container);
				}

				var expectedContainerNameForAttribute = attribute.AttributeType.GetContainerNameForAttributeType();
				// Only the first child's name is checked, and it is read as a JProperty, so the
				// container is expected to be an object whose first property is the typed value.
				var containerName = ((JProperty)jContainer.First()).Name;
				if (!containerName.EqualsInsensitive(expectedContainerNameForAttribute))
				{
					var ex = new MalformedBootstrapException(
						"007",
						string.Format(
							"Value container for attribute {0} with type '{1}' should be named '{2}', but got: '{3}'",
							attribute.Name,
							attribute.AttributeType, expectedContainerNameForAttribute, containerName))
						{ Parameters = new string[] { attribute.Name, attribute.AttributeType.ToString(), expectedContainerNameForAttribute, containerName }};
					throw ex;
				}

				var token = jContainer.GetValueIgnoreCase(expectedContainerNameForAttribute);
				// Numbers are written with the invariant culture, so the invariant parse reads them back.
				if (token.Type == JTokenType.Float || token.Type == JTokenType.Integer)
				{
					// An integer token such as 2 becomes "2", which the decimal branch also
					// accepts, so a DECIMAL attribute may be given a whole number.
					return ((JValue)token).ToString(CultureInfo.InvariantCulture);
				}

				// For a string token, ToString returns the bare text without JSON quotes.
				return token.ToString();
			}
		}

		/// <summary>
		/// Callers pass a non-null container, since a null one never reaches the container path;
		/// the exception is returned for the caller to throw.
		/// </summary>
		private MalformedBootstrapException GetExceptionForConainerObject(string name, object value)
		{
			var ex = new MalformedBootstrapException(
				"006",
                string.Format("Incorrect container object for attribute: '{0}' : '{1}'", name, value)) { Parameters = new string[] { name, value.ToString() }};
			return ex;
		}

		/// <summary>
		/// formatMessage is appended directly after the value, which is why callers start it with
		/// ". "; it is left out of Parameters.
		/// </summary>
		private MalformedBootstrapException GetExceptionForAttributeType(string typeName, string attributeName, string value, string formatMessage = "")
		{
			var ex = new MalformedBootstrapException(
				"009",
				string.Format(
					"Expected {0} type for attribute name '{1}' but got incorrect value: {2}{3}", typeName, attributeName, value, formatMessage))
				{ Parameters = new string[] { typeName, attributeName, value }};

			return ex;
		}

		/// <summary>
		/// The reference type name is matched case-sensitively and the uuid ignoring case. A
		/// missing type raises MissingRuleBaseItemException "002" and a missing uuid raises "008".
		/// The uuid is returned as spelled in the rulebase, not as supplied.
		/// </summary>
		private string GetUuidForReferenceAttribute(SyncResult currentRulebase, string referenceUuid, string referenceName)
		{
			var referenceType = currentRulebase.ReferenceData.SingleOrDefault(r => r.Name.Equals(referenceName));
			if (referenceType == null)
			{
				var ex = new MissingRuleBaseItemException("002", string.Format("There is no reference model for name {0}", referenceName)) { Parameters = new string[] { referenceName } };
				throw ex;
			}
			var reference = referenceType.ReferenceData.SingleOrDefault(r => r.Uuid.EqualsInsensitive(referenceUuid));
			if (reference == null)
			{
				var ex = new MalformedBootstrapException("008", string.Format("There is no reference uuid value {0} for reference name {1}", referenceUuid, referenceName)) { Parameters = new string[] { referenceUuid, referenceName } };
				throw ex;
			}
			return reference.Uuid;
		}
	}
}
