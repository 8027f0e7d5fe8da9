/*
 * Pairs a rulebase's name, UUID and version with a nested VersionInfo record.
 */
namespace JalleTro.Domain
{
    public class VersionInfoResult
    {
        public string RulebaseName { get; set; }
        public string RulebaseUuid { get; set; }
        public string RulebaseVersion { get; set; }
        public VersionInfo VersionInfo { get; set; }
    }
}
