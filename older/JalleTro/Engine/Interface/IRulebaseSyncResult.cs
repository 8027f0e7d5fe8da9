/*
 * Identifies a synced rulebase by version, uuid and name.
 */
namespace JalleTro.Engine.Interface
{
    public interface IRulebaseSyncResult
    {
        string RulebaseVersion { get; set; }

        string RulebaseUuid { get; set; }

        string RulebaseName { get; set; }
    }
}
