/*
 * Records the outcome of a rulebase sync as a row that also serves as an IRulebaseSyncResult.
 * RulebaseUuid and CreateDate are indexed under both attribute sets; Uuid is a Guid, while
 * RulebaseUuid stays a string.
 */
using System;
using Common.Core.Repositories;
using JalleTro.Engine.Interface;

namespace JalleTro.Core
{
    public class RulebaseSyncEntity : Entity, IRulebaseSyncResult
    {
        public string RulebaseName { get; set; }
        public string RulebaseVersion { get; set; }
        [Indexed]
        [SQLite.Net.Attributes.Indexed]
        public string RulebaseUuid { get; set; }
        public string Forms { get; set; }
        public Guid Uuid { get; set; }
        public string Languages { get; set; }
        [SQLite.Net.Attributes.Indexed]
        [Indexed]
        public DateTime CreateDate { get; set; }
    }
}
