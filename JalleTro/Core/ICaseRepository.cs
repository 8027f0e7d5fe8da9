/*
 * Persists case entities through the common repository base and adds lookups by uuid, header
 * listing, create date, life index updates, whole-entity replacement and a case count.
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

        DateTime? GetCreateDateByUuid(string uuid);

        void UpdateCaseLifeIndex(string uuid, int index);
        void Replace(CaseModelEntity caseModelEntity);
        int GetCaseCount();
    }
}
