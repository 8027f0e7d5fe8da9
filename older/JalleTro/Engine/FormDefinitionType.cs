/*
 * Names the four kinds of form definition. StringEnumConverter reads and writes the EnumMember
 * texts, so FormDefinitionType.DrilldownForm appears in JSON as "DRILLDOWN_FORM" rather than under
 * its C# name.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace JalleTro.Engine
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum FormDefinitionType
    {
        [System.Runtime.Serialization.EnumMember(Value = "BASE_FORM")]
        BaseForm,
        [System.Runtime.Serialization.EnumMember(Value = "DRILLDOWN_FORM")]
        DrilldownForm,
        [System.Runtime.Serialization.EnumMember(Value = "BOOTSTRAP_FORM")]
        BootstrapForm,
        [System.Runtime.Serialization.EnumMember(Value = "CASE_FORM")]
        CaseForm
    }
}
