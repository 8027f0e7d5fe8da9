using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace JalleTro.Engine
{
    /// <summary>
    /// The JSON names differ from the member names, for example "BASE_FORM" maps to BaseForm. Only
    /// the EnumMember values appear on the wire.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum FormDefinitionType
    {
        [EnumMember(Value = "BASE_FORM")]
        BaseForm,
        [EnumMember(Value = "DRILLDOWN_FORM")]
        DrilldownForm,
        [EnumMember(Value = "BOOTSTRAP_FORM")]
        BootstrapForm,
        [EnumMember(Value = "CASE_FORM")]
        CaseForm
    }

    [JsonConverter(typeof(StringEnumConverter))]
    public enum ApplicationFormElementType
    {
        /// <summary>
        /// The same .NET name BaseForm serializes as "FORM" here but as "BASE_FORM" in
        /// FormDefinitionType.
        /// </summary>
        [EnumMember(Value = "FORM")]
        BaseForm,
        [EnumMember(Value = "DRILLDOWN")]
        DrilldownForm,
        [EnumMember(Value = "DH_REQUEST")]
        DHRequest
    }
}
