using System.Collections.Generic;

namespace JalleTro.Engine
{
    /// <summary>
    /// A set of mappings between attributes whose answers may be reused for one another.
    /// </summary>
    public class ReusableDataMappingSetModel
    {
        public IList<ReusableDataMappingModel> AttributeMappings { get; set; }
    }

    /// <summary>
    /// Attributes that hold the same data, so an answer to one of them can be reused for the
    /// others.
    /// </summary>
    public class ReusableDataMappingModel
    {
        public IList<ReusableDataMappingAttributeModel> AttributeDefinitions { get; set; }
    }

    public class ReusableDataMappingAttributeModel
    {
        public string AttributeDefinitionUuid { get; set; }
    }
}
