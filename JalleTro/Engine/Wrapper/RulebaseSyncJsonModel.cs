/*
 * Holds a synced rulebase: its name, version and uuid as strings, and each content section as a
 * raw Json.NET array, with user messages held as an object. GetFormObject gathers the fourteen
 * content sections into one JObject keyed by property name and leaves out name, version and uuid.
 */
using JalleTro.Engine.Interface;
using Newtonsoft.Json.Linq;

namespace JalleTro.Engine.Wrapper
{
    public class RulebaseSyncJsonModel : IRulebaseSyncResult
    {
        public string RulebaseName { get; set; }
        public string RulebaseVersion { get; set; }
        public string RulebaseUuid { get; set; }

        /// <summary>
        /// The content sections stay as raw JSON rather than typed models.
        /// </summary>
        public JArray ApplicationForms { get; set; }
        public JArray BootstrapForms { get; set; }
        public JArray BaseForms { get; set; }
        public JArray DrilldownForms { get; set; }
        public JArray Products { get; set; }
        public JArray DataModels { get; set; }
        public JArray Languages { get; set; }
        public JArray ReferenceData { get; set; }
        public JObject UserMessages { get; set; }
        public JArray LookupTables { get; set; }
        public JArray Dictionary { get; set; }
        public JArray Properties { get; set; }
        public JArray ReusableDataMappingSets { get; set; }
        public JArray DisclosureDependencyLinks { get; set; }

        /// <summary>
        /// Each call builds a new JObject whose keys are spelled exactly like the properties, in
        /// declaration order, so consumers can read sections by those names.
        /// </summary>
        public JObject GetFormObject()
        {
            var formObject = new JObject();
            formObject.Add("ApplicationForms", ApplicationForms);
            formObject.Add("BootstrapForms", BootstrapForms);
            formObject.Add("BaseForms", BaseForms);
            formObject.Add("DrilldownForms", DrilldownForms);
            formObject.Add("Products", Products);
            formObject.Add("DataModels", DataModels);
            formObject.Add("Languages", Languages);
            formObject.Add("ReferenceData", ReferenceData);
            formObject.Add("UserMessages", UserMessages);
            formObject.Add("LookupTables", LookupTables);
            formObject.Add("Dictionary", Dictionary);
            formObject.Add("Properties", Properties);
            formObject.Add("ReusableDataMappingSets", ReusableDataMappingSets);
            formObject.Add("DisclosureDependencyLinks", DisclosureDependencyLinks);
            return formObject;
        }
    }
}
