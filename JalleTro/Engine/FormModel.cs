using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace JalleTro.Engine
{
    /// <summary>
    /// The JSON names differ from the member names, for example "BASE_FORM" maps to BaseForm. Only
    /// the EnumMember values appear on the wire.
    /// </summary>
    [JsonConverter(typeof(EnumMemberStringEnumConverter))]
    public enum FormDefinitionType
    {
        [EnumMember(Value = "BASE_FORM")]
        BaseForm,
        [EnumMember(Value = "DRILLDOWN_FORM")]
        DrilldownForm,
        [EnumMember(Value = "BOOTSTRAP_FORM")]
        BootstrapForm,
        [EnumMember(Value = "CASE_FORM")]
        CaseForm,
        // A popup is a type of its own: its answers belong to the product behind its drill-down
        // index, while drill-down forms answer on the life.
        Popup,

        // Names the engine code uses. Application forms are the base forms.
        Application = BaseForm,
        Bootstrap = BootstrapForm,
        Ddf = DrilldownForm,
        DrillDownForm = DrilldownForm
    }

    [JsonConverter(typeof(EnumMemberStringEnumConverter))]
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
        DHRequest,

        // Names the engine code uses; a drill-down element is the placeholder of a drill-down form.
        Form = BaseForm,
        Base = BaseForm,
        Drilldown = DrilldownForm,
        Placeholder = DrilldownForm
    }
}
