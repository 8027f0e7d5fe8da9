/*
 * Plain data holder pairing the API version with the rulebase name, version and uuid plus a
 * VersionInfo value.
 */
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
