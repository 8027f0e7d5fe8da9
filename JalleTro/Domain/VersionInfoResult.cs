/*
 * Rulebase identity paired with an optional VersionInfo; every property starts null.
 */
namespace JalleTro.Domain
{
    public class VersionInfoResult
    {
        public string RulebaseName { get; set; } = null;
        public string RulebaseUuid { get; set; } = null;
        public string RulebaseVersion { get; set; } = null;
        public VersionInfo VersionInfo { get; set; } = null;
    }
}
