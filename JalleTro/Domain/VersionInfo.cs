/*
 * Version snapshot for the API, filled from SoftwareInfoEntity by ToApiResult with the timestamp
 * already in local time.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;

namespace JalleTro.Domain
{
    public class VersionInfo
    {
        /// <summary>
        /// Json.NET serializes this as an ISO 8601 string.
        /// </summary>
        [JsonConverter(typeof(IsoDateTimeConverter))]
        public DateTime TimeStamp { get; set; }

        public string RulebaseName { get; set; }

        public string RulebaseVersion { get; set; }

        public string RulebaseUuid { get; set; }

        public string RulebaseHash { get; set; }

        public string ApiVersion { get; set; }

        public string UiVersion { get; set; }

        public string OsVersion { get; set; }
    }
}
