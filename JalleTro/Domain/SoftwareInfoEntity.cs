/*
 * Stores a time-stamped snapshot of a rulebase's name, version, UUID and hash alongside API, UI
 * and OS version strings, with no behaviour beyond its properties.
 */
using System;
using Common.Core.Repositories;

namespace JalleTro.Domain
{
    public class SoftwareInfoEntity : Entity
    {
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
