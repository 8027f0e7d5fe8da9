/*
 * Groups the device, statistics, version history and error list into one serializable log payload.
 */
using System;
using System.Collections.Generic;
using static JalleTro.Core.CommunicationProtocol;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace JalleTro.Domain
{
    public class LogOutputModel
    {
        /// <summary>
        /// IsoDateTimeConverter makes Json.NET write and read this value as an ISO 8601 string.
        /// </summary>
        [JsonConverter(typeof(IsoDateTimeConverter))]
        public DateTime TimeStamp { get; set; }

        public DeviceInfo DeviceInfo { get; set; }

        public StatisticsInfo StatisticsInfo { get; set; }

        public IList<VersionInfo> VersionInfoLog { get; set; }

        public IList<MagnumError> MagnumErrorList { get; set; }
    }
}
