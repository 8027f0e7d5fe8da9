/*
 * Stores cases as CaseModelEntity, adding uuid lookup and removal, case headers, creation date,
 * life index updates, whole-entity replacement and a case count.
 */
using System;
using System.Collections.Generic;
using Common.Core.Repositories;
using JalleTro.Engine.Wrapper;

namespace JalleTro.Core
{
    public interface ICaseRepository : IRepository<CaseModelEntity, IDataAccess>
    {
        int GetIdByUuid(string uuid);

        void RemoveByUuid(string uuid);

        IList<CaseHeader> GetCaseHeaders();

        CaseHeader GetCaseHeader(string uuid);

        /// <summary>
        /// The result is a nullable DateTime, so a lookup can yield no date.
        /// </summary>
        DateTime? GetCreateDateByUuid(string uuid);

        void UpdateCaseLifeIndex(string uuid, int index);

        void Replace(CaseModelEntity caseModelEntity);

        int GetCaseCount();
    }
}
