/*
 * Stored row for one synced rulebase that also serves as a sync result. Uuid is an internal Guid
 * naming the form stream, separate from RulebaseUuid, while Languages and Forms hold serialized
 * text.
 */
using System;
using Common.Core.Repositories;
using JalleTro.Engine.Interface;
using SQLite;

namespace JalleTro.Core
{
    public class RulebaseSyncEntity : Entity, IRulebaseSyncResult
    {
        public string RulebaseName { get; set; }

        public string RulebaseVersion { get; set; }

        [SQLite.Indexed]
        [Common.Core.Repositories.Indexed]
        public string RulebaseUuid { get; set; }

        public string Forms { get; set; }

        public Guid Uuid { get; set; }

        public string Languages { get; set; }

        [Common.Core.Repositories.Indexed]
        [SQLite.Indexed]
        public DateTime CreateDate { get; set; }
    }
}
