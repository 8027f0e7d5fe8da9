using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace JalleTro.Engine
{
    /// <summary>
    /// The definition of the case data: a flat list of entity definitions, each pointing at its
    /// parent by ParentUuid. The first data model of a rulebase is its root.
    /// </summary>
    public class DataModel
    {
        public IList<EntityDefinitionModel> EntityDefinitions { get; set; }
    }

    public class EntityDefinitionModel : IdentifiableModel
    {
        public string ParentUuid { get; set; }
        public IList<AttributeDefinitionModel> AttributeDefinitions { get; set; }

        /// <summary>
        /// A repeating entity can have several instances under its parent.
        /// </summary>
        public bool Repeating { get; set; }

        /// <summary>
        /// A dictionary entity is specialised by the classifier held in its "type" attribute; each
        /// specialisation is an entity definition of its own with that ClassifierUuid.
        /// </summary>
        public bool Dictionary { get; set; }

        public bool CheckDuplicates { get; set; }
        public string ClassifierTypeUuid { get; set; }
        public string ClassifierUuid { get; set; }
        public string ParentClassifierTypeUuid { get; set; }
        public DuplicatesDecisionType DuplicatesDecisionType { get; set; }
        public UniquenessCheckType UniquenessCheckType { get; set; }
    }

    public class AttributeDefinitionModel : IdentifiableModel
    {
        public AttributeType AttributeType { get; set; }

        /// <summary>
        /// The reference data type (or, for a dictionary, the classifier type) a reference
        /// attribute takes its values from.
        /// </summary>
        public IdentifiableModel ReferenceDataType { get; set; }

        /// <summary>
        /// Set when the value is calculated by a rule instead of being answered.
        /// </summary>
        public CalculationRuleModel CalculationRule { get; set; }

        /// <summary>
        /// The links by which a value of this attribute discloses an instance of another entity.
        /// </summary>
        public IList<DisclosureDependencyLinkModel> DisclosureDependencyLinks { get; set; }

        /// <summary>
        /// Named ranges that rules and conditions check values against.
        /// </summary>
        public IList<IAttributeRangeModel> Ranges { get; set; }

        /// <summary>
        /// Set on reference attributes, whose answers are items of ReferenceDataType.
        /// </summary>
        public bool Reference { get; set; }

        /// <summary>
        /// The value identifies the instance outside the engine (an id of the host).
        /// </summary>
        public bool ExternalId { get; set; }

        /// <summary>
        /// Reference values that may be chosen only once across the instances of the entity.
        /// </summary>
        public IList<string> SingleUseValues { get; set; }

        public bool IsForSingleUse()
        {
            return SingleUseValues != null && SingleUseValues.Any();
        }

        /// <summary>
        /// Finds the activation value of this attribute's link that discloses destinationUuid into
        /// the destination attribute; null when no link of activationAttributeUuid does.
        /// Values held as JSON objects are compared and returned by their "uuid".
        /// </summary>
        public object GetActivationUuidByDestinationUuid(SyncResult rulebase, string destinationUuid, string activationAttributeUuid, string destinationAttributeUuid)
        {
            var link = DisclosureDependencyLinks?.FirstOrDefault(l =>
                string.Equals(l.ActivationAttributeUuid, activationAttributeUuid, System.StringComparison.OrdinalIgnoreCase) &&
                string.Equals(l.DestinationAttributeUuid, destinationAttributeUuid, System.StringComparison.OrdinalIgnoreCase) &&
                string.Equals(GetUuid(l.DestinationValue), destinationUuid, System.StringComparison.OrdinalIgnoreCase));

            return link == null ? null : GetUuid(link.ActivationValue);
        }

        private static string GetUuid(object value)
        {
            return value is JObject jValue ? (string)jValue["uuid"] : value?.ToString();
        }
    }

    public class CalculationRuleModel
    {
        public RuleType Type { get; set; }

        /// <summary>
        /// The JavaScript whose completion value is the calculated value.
        /// </summary>
        public string Script { get; set; }

        /// <summary>
        /// The attributes the script reads; a change of one of them queues the calculation again.
        /// </summary>
        public IList<string> AttributeDependencies { get; set; }
    }
}
