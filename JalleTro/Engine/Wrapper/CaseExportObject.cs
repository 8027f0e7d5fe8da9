/*
 * Carries one case's identifiers, status, timestamps, engine version and case model text for JSON
 * export.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace JalleTro.Engine.Wrapper
{
    public class CaseExportObject
    {
        public string CaseId { get; set; }

        public string Status { get; set; }

        /// <summary>
        /// Both dates are written and read as ISO 8601 text.
        /// </summary>
        [JsonConverter(typeof(IsoDateTimeConverter))]
        public DateTime CreationDate { get; set; }

        [JsonConverter(typeof(IsoDateTimeConverter))]
        public DateTime UpdateDate { get; set; }

        public string EngineVersion { get; set; }

        public string CaseModel { get; set; }
    }
}
