/*
 * Creates and resets the tables for seven entity types through an IDataAccess, and copies every
 * row of those types from one SQLite store into another. Setup and Erase work through the injected
 * data access, while TransferData uses only the two stores passed to it.
 */
using Common.Core;
using Common.Core.Repositories;
using JalleTro.Core;
using JalleTro.Domain;

namespace Common.DataAccess
{
    public class DbManager : IDbManager
    {
        protected readonly IDataAccess dataAccess;

        public DbManager(IDataAccess dataAccess)
        {
            this.dataAccess = dataAccess;
        }

        /// <summary>
        /// Creates the table for each of the seven entity types. SQLiteDataAccess calls this as
        /// soon as a connection is opened.
        /// </summary>
        public virtual void Setup()
        {
            dataAccess.CreateTable<RulebaseSyncEntity>();
            dataAccess.CreateTable<CaseModelEntity>();
            dataAccess.CreateTable<StreamPartEntity>();
            dataAccess.CreateTable<DeviceInfoEntity>();
            dataAccess.CreateTable<LogErrorLogEntity>();
            dataAccess.CreateTable<SoftwareInfoEntity>();
            dataAccess.CreateTable<DeviceSessionEntity>();

        }

        /// <summary>
        /// Empties only the sync, case model and stream part tables by dropping and recreating
        /// them. The other four tables that Setup creates keep their rows.
        /// </summary>
        public virtual void Erase()
        {
            DropAndCreateTable<RulebaseSyncEntity>();
            DropAndCreateTable<CaseModelEntity>();
            DropAndCreateTable<StreamPartEntity>();

        }

        public void TransferData(SQLiteDataAccess from, SQLiteDataAccess to)
        {
            // The whole copy runs as one transaction on the target. If any table fails, all seven
            // are rolled back and the exception is not passed on to the caller.
            to.RunInTransation(() =>
            {
                // "OR REPLACE" makes each insert an INSERT OR REPLACE that keeps the source Ids, so
                // rows whose keys already exist in the target are overwritten rather than rejected.
                to.Connection.InsertAll(from.AsEnumerable<RulebaseSyncEntity>(), "OR REPLACE");
                to.Connection.InsertAll(from.AsEnumerable<CaseModelEntity>(), "OR REPLACE");
                to.Connection.InsertAll(from.AsEnumerable<StreamPartEntity>(), "OR REPLACE");
                to.Connection.InsertAll(from.AsEnumerable<DeviceInfoEntity>(), "OR REPLACE");
                to.Connection.InsertAll(from.AsEnumerable<LogErrorLogEntity>(), "OR REPLACE");
                to.Connection.InsertAll(from.AsEnumerable<SoftwareInfoEntity>(), "OR REPLACE");
                to.Connection.InsertAll(from.AsEnumerable<DeviceSessionEntity>(), "OR REPLACE");

            });
        }

        /// <summary>
        /// Dropping before creating leaves an empty table built from the entity's current shape.
        /// </summary>
        public void DropAndCreateTable<TEntity>()
            where TEntity : Entity
        {
            dataAccess.DropTable<TEntity>();
            dataAccess.CreateTable<TEntity>();
        }
    }
}
