/*
 * Stores one case model as a database row: its identity, language and rulebase references, two
 * timestamps, a life index and status, and several strings that hold the case's state. Uuid,
 * CreateDate and UpdateDate carry index attributes from both attribute sets, so lookups and
 * ordering on them can use an index.
 */
using System;
using Common.Core.Repositories;

namespace JalleTro.Core
{
    public class CaseModelEntity : Entity
    {
        [Indexed]
        [SQLite.Net.Attributes.Indexed]
        public string Uuid { get; set; }
        public string Language { get; set; }
        public string RulebaseVersion { get; set; }
        public string RulebaseUuid { get; set; }
        [Indexed]
        [SQLite.Net.Attributes.Indexed]
        public DateTime CreateDate { get; set; }
        [Indexed]
        [SQLite.Net.Attributes.Indexed]
        public DateTime UpdateDate { get; set; }
        public int LastLifeIndex { get; set; }
        public string CaseStatus { get; set; }
        public string UserData { get; set; }
        public string DataModel { get; set; }
        public string Forms { get; set; }
        public string Navigation { get; set; }
        public string Indexes { get; set; }
    }
}
