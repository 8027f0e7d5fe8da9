/*
 * Turns a case's data model into a JSON submission package. A recursive walk starts at the root
 * entity, adds one attribute object per non-calculated source into a single BulkSubmitObject, and
 * gives each one a dotted locator path. Dictionary entity uuids from the rulebase root data model
 * are computed once and steer how those locators are formed. The composite variant wraps the
 * package with device hardware and software data. It also includes a SHA-1 of the serialized
 * software data. All output goes through Serialize, which omits null properties.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common.Core;
using Common.Core.Logging;
using JalleTro.Core;
using JalleTro.Domain;
using JalleTro.Engine.Interface;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace JalleTro.Engine.Wrapper
{
  public class SubmissionPackageBuilder : ISubmissionPackageBuilder
  {
    private static readonly ILogger Logger = LogManager.GetLogger<SubmissionPackageBuilder>();

    private readonly ILoggingPersistedService loggingPersistedService;
    private readonly ICryptoService cryptoService;

    public SubmissionPackageBuilder(ILoggingPersistedService loggingPersistedService, ICryptoService cryptoService)
    {
      this.loggingPersistedService = loggingPersistedService;
      this.cryptoService = cryptoService;
    }

    /// <summary>
    /// The data package is built first, then wrapped with device data, and the whole composite is
    /// serialized once.
    /// </summary>
    public string GetCompositeSubmissionForCaseModel(CaseModel caseModel, IRulebaseSyncResult syncResult, bool shouldIncludeUuid = true)
    {
      var submissionPackage = this.GetSubmissionDataPackage(caseModel, syncResult, shouldIncludeUuid);
      var compositePackage = this.BuildCompositeSubmissionPackage(caseModel, submissionPackage);

      return this.Serialize(compositePackage);
    }

    public string GetSubmissionForCaseModel(CaseModel caseModel, IRulebaseSyncResult syncResult, bool shouldIncludeUuid = true)
    {
      var submissionPackage = this.GetSubmissionDataPackage(caseModel, syncResult, shouldIncludeUuid);

      return this.Serialize(submissionPackage);
    }

    private CompositeSubmissionDataPackage BuildCompositeSubmissionPackage(CaseModel caseModel, SubmissionDataPackage submissionPackage)
    {
      var deviceInfo = this.loggingPersistedService.GetDeviceInfo();
      // The software info fills DeviceSoftware, and its serialized JSON is hashed with SHA-1 into
      // DeviceSoftwareHash. Changing DeviceSoftware properties or the Serialize settings therefore
      // changes the hash.
      var softwareInfo = this.loggingPersistedService.GetLatestSoftwareInfo();
      // SubmittedBy takes the "Agency" attribute value; if the attribute or its value is missing,
      // it becomes an empty string.
      var userName = caseModel.DataModel.GetAttributeByName("Agency")?.Value?.ToString();

      // Device Software attributes
      var softwareData = new DeviceSoftware
      {
        ApiVersion = softwareInfo.ApiVersion,
        UiVersion = softwareInfo.UiVersion,
        RulebaseName = softwareInfo.RulebaseName,
        RulebaseVersion = softwareInfo.RulebaseVersion,
        RulebaseUuid = softwareInfo.RulebaseUuid,
        OsVersion = softwareInfo.OsVersion
      };

      // Device Hardware attributes
      var hardwareData = new DeviceHardware
      {
        Model = deviceInfo.Model,
        Manufacturer = deviceInfo.Manufacturer,
        Platform = deviceInfo.Platform,
        Idiom = deviceInfo.Idiom,
        DeviceName = deviceInfo.DeviceName,
        ScreenWidth = deviceInfo.ScreenWidth.ToString(),
        ScreenHeight = deviceInfo.ScreenHeight.ToString(),
        ScreenDensity = deviceInfo.ScreenDensity.ToString()
      };

      // Device data attributes
      var deviceData = new DeviceData
      {
        Submitted = DateTime.Now,
        SubmittedBy = userName ?? string.Empty,
        ExternalCaseId = submissionPackage.ExternalCaseUuid,
        Identifier = deviceInfo.UniqueId,
        DeviceHardwareAttributes = JsonExtensions.GetOrderedPropertyNamesOf<DeviceHardware>(),
        DeviceHardware = hardwareData,
        DeviceSoftwareHash = this.cryptoService.ComputeSha1(this.Serialize(softwareData)),
        DeviceSoftwareAttributes = JsonExtensions.GetOrderedPropertyNamesOf<DeviceSoftware>(),
        DeviceSoftware = softwareData
      };

      var result = new CompositeSubmissionDataPackage
      {
        DeviceData = deviceData,
        SubmissionData = submissionPackage
      };

      return result;
    }

    private IList<string> BuildListWithDictionaryEntityUuids(IRulebaseSyncResult syncResult)
    {
      // Keeps the uuids of entity definitions flagged as dictionaries; BuildEntityLocator compares
      // entities against them case-insensitively.
      var dictionaryEntityUuids = (syncResult as SyncResult)
        .GetRootDataModel()
        .EntityDefinitions
        .Where(e => e.Dictionary)
        .Select(e => e.Uuid)
        .ToList();

      return dictionaryEntityUuids;
    }

    private SubmissionDataPackage GetSubmissionDataPackage(CaseModel caseModel, IRulebaseSyncResult syncResult, bool shouldIncludeUuid)
    {
      var dictionaryEntities = this.BuildListWithDictionaryEntityUuids(syncResult);

      var data = new BulkSubmitObject
      {
        Attributes = new List<BulkSubmitAttributeObject>()
      };
      // A single BulkSubmitObject collects every attribute of the case, and the root data model
      // name is the first locator segment.
      this.ProcessAttributesAndChildEntities(data, caseModel.DataModel, dictionaryEntities, caseModel.DataModel.Name, (SyncResult)syncResult);

      // When shouldIncludeUuid is false, RulebaseUuid is null, so Serialize leaves it out of the
      // JSON entirely.
      return new SubmissionDataPackage
      {
        LanguageCode = caseModel.Language,
        ExternalCaseUuid = caseModel.Uuid,
        RulebaseName = syncResult.RulebaseName,
        RulebaseUuid = shouldIncludeUuid
          ? caseModel.RulebaseUuid
          : null,
        DataPackages = new List<BulkSubmitObject> { data }
      };
    }

    /// <summary>
    /// Emits a DataEntity's own attributes before descending. Containers flagged
    /// IsSingleDuplicateDecision are collapsed by type in ProcessSingleDecision; everything else
    /// walks its children generically.
    /// </summary>
    private void ProcessAttributesAndChildEntities(
      BulkSubmitObject submitObject,
      DataEntityBase entity,
      IList<string> dictionaryEntities,
      string prefix,
      SyncResult rulebase)
    {
      var dataEntity = entity as DataEntity;
      if (dataEntity?.Attributes != null && dataEntity.Attributes.Any())
      {
        foreach (var attribute in dataEntity.Attributes)
        {
          this.ProcessEntityAttribute(attribute, submitObject, dataEntity, prefix);
        }
      }

      var entityContainer = entity as DataEntityContainer;
      if (entityContainer != null && entityContainer.IsSingleDuplicateDecision)
      {
        this.ProcessSingleDecision(entityContainer, submitObject, dictionaryEntities, prefix, rulebase);
      }
      else
      {
        this.ProcessDataEntityChildElements(entity, submitObject, dictionaryEntities, prefix, rulebase);
      }
    }

    private void ProcessDataEntityChildElements(
      DataEntityBase entity,
      BulkSubmitObject submitObject,
      IList<string> dictionaryEntities,
      string prefix,
      SyncResult rulebase)
    {
      var childElements = entity.GetChildElements();
      if (childElements != null && childElements.Any())
      {
        // The counter is incremented only for children that are not skipped, so indices count
        // non-empty siblings. Example: children [empty A, B, C] give B index 0 and C index 1.
        var duplicateNameCounter = 0;
        foreach (var childElement in childElements)
        {
          var asEntity = childElement as DataEntity;
          if (asEntity != null && asEntity.IsEmpty())
          {
            // skip empty entities #BOOTSTRAP-53
            Logger.Warn($"DataEntity is empty '{asEntity.Name}', index: {asEntity.RepeatableIndex}");
            continue;
          }

          var childElementPrefix = this.BuildEntityLocator(childElement, duplicateNameCounter++, prefix, dictionaryEntities);
          this.ProcessAttributesAndChildEntities(submitObject, childElement, dictionaryEntities, childElementPrefix, rulebase);
        }
      }
    }

    private void ProcessEntityAttribute(DataAttribute attribute, BulkSubmitObject submitObject, DataEntity dataEntity, string prefix)
    {
      // The attribute is skipped in three cases: it is null; its value is null and no source marks
      // an empty value; or it is the entity's external attribute (case-insensitive), which appears
      // in the locator instead. A warning is logged only when the value is null.
      if (attribute == null || (attribute.Value == null &&
        !attribute.Sources.Any(s => s.EmptyValue)
        || !string.IsNullOrEmpty(dataEntity.ExternalAttributeName)
        && dataEntity.ExternalAttributeName.EqualsInsensitive(attribute.Name)))
      {
        if (attribute?.Value == null)
        {
          Logger.Warn(string.Format("Null attribute value during SDP build: name:{0} ; sourceType:{1} ; definition:{2}", attribute?.Name, attribute?.Sources?.FirstOrDefault()?.SourceType, attribute?.DefinitionUuid));
        }

        return;
      }

      // One entry per non-calculated source, so an attribute with two such sources yields two
      // entries with the same locator and different question uuids.
      foreach (var source in attribute.Sources)
      {
        if (source.SourceType == AttributeSourceType.Calculated)
        {
          continue;
        }

        var attributeObject = new BulkSubmitAttributeObject
        {
          Attribute = this.BuildAttributeLocator(attribute, prefix),
          AttributeDefinitionUuid = attribute.DefinitionUuid,
          QuestionDefinitionUuid = source.QuestionUuid,
          Value = this.GetFormattedValueForAttribute(attribute, source),
          Ddl = source.SourceType == AttributeSourceType.DDL
        };

        submitObject.Attributes.Add(attributeObject);
      }
    }

    private void ProcessSingleDecision(DataEntityContainer dataEntityContainer, BulkSubmitObject submitObject,
      IList<string> dictionaryEntities, string prefix, SyncResult rulebase)
    {
      // Instances are grouped by their type attribute value, with missing types sharing a null
      // key. In each group, the instance with the most attributes is emitted fully under index
      // entityCounter. The other instances add only their type attribute under that locator,
      // unless their type equals the rulebase's unrecognized reference, case-insensitively. Such
      // instances get the next index and are emitted fully. Example: a group with one unrecognized
      // extra uses [0] and [1], and the next group starts at [2].
      var decisionGroups = dataEntityContainer.RepeatingInstances.GroupBy(e => e.GetTypeAttribute()?.Value as string).ToList();
      var unrecognizedType = rulebase.GetUnrecognizedReferenceForEntityUuid(dataEntityContainer.DefinitionUuid);

      var entityCounter = 0;
      foreach (var list in decisionGroups)
      {
        // OrderByDescending keeps the original order on ties, so the first instance with the
        // highest attribute count wins.
        var entityWithMostAttributes = list.ToList().OrderByDescending(e => e.Attributes.Count()).FirstOrDefault();
        var locator = this.BuildEntityLocator(entityWithMostAttributes, entityCounter, prefix, dictionaryEntities);
        this.ProcessAttributesAndChildEntities(submitObject, entityWithMostAttributes, dictionaryEntities, locator, rulebase);

        foreach (var entityToProcess in list.ToList())
        {
          if (ReferenceEquals(entityWithMostAttributes, entityToProcess))
          {
            continue;
          }

          var typeAttribute = entityToProcess.GetTypeAttribute();
          if (typeAttribute != null)
          {
            if (!string.Equals(unrecognizedType, typeAttribute.Value as string, StringComparison.OrdinalIgnoreCase))
            {
              this.ProcessEntityAttribute(typeAttribute, submitObject, entityToProcess, locator);
            }
            else
            {
              entityCounter++;
              var locatorInner = this.BuildEntityLocator(entityWithMostAttributes, entityCounter, prefix, dictionaryEntities);
              this.ProcessAttributesAndChildEntities(submitObject, entityToProcess, dictionaryEntities, locatorInner, rulebase);
            }
          }
        }

        entityCounter++;
      }
    }

    /// <summary>
    /// Builds the locator path for an entity. A container is checked first, so it is never treated
    /// as a repeatable instance. Examples with prefix "Case": repeatable "Policy" at index 2 gives
    /// "Case.Policy[2]"; with external attribute Ref="X" it gives "Case.Policy[Ref=X]". A
    /// non-dictionary container returns the prefix unchanged, or null when there is no prefix. A
    /// dictionary instance under prefix "Case.DMA" at index 1 gives "Case.DMA[1]".
    /// </summary>
    private string BuildEntityLocator(DataEntityBase entity, int index, string prefix, IList<string> dictionaryEntities)
    {
      var dataEntity = entity as DataEntity;
      var isDictionary = dictionaryEntities.Any(e => e.EqualsInsensitive(entity.DefinitionUuid));
      var isContainer = entity is DataEntityContainer;
      var isRepeatable = dataEntity != null && dataEntity.RepeatableIndex.HasValue;
      var isPrefixed = !string.IsNullOrEmpty(prefix);
      string path = null; // content to be joined with a prefix, if any

      if (isContainer && isDictionary)
      {
        // containers that are in dictionaries collate instances into a single container
        // example: DMA list
        path = entity.Name;
      }
      else if (isContainer)
      {
        // ordinary (non-dictionary) container -> do not add its name to path, it is optional,
        // since it can only have a single instance, and thus will not be distinguished from siblings
        // example: Life container
        path = null;
      }
      else if (isDictionary && isRepeatable)
      {
        // instances of a dictionary are distinguished by their index
        // additionally, the prefix of its parent container must not be used to prevent duplicate names
        isPrefixed = false;
        path = $"{prefix}[{index}]";
      }
      else if (isRepeatable)
      {
        // ordinary instances are distinguished by their uuids (computed from normalized classifiers)
        // and an alternative external attribute, if any
        var indexValue = index.ToString();
        if (!string.IsNullOrEmpty(dataEntity.ExternalAttributeName))
        {
          // SingleOrDefault throws if two attributes match the external name, and the cast
          // requires the value to be a string.
          var externalAttr = dataEntity.Attributes.SingleOrDefault(a =>
            a.Name.EqualsInsensitive(dataEntity.ExternalAttributeName));
          if (externalAttr != null)
          {
            indexValue = $"{dataEntity.ExternalAttributeName}={(string)externalAttr.Value}";
          }
        }
        path = $"{entity.Name}[{indexValue}]";
      }
      else
      {
        // entities (incl. non-dict. containers and instances)
        path = entity.Name;
      }

      // join path with prefix (always)
      if (isPrefixed)
      {
        path = path == null ? prefix : $"{prefix}.{path}";
      }

      return path;
    }

    private string BuildAttributeLocator(DataAttribute attribute, string prefix)
    {
      // Example: prefix "Case.Policy[2]" and attribute "Amount" give "Case.Policy[2].Amount".
      return $"{prefix}.{attribute.Name}";
    }

    private object GetFormattedValueForAttribute(DataAttribute attribute, DataAttributeSource source)
    {
      // A null value with an empty-value source serializes as {"emptyValue": true} instead of a
      // typed value.
      if (attribute.Value == null && source.EmptyValue)
      {
        return new JObject { { "emptyValue", true } };
      }
      var key = "";
      JToken value = null;

      // The data type selects the JSON key; a type not listed here yields an object with an
      // empty-string key and a null value.
      switch (attribute.DataType)
      {
        case AttributeDataType.String:
          key = "stringValue";
          value = attribute.Value?.ToString();
          break;
        case AttributeDataType.Date:
          key = "dateValue";
          value = this.GetFormattedDate(attribute);
          break;
        case AttributeDataType.PartialDate:
          key = "datePartialValue";
          value = this.GetFormattedDate(attribute, isPartial: true);
          break;
        case AttributeDataType.Integer:
          key = "intValue";
          value = attribute.Value?.GetDecimal();
          break;
        case AttributeDataType.Decimal:
          key = "decimalValue";
          value = attribute.Value?.GetDecimal();
          break;

        case AttributeDataType.Reference:
          key = "referenceDataValues";
          if (attribute.Value != null)
          {
            // Reference values are ';'-separated uuids, and empty segments are skipped, so "a;b;"
            // yields two objects. When DisclosedValue is non-empty, every uuid object carries that
            // same value as "code".
            var uuids = ((string)attribute.Value).Split(new[] { ';' });
            value = new JArray();
            var hasLinkedAttributes = !string.IsNullOrEmpty(source.DisclosedValue);
            foreach (var uuid in uuids)
            {
              if (string.IsNullOrEmpty(uuid))
              {
                continue;
              }
              var uuidObject = hasLinkedAttributes
                ? new JObject { { "uuid", uuid }, { "code", source.DisclosedValue } }
                : new JObject { { "uuid", uuid } };
              ((JArray)value).Add(uuidObject);
            }
          }

          break;
      }

      return new JObject { { key, value } };
    }

    private string GetFormattedDate(DataAttribute attribute, bool isPartial = false)
    {
      if (attribute.Value == null)
      {
        return null;
      }

      // A stored DateTime is used directly; otherwise the text is parsed with the default formats,
      // and unparseable text returns null.
      var value = attribute.Value as DateTime? ?? DateUtils.ParseDateWithDefaultFormats(attribute.Value.ToString());

      if (!value.HasValue)
      {
        return null;
      }

      // partial dates are represented by Date AttributeType but with no month and possibly no day, leading to DateTime values which are questionable
      // `Value` can be serialized as:
      //   - full date: DateTime
      //   - year-only: yyyy-01-01
      //   - year-month: yyyy-MM-01
      //
      // `DisclosedValue` often doesn't help. If the answer is 1925/02 [YYYY/MM], then Value=1925-02-01, DisplayText=1925-02-01, DisclosedValue=1925/02
      // etc

      var format = "yyyy-MM-dd";

      if (isPartial)
      {
        // The number of '/'-separated parts in DisclosedValue picks the precision: "1925" gives
        // yyyy and "1925/02" gives yyyy-MM. Three or more parts keep yyyy-MM-dd.
        switch (attribute.DisclosedValue.Split('/').Count())
        {
          case 1:
            format = "yyyy";
            break;
          case 2:
            format = "yyyy-MM";
            break;
        }
      }
      
      return value.Value.ToString(format);
    }

    private string Serialize(object obj)
    {
      // Settings are built per call; ignoring nulls keeps unset properties, such as an excluded
      // RulebaseUuid, out of the JSON.
      var settings = new JsonSerializerSettings
      {
        NullValueHandling = NullValueHandling.Ignore,
        ContractResolver = new JsonCamelCaseResolver()
      };

      var serialized = JsonConvert.SerializeObject(obj, Formatting.None, settings);

      return serialized;
    }
  }
}
