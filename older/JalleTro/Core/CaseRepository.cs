/*
 * Repository for case rows that adds raw SQL queries keyed by Uuid on top of the generic
 * Repository base. Each query inserts the table name with string.Format and passes values as ?
 * parameters through the IDataAccess unit of work. Header queries read only the header columns,
 * leaving out the JSON columns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common.Core.Repositories;
using JalleTro.Engine.Interface;
using JalleTro.Engine.Wrapper;

namespace JalleTro.Core
{
    public class CaseRepository : Repository<CaseModelEntity, IDataAccess>, ICaseRepository
    {
        /// <summary>
        /// The table name is the entity class name, CaseModelEntity, and is inserted into every
        /// query below.
        /// </summary>
        private readonly string table = typeof (CaseModelEntity).Name;

        public CaseRepository(IDataAccess unitOfWork) : base(unitOfWork)
        {
        }

        public IList<CaseHeader> GetCaseHeaders()
        {
            // Lists the newest cases first. Only header columns are selected, so the large JSON
            // columns are not loaded.
            const string query = "SELECT Id, CaseStatus, UserData, Uuid, Language, RulebaseVersion, CreateDate, UpdateDate FROM {0} ORDER BY CreateDate DESC";

            return UnitOfWork.PerformQuery<CaseHeader>(string.Format(query, table)).ToList();
        }

        public CaseHeader GetCaseHeader(string uuid)
        {
            const string query = "SELECT Id, CaseStatus, UserData, Uuid, Language, RulebaseVersion, CreateDate, UpdateDate FROM {0} WHERE Uuid=?";

            return UnitOfWork.PerformQuery<CaseHeader>(string.Format(query, table), uuid).FirstOrDefault();
        }

        public DateTime? GetCreateDateByUuid(string uuid)
        {
            const string query = "SELECT CreateDate FROM {0} WHERE Uuid=?";

            // Only CreateDate is selected and mapped onto a CaseHeader. No row gives null, and
            // more than one row makes SingleOrDefault throw.
            return UnitOfWork.PerformQuery<CaseHeader>(string.Format(query, table), uuid).SingleOrDefault()?.CreateDate;
        }

        public int GetIdByUuid(string uuid)
        {
            const string query = "SELECT id FROM {0} WHERE Uuid=?";

            var id =  UnitOfWork.PerformScalarQuery(string.Format(query, table), uuid);

            // Any result of zero or less is reported as -1, which CasePersistedService treats as
            // no stored case.
            if (id <= 0)
                return -1;

            return id;
        }

        public void RemoveByUuid(string uuid)
        {
            const string query = "DELETE FROM {0} WHERE Uuid=?";

            UnitOfWork.PerformNonResultQuery(string.Format(query, table), uuid);
        }

        public void UpdateCaseLifeIndex(string uuid, int index)
        {
            const string query = "UPDATE {0} SET LastLifeIndex=? WHERE Uuid=?";

            UnitOfWork.PerformNonResultQuery(string.Format(query, table), index, uuid);
        }

        public int GetCaseCount()
        {
            const string query = "SELECT COUNT(*) FROM {0}";

            return UnitOfWork.PerformScalarQuery(string.Format(query, table));
        }

        public void Replace(CaseModelEntity caseModelEntity)
        {
            // The delete and the add run inside RunInTransation as one unit of work, so the
            // replacement row takes the place of the old one with the same Uuid.
            UnitOfWork.RunInTransation(() =>
            {
                //Delete item with same uuid
                RemoveByUuid(caseModelEntity.Uuid);
                //Add new id and item
                Add(caseModelEntity);
            });
        }
    }
}
