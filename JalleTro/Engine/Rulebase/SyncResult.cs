using System;
using System.Collections.Generic;
using System.Linq;
using JalleTro.Engine.Interface;

namespace JalleTro.Engine
{
    /// <summary>
    /// The typed rulebase. It is read back from the JSON that RulebaseSyncJsonModel.GetFormObject
    /// builds, so every section property carries the name of its JSON key. The three identifying
    /// values are not in that JSON and are set after reading.
    /// </summary>
    public class SyncResult : IRulebaseSyncResult
    {
        public string RulebaseName { get; set; }
        public string RulebaseVersion { get; set; }
        public string RulebaseUuid { get; set; }

        public IList<ApplicationFormModel> ApplicationForms { get; set; }
        public IList<FormDefinitionModel> BootstrapForms { get; set; }
        public IList<FormDefinitionModel> BaseForms { get; set; }
        public IList<DrillDownFormsDefinition> DrilldownForms { get; set; }
        public IList<ProductDefinitionModel> Products { get; set; }
        public IList<DataModel> DataModels { get; set; }
        public IList<LanguageModel> Languages { get; set; }
        public IList<ReferenceDataTypeModel> ReferenceData { get; set; }

        /// <summary>
        /// The messages shown to the user, kept as one reference data type whose items are the
        /// messages.
        /// </summary>
        public ReferenceDataTypeModel UserMessages { get; set; }

        public IList<LookupTableModel> LookupTables { get; set; }
        public IList<DictionaryModel> Dictionary { get; set; }
        public IList<RulebasePropertyModel> Properties { get; set; }
        public IList<ReusableDataMappingSetModel> ReusableDataMappingSets { get; set; }

        /// <summary>
        /// Finds an element definition by its uuid in any base, drill-down or bootstrap form, in
        /// that order; the first form holding the element wins. Null when no form holds it.
        /// </summary>
        public FormElementDefinitionModel GetElementDefinitionByElementUuid(string elementUuid)
        {
            var forms = BaseForms
                .Concat(DrilldownForms.SelectMany(d => d.FormActivationLinks.SelectMany(fa => fa.Forms)))
                .Concat(BootstrapForms);

            return forms
                .Select(f => f.MainSection.FindDefinition(d => string.Equals(d.Uuid, elementUuid, StringComparison.OrdinalIgnoreCase)))
                .FirstOrDefault(d => d != null);
        }
    }
}
