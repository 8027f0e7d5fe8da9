/*
 * Holds a synced rulebase as its identity strings plus raw JSON sections for forms, products, data
 * models, languages, reference data, messages, lookup tables, dictionary and properties.
 * GetFormObject gathers those JSON sections into one root object.
 */
using JalleTro.Engine.Interface;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace JalleTro.Engine.Wrapper
{
    /// <summary>
    /// Rulebase
    /// </summary>
    public class RulebaseSyncJsonModel : IRulebaseSyncResult
    {
        public string RulebaseName { get; set; }
        public string RulebaseVersion { get; set; }
        public string RulebaseUuid { get; set; }

        public JArray ApplicationForms { get; set; }
        public JArray BootstrapForms { get; set; }
        public JArray BaseForms { get; set; }
        public JArray DrilldownForms { get; set; }

        public JArray Products { get; set; }

        public JArray DataModels { get; set; }

        public JArray Languages { get; set; }
        public JArray ReferenceData { get; set; }
        /// <summary>
        /// UserMessages is the one section stored as an object rather than an array.
        /// </summary>
        public JObject UserMessages { get; set; }


        public JArray LookupTables { get; set; }
        public JArray Dictionary { get; set; }


        public JArray Properties { get; set; }

        /// <summary>
        /// Builds a fresh root object on every call, keyed by the property names. The name, version
        /// and uuid strings are left out, so only the twelve JSON sections appear.
        /// </summary>
        public JObject GetFormObject()
        {
            JObject rootObject = new JObject();

            rootObject.Add("ApplicationForms", ApplicationForms);
            rootObject.Add("BootstrapForms", BootstrapForms);
            rootObject.Add("BaseForms", BaseForms);
            rootObject.Add("DrilldownForms", DrilldownForms);
            rootObject.Add("Products", Products);
            rootObject.Add("DataModels", DataModels);
            rootObject.Add("Languages", Languages);
            rootObject.Add("ReferenceData", ReferenceData);
            rootObject.Add("UserMessages", UserMessages);
            rootObject.Add("LookupTables", LookupTables);
            rootObject.Add("Dictionary", Dictionary);
            rootObject.Add("Properties", Properties);

            return rootObject;
        }
    }
}
