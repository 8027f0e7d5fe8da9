/*
 * Records one session snapshot as plain properties: a time stamp, case and rulebase counts, the
 * database size as a string, and integer ids named for device and software records.
 */
using System;
using Common.Core.Repositories;

namespace JalleTro.Domain
{
    public class DeviceSessionEntity : Entity
    {
        public DateTime TimeStamp { get; set; }
        public int NumberOfCases { get; set; }
        public int NumberOfRulebases { get; set; }
        public string DatabaseSize { get; set; }
        public int DeviceInfoId { get; set; }
        public int SoftwareInfoId { get; set; }
    }
}
