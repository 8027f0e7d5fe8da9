/*
 * Header data of a case: ids, language, rulebase version, status and user data, plus the update
 * and create dates, which Json.NET handles through CustomDateFormatConverter with the yyyy-MM-dd
 * format.
 */
using System;

using Newtonsoft.Json;
using JalleTro.Engine.Wrapper.Serialization;

namespace JalleTro.Engine.Wrapper
{
    public class CaseHeader
    {
        public int Id { get; set; }

        public string Uuid { get; set; }

        public string Language { get; set; }

        public string RulebaseVersion { get; set; }

        [JsonConverter(typeof(CustomDateFormatConverter), "yyyy-MM-dd")]
        public DateTime UpdateDate { get; set; }

        [JsonConverter(typeof(CustomDateFormatConverter), "yyyy-MM-dd")]
        public DateTime CreateDate { get; set; }

        public string CaseStatus { get; set; }

        public String UserData { get; set; }
    }
}
