/*
 * Adds raw SQL queries over the CaseModelEntity table to the generic Repository, addressing cases
 * by Uuid. The header queries select only the small columns, so listings never read the JSON
 * fields.
 */
using System.Collections.Generic;
using System.Linq;
using Common.Core.Repositories;
using JalleTro.Engine.Wrapper;

namespace JalleTro.Core
{
    public class CaseRepository : Repository<CaseModelEntity, IDataAccess>, ICaseRepository
    {
        /// <summary>
        /// The table name equals the entity class name, CaseModelEntity. It is joined into the SQL
        /// text, while values are passed as ? parameters.
        /// </summary>
        private readonly string table = typeof(CaseModelEntity).Name;

        public CaseRepository(IDataAccess unitOfWork) : base(unitOfWork)
        {
        }

        /// <summary>
        /// Orders newest first by CreateDate, mapping the selected columns onto CaseHeader.
        /// </summary>
        public IList<CaseHeader> GetCaseHeaders()
        {
            return UnitOfWork.PerformQuery<CaseHeader>(
                "SELECT Id, CaseStatus, UserData, Uuid, Language, RulebaseVersion, CreateDate, UpdateDate FROM " +
                this.table +
                " ORDER BY CreateDate DESC"
            ).ToList();
        }

        public CaseHeader GetCaseHeader(string uuid)
        {
            return UnitOfWork.PerformQuery<CaseHeader>(
                "SELECT Id, CaseStatus, UserData, Uuid, Language, RulebaseVersion, CreateDate, UpdateDate FROM " +
                this.table +
                " WHERE Uuid=?",
                uuid
            ).FirstOrDefault();
        }

        /// <summary>
        /// Null when no row matches; throws if the Uuid appears on more than one row.
        /// </summary>
        public System.DateTime? GetCreateDateByUuid(string uuid)
        {
            var cases = UnitOfWork.PerformQuery<CaseHeader>(
                "SELECT CreateDate FROM " + this.table + " WHERE Uuid=?",
                uuid
            );

            return cases.SingleOrDefault()?.CreateDate;
        }

        /// <summary>
        /// Any scalar result of zero or below comes back as -1, which SaveCase then stores as the
        /// entity Id.
        /// </summary>
        public int GetIdByUuid(string uuid)
        {
            var id = UnitOfWork.PerformScalarQuery("SELECT id FROM " + this.table + " WHERE Uuid=?",  uuid);

            return id <= 0 ? -1 : id;
        }

        public void RemoveByUuid(string uuid)
        {
            UnitOfWork.PerformNonResultQuery("DELETE FROM " + this.table + " WHERE Uuid=?", uuid);
        }

        public void UpdateCaseLifeIndex(string uuid, int index)
        {
            UnitOfWork.PerformNonResultQuery("UPDATE " + this.table + " SET LastLifeIndex=? WHERE Uuid=?", index, uuid);
        }

        public int GetCaseCount()
        {
            return UnitOfWork.PerformScalarQuery("SELECT COUNT(*) FROM " + this.table);
        }

        /// <summary>
        /// Deletes every row carrying the entity's Uuid before adding it, so afterwards the Uuid is
        /// held by the newly added row alone.
        /// </summary>
        public void Replace(CaseModelEntity caseModelEntity)
        {
            this.RemoveByUuid(caseModelEntity.Uuid);
            this.Add(caseModelEntity);
        }
    }
}
