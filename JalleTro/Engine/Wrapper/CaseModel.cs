/*
 * Carries one case's state as plain settable properties: its identifiers, language and rulebase
 * version, the data tree rooted in a DataEntity, the form, navigation and repeating-index models,
 * the last life index, and free-form status and user-data strings.
 */
using System.Collections.Generic;
using Common.Core.Extensions;
using JalleTro.Engine.Interface;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using JalleTro.Engine.Interface.Eligibility;

namespace JalleTro.Engine.Wrapper
{
    public class CaseModel : ICaseModel
    {
        public string Uuid { get; set; }
        public string Language { get; set; }
        public string RulebaseVersion { get; set; }
        public string RulebaseUuid { get; set; }

        public DataEntity DataModel { get; set; }
        public IList<FormNavigationModel> FormModels { get; set; }
        public IList<LifeNavigationModel> NavigationModels { get; set; }
        public IList<RepeatingIndexSequenceModel> IndexModels { get; set; }

        public int LastLifeIndex { get; set; }
        public string CaseStatus { get; set; }
        public string UserData { get; set; }
    }
}
