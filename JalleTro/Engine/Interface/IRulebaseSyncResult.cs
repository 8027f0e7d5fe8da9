namespace JalleTro.Engine.Interface
{
    /// <summary>
    /// The rulebase sync result returned from syncRulebaseV5
    /// </summary>
    public interface IRulebaseSyncResult
    {
        /// <summary>
        /// Identifying metadata of a synced rulebase, implemented by RulebaseSyncJsonModel.
        /// </summary>
        string RulebaseVersion { get; set; }

        string RulebaseUuid { get; set; }

        string RulebaseName { get; set; }
    }
}
