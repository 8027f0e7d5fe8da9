/*
 * Holds version data: API version, rulebase version, name and uuid, plus a VersionInfo object.
 */
using static JalleTro.Core.CommunicationProtocol;
using JalleTro.Domain;

namespace JalleTro.Core
{
    public class VersionModel
    {
        public string ApiVersion { get; set; }

        public string RulebaseVersion { get; set; }

        public string RulebaseName { get; set; }

        public string RulebaseUuid { get; set; }

        public VersionInfo VersionInfo { get; set; }
    }
}
