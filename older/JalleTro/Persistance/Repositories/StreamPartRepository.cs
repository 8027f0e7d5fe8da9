/*
 * Stores a byte stream as chunks grouped by session id and reads them back by range. Part queries
 * select only Id, Position and Size, so a chunk's Blob is loaded only when GetData fetches it by
 * id. GetSize sums a session's chunk sizes. Cleanup removes every chunk not marked Keep, or every
 * chunk of one session.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common.Core.Repositories;
using JalleTro.Domain;
using SQLite.Net;
using SQLite.Net.Attributes;

namespace JalleTro.Persistance.Repositories
{
    public class StreamPartRepository : Repository<StreamPartEntity, IDataAccess>
    {
        private readonly string table = typeof(StreamPartEntity).Name;

        public StreamPartRepository(IDataAccess unitOfWork) : base(unitOfWork)
        {
        }

        public virtual IList<StreamPartEntity> GetParts(Guid id)
        {
            return
                UnitOfWork.PerformQuery<StreamPartEntity>(
                    $"SELECT Id, Position, Size FROM {table} WHERE SessionId = ?", id)
                    .ToList();
        }

        public virtual IList<StreamPartEntity> GetParts(Guid id, int position, int size)
        {
            // A part overlaps [position, position + size) when it starts before the end and ends
            // after the start. With position 100 and size 50, parts at 90 with size 20 and at 140
            // match, while a part at 150 or one ending exactly at 100 does not.
            var maxPosition = position + size;
            var minPostion = position;

            return
                UnitOfWork.PerformQuery<StreamPartEntity>(
                    $"SELECT Id, Position, Size FROM {table} WHERE Position < ? AND Position + Size > ? AND SessionId = ?",
                    maxPosition, minPostion, id).ToList();
        }

        public virtual byte[] GetData(int id)
        {
            return
                UnitOfWork.PerformQuery<StreamPartEntity>($"SELECT Id, Blob FROM {table} WHERE Id = ?", id)
                    .FirstOrDefault()
                    .Blob;
        }

        /// <summary>
        /// Receives the single SUM result; the query's column alias Total must match this property
        /// name.
        /// </summary>
        public class Size
        {
            public int Total { get; set; }
        }

        public virtual int GetSize(Guid id)
        {
            // The total is read through the Total alias into the Size helper.
            var result =
                UnitOfWork.PerformQuery<Size>(
                    $"SELECT SUM(Size) AS Total FROM {table} WHERE SessionId = ?", id).FirstOrDefault();

            return result.Total;
        }

        public virtual void Insert(StreamPartEntity entity)
        {
            UnitOfWork.Add(entity);
        }

        public void Cleanup()
        {
            // Keep = 0 matches the rows whose Keep flag is false, stored as an integer.
            UnitOfWork.PerformNonResultQuery($"DELETE FROM {table} WHERE Keep = 0");
        }

        public void Cleanup(Guid id)
        {
            // Deletes all of a session's chunks, whatever their Keep flag.
            UnitOfWork.PerformNonResultQuery($"DELETE FROM {table} WHERE SessionId = ?", id);
        }
    }
}
