/*
 * Plain data holders: a UUID with its list of reference data definitions, and a code paired with a
 * translation.
 */
using System.Collections.Generic;


namespace JalleTro.Engine.Wrapper
{
    public class HostReferenceDataModel
    {
        public string Uuid { get; set; }
        public IList<HostReferenceDataDefinition> ReferenceData { get; set; }
    }

    public class TranslationsObject 
    {
        public string Code { get; set; }
        public string Translation { get; set; }
    }
}
