/*
 * Stored row for one case: identity and rulebase fields are plain columns, while the data model,
 * forms, navigation and indexes are held as JSON text that CasePersistedService writes and reads.
 */
using System;
using Common.Core.Repositories;
using SQLite;

namespace JalleTro.Core
{
    public class CaseModelEntity : Entity
    {
        // For easy searching, use Uuid in lookup instead of Id
        [Common.Core.Repositories.Indexed]
        [SQLite.Indexed]
        public string Uuid { get; set; }

        public string Language { get; set; }

        public string RulebaseVersion { get; set; }

        public string RulebaseUuid { get; set; }

        [SQLite.Indexed]
        [Common.Core.Repositories.Indexed]
        public DateTime CreateDate { get; set; }

        [SQLite.Indexed]
        [Common.Core.Repositories.Indexed]
        public DateTime UpdateDate { get; set; }

        /// <summary>
        /// Index of the last life the case was on; CaseRepository.UpdateCaseLifeIndex changes only
        /// this column and leaves the JSON columns untouched.
        /// </summary>
        public int LastLifeIndex { get; set; }

        public string CaseStatus { get; set; }

        public string UserData { get; set; }

        public string DataModel { get; set; }

        public string Forms { get; set; }

        public string Navigation { get; set; }

        public string Indexes { get; set; }
    }
}
