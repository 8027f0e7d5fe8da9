/*
 * Gathers device info, statistics, the version history and the error entries into one log payload
 * for JSON output.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using static JalleTro.Core.CommunicationProtocol;

namespace JalleTro.Domain
{
    public class LogOutputModel
    {
        /// <summary>
        /// IsoDateTimeConverter writes this timestamp in ISO 8601 form, taking precedence over the
        /// day.month.year format in CommunicationProtocol.Settings.
        /// </summary>
        [JsonConverter(typeof(IsoDateTimeConverter))]
        public DateTime TimeStamp { get; set; }
        public DeviceInfo DeviceInfo { get; set; }
        public StatisticsInfo StatisticsInfo { get; set; }
        public IList<VersionInfo> VersionInfoLog { get; set; }
        public IList<MagnumError> MagnumErrorList { get; set; }
    }
}
