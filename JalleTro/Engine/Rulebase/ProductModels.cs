using System.Collections.Generic;
using Newtonsoft.Json;

namespace JalleTro.Engine
{
    /// <summary>
    /// A product, known by the uuid of its item in the products reference data, with the benefits
    /// it offers to each life role.
    /// </summary>
    public class ProductDefinitionModel
    {
        public string ReferenceDataUuid { get; set; }
        public IList<ProductLifeDefinitionModel> Life { get; set; }
    }

    /// <summary>
    /// The part of a product for one life role (the role's reference data uuid).
    /// </summary>
    public class ProductLifeDefinitionModel
    {
        public string ReferenceDataUuid { get; set; }
        public IList<BenefitDefinitionModel> Benefits { get; set; }
    }

    public class BenefitDefinitionModel
    {
        public string Uuid { get; set; }
        public string ReferenceDataUuid { get; set; }
        public IList<VulnerabilityModel> Vulnerabilities { get; set; }
    }

    /// <summary>
    /// A risk area the benefit is vulnerable to; the drill-down forms of that area are asked when
    /// the condition holds.
    /// </summary>
    public class VulnerabilityModel : HasConditionalObject
    {
        public IdentifiableModel RiskArea { get; set; }

        [JsonProperty("formConditionalObject")]
        public ConditionalObjectModel ConditionalObject { get; set; }
    }
}
