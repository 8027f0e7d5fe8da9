/*
 * Describes the software and rulebase versions in effect at one moment, as sent in error reports
 * and log output; its converter writes TimeStamp in ISO 8601 form.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace JalleTro.Domain
{
    public class VersionInfo
    {
        [JsonConverter(typeof(IsoDateTimeConverter))]
        public DateTime TimeStamp { get; set; }
        public string RulebaseName { get; set; }
        public string RulebaseVersion { get; set; }
        public string RulebaseUuid { get; set; }
        public string ApiVersion { get; set; }
        public string UiVersion { get; set; }
        public string OsVersion { get; set; }
    }
}
