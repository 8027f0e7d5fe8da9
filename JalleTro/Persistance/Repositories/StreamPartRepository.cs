/*
 * Stores a session's data as chunks and reads them back. GetParts finds chunk metadata without
 * blobs, GetData then loads one chunk's bytes by Id, and GetSize sums the sizes. Cleanup drops
 * either every chunk not marked Keep or all chunks of one session.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JalleTro.Domain;
using Common.Core.Repositories;

namespace JalleTro.Persistance.Repositories
{
    public class StreamPartRepository : Repository<StreamPartEntity, IDataAccess>
    {
        private readonly string table = nameof(StreamPartEntity);

        public StreamPartRepository(IDataAccess unitOfWork) : base(unitOfWork)
        {
        }

        public virtual IList<StreamPartEntity> GetParts(Guid id)
        {
            // Selects only Id, Position and Size, so blobs stay unloaded until GetData asks for
            // one.
            return UnitOfWork.PerformQuery<StreamPartEntity>(
                "SELECT Id, Position, Size FROM " + table + " WHERE SessionId = ?"
                , id).ToList();
        }

        public virtual IList<StreamPartEntity> GetParts(Guid id, int position, int size)
        {
            var to = position + size;
            var from = position;
            // Overlap test for the range [position, position+size): with position 100 and size 50,
            // a chunk at 90 of size 20 matches, but one starting at 150 does not.
            return UnitOfWork.PerformQuery<StreamPartEntity>(
                "SELECT Id, Position, Size FROM " + table + " WHERE Position < ? AND Position + Size > ? AND SessionId = ?"
                , to, from, id).ToList();
        }

        public virtual byte[] GetData(int id)
        {
            // The Id must exist: with no row, FirstOrDefault gives null and reading Blob throws.
            return UnitOfWork.PerformQuery<StreamPartEntity>(
                "SELECT Id, Blob FROM " + table + " WHERE Id = ?"
                , id).FirstOrDefault().Blob;
        }

        public virtual int GetSize(Guid id)
        {
            return UnitOfWork.PerformQuery<Size>(
                "SELECT SUM(Size) AS Total FROM " + table + " WHERE SessionId = ?"
                , id).FirstOrDefault().Total;
        }

        public virtual void Insert(StreamPartEntity entity)
        {
            UnitOfWork.Add(entity);
        }

        public void Cleanup()
        {
            UnitOfWork.PerformNonResultQuery("DELETE FROM " + table + " WHERE Keep = 0");
        }

        public void Cleanup(Guid id)
        {
            UnitOfWork.PerformNonResultQuery("DELETE FROM " + table + " WHERE SessionId = ?", id);
        }

        public class Size
        {
            public int Total { get; set; }
        }
    }
}
