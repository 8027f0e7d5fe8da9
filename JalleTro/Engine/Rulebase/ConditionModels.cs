using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace JalleTro.Engine
{
    /// <summary>
    /// A condition: its groups are ORed; within a group the rows are combined by the group's
    /// operator.
    /// </summary>
    public class ConditionalObjectModel
    {
        public IList<ConditionGroupModel> ConditionGroups { get; set; }

        /// <summary>
        /// False when no group holds a row, so there is nothing to evaluate.
        /// </summary>
        public bool hasConditions()
        {
            return ConditionGroups != null && ConditionGroups.Any(g => g.Conditions != null && g.Conditions.Any());
        }
    }

    public class ConditionGroupModel
    {
        public ConditionGroupOperator Operator { get; set; }
        public IList<ConditionRowModel> Conditions { get; set; }
    }

    /// <summary>
    /// Compares the values of one attribute with the values or the range of the definitions.
    /// </summary>
    public class ConditionRowModel
    {
        public string AttributeDefinitionUuid { get; set; }
        public ConditionOperator Operator { get; set; }
        public IList<ConditionDefinitionModel> ConditionDefinitions { get; set; }
    }

    public class ConditionDefinitionModel
    {
        public object Value { get; set; }
        public IAttributeRangeModel Range { get; set; }
    }

    /// <summary>
    /// Conditions that apply when the product of the life has the benefit; all of them must hold.
    /// </summary>
    public class BenefitConditionModel
    {
        public string BenefitUuid { get; set; }
        public IList<ConditionalObjectModel> Conditions { get; set; }
    }

    /// <summary>
    /// A disclosure dependency link: when the activation attribute takes the activation value (and
    /// the condition holds), an instance whose destination attribute has the destination value is
    /// disclosed. The values are either plain values or JSON objects with a "uuid".
    /// </summary>
    public class DisclosureDependencyLinkModel : HasConditionalObject
    {
        public string ActivationAttributeUuid { get; set; }
        public object ActivationValue { get; set; }
        public string DestinationAttributeUuid { get; set; }
        public object DestinationValue { get; set; }

        [JsonProperty("formConditionalObject")]
        public ConditionalObjectModel ConditionalObject { get; set; }
    }
}
