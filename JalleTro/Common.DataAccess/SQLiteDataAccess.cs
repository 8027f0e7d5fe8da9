/*
 * Wraps one SQLite connection behind a single lock and offers entity reads, writes, paging, raw
 * queries and transactions on it. The constructor opens the connection at once. A hook runs first,
 * then the connection is built, retrying with a cipher migration if the file does not open as a
 * database. Next the entity tables are created, and when a key is configured the file is checked
 * to be encrypted. After that, every data call goes through RunInMutex or a transaction method
 * that holds the same lock.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading;
using SQLite;
using Common.Core.Repositories;
using JalleTro.Exceptions;

namespace Common.DataAccess
{
    public class SQLiteDataAccess : IDataAccess, IDisposable
    {
        protected readonly IDbConnectionInfoProvider connectionInfo;
        public SQLiteConnection Connection { get; private set; }

        /// <summary>
        /// Invoked each time a connection is built, before the SQLiteConnection is created.
        /// </summary>
        public virtual Action PreKeyAction { get; set; }
        /// <summary>
        /// Read whenever a connection string is built. Changing it after construction only affects
        /// a later ConstructConnection call or the encryption check.
        /// </summary>
        public virtual bool StoreDatetimeAsTicks { get; set; }
        /// <summary>
        /// The one lock shared by every call on Connection, including the transaction methods.
        /// </summary>
        private readonly object mutex = new object();

        public SQLiteDataAccess(IDbConnectionInfoProvider connectionInfo)
        {
            this.connectionInfo = connectionInfo;
            ConstructConnection();
        }

        /// <summary>
        /// Connection is assigned before AfterConnection runs, because table creation there uses
        /// it. A NonDBFile result that survives the cipher-migration retry in CreateConnection
        /// comes out here as InvalidDbKeyException. Other SQLite errors are rethrown unchanged.
        /// </summary>
        public void ConstructConnection()
        {
            try
            {
                BeforeConnection();
                Connection = CreateConnection();
                AfterConnection();
                ValidateEncryption();
            }
            catch (SQLiteException ex)
            {
                if (ex.Result == SQLite3.Result.NonDBFile)
                {
                    throw new InvalidDbKeyException(ex);
                }
                else
                {
                    throw;
                }
            }
        }


        /// <summary>
        /// Every database call goes through one lock, so calls on this instance run one at a
        /// time across threads.
        /// </summary>
        public IEnumerable<TEntity> PerformQuery<TEntity>(string query, params object[] args) where TEntity : class, new()
        {
            return RunInMutex(() => Connection.Query<TEntity>(query, args));
        }

        public virtual int PerformScalarQuery(string query, params object[] args)
        {
            return RunInMutex(() => Connection.ExecuteScalar<int>(query, args));
        }

        public virtual List<T> Query<T>(string q, params object[] p) where T : class, new()
        {
            List<T> result = null;
            result = RunInMutex(() => Connection.Query<T>(q, p));
            return result;
        }

        /// <summary>
        /// An Id of -1 marks a new item: the Id is reset to 0, the item is inserted, and the result
        /// of Connection.Insert is returned. Any other Id is updated in place, and that Id is
        /// returned.
        /// </summary>
        public int Add<TEntity>(TEntity item) 
            where TEntity : Entity, new()
        {
            if (IsNewEntity(item))
            {
                item.Id = 0;
                return RunInMutex(() => Connection.Insert(item));
            }

            RunInMutex(() => Connection.Update(item));
            return item.Id;
        }

        public void Update<TEntity>(TEntity item)
            where TEntity : Entity, new()
        {
            RunInMutex(() => Connection.Update(item));
        }

        public IEnumerable<TEntity> AsEnumerable<TEntity>() where TEntity : Entity, new()
        {
            return RunInMutex(() => Connection.Table<TEntity>().ToList());
        }

        public TEntity Find<TEntity>(int id) where TEntity : Entity, new()
        {
            return RunInMutex(() => Connection.Find<TEntity>(id));
        }

        public IEnumerable<TEntity> Find<TEntity>(Expression<Func<TEntity, bool>> filter) where TEntity : Entity, new()
        {
            return RunInMutex(() => Connection.Table<TEntity>().Where(filter).ToList());
        }

        public TEntity FindFirstOrDefault<TEntity>(Expression<Func<TEntity, bool>> filter) where TEntity : Entity, new()
        {
            return RunInMutex(() => Connection.Table<TEntity>().Where(filter).Take(1).FirstOrDefault());
        }

        /// <summary>
        /// Returns the row with the largest value of the ordering property, or null when the table
        /// is empty.
        /// </summary>
        public TEntity FindFirstOrDefaultOrderDesc<TEntity, TKProperty>(Expression<Func<TEntity, TKProperty>> order)
            where TEntity : Entity, new()
        {
            return RunInMutex(() => Connection.Table<TEntity>()
                                              .OrderByDescending(order)
                                              .Take(1)
                                              .FirstOrDefault());
        }

        /// <summary>
        /// The query is built outside the lock but only executed inside it. pageIndex is
        /// zero-based and pageCount is the number of rows per page.
        /// </summary>
        public IEnumerable<TEntity> GetPaged<TEntity, TKProperty>(int pageIndex, int pageCount,
            Expression<Func<TEntity, bool>> filter,
            Expression<Func<TEntity, TKProperty>> orderByExpression,
            bool ascending = true)
            where TEntity : Entity, new()
        {
            var query = Connection.Table<TEntity>();

            if (ascending)
                query = query.OrderBy(orderByExpression);
            else
                query = query.OrderByDescending(orderByExpression);

            if (filter != null)
                query = query.Where(filter);

            // Example: pageIndex 2 with pageCount 20 skips 40 rows and returns rows 41 to 60 of
            // the ordered, filtered set. pageIndex 0 starts at the first row.
            query = query.Skip(pageIndex * pageCount).Take(pageCount);

            return RunInMutex(() => query.ToList());
        }

        public void Remove<TEntity>(TEntity item) where TEntity : Entity
        {
            RunInMutex(() => Connection.Delete(item));
        }

        public void RemoveAll<TEntity>() where TEntity : Entity
        {
            RunInMutex(() => Connection.DeleteAll<TEntity>());
        }

        /// <summary>
        /// Only -1 counts as new. An item with Id 0 is treated as existing, so Add updates it.
        /// </summary>
        public bool IsNewEntity(Entity item)
        {
            return item.Id == -1;
        }

        public void PerformNonResultQuery(string query, params object[] args)
        {
            RunInMutex(() => Connection.Execute(query, args));
        }

        /// <summary>
        /// The lock makes closing wait for any running call. The null check covers a connection
        /// that was never assigned.
        /// </summary>
        public void Dispose()
        {
            RunInMutex(() =>
            {
                Connection?.Close();
            });
        }

        /// <summary>
        /// Find and each Remove take the lock separately, so rows can change between the
        /// lookup and the deletes.
        /// </summary>
        public IEnumerable<TEntity> Delete<TEntity>(Expression<Func<TEntity, bool>> filter) where TEntity : Entity, new()
        {
            var entities = Find(filter);
            foreach (var entity in entities)
                Remove(entity);

            // entities is a list that was already read, so the returned rows are the ones removed
            // rather than the result of a fresh query.
            return entities;
        }

        /// <summary>
        /// Takes the lock before beginning the transaction and holds it until commit or rollback.
        /// On any exception the work is rolled back, the exception is dropped, and default(TEntity)
        /// is returned.
        /// </summary>
        public TEntity RunInTransation<TEntity>(Func<TEntity> action)
        {
            Monitor.Enter(mutex);
            Connection.BeginTransaction();
            try
            {
                var result = action.Invoke();
                Connection.Commit();
                return result;
            }
            catch
            {
                Connection.Rollback();
            }
            finally
            {
                Monitor.Exit(mutex);
            }

            return default(TEntity);
        }

        /// <summary>
        /// Uses the same locking and rollback as the generic overload. An exception is dropped
        /// after rollback, so the caller sees a normal return.
        /// </summary>
        public void RunInTransation(Action action)
        {
            Monitor.Enter(mutex);
            Connection.BeginTransaction();
            try
            {
                action.Invoke();
                Connection.Commit();
            }
            catch
            {
                Connection.Rollback();
            }
            finally
            {
                Monitor.Exit(mutex);
            }
        }

        /// <summary>
        /// Unlike RunInTransation, this rethrows the exception after rollback, so callers learn of
        /// the failure.
        /// </summary>
        public T RunInTransaсtionWithError<T>(Func<T> action)
        {
            Monitor.Enter(mutex);
            Connection.BeginTransaction();
            try
            {
                var result = action.Invoke();
                Connection.Commit();
                return result;
            }
            catch (Exception ex)
            {
                Connection.Rollback();
                throw ex;
            }
            finally
            {
                Monitor.Exit(mutex);
            }
        }

        public virtual  void BeforeConnection() { }

        /// <summary>
        /// Creates the seven entity tables as soon as Connection is set. A subclass that overrides
        /// this without calling it skips table creation.
        /// </summary>
        public virtual void AfterConnection()
        {
            new DbManager(this).Setup();
        }

        /// <summary>
        /// A file that does not open as a database is retried once with cipher migration. If the
        /// retry fails as well, its exception goes to the caller.
        /// </summary>
        private SQLiteConnection CreateConnection()
        {
            try
            {
                return ConstructConnection(false);
            }
            catch (SQLiteException ex)
            {
                if (ex.Result == SQLite3.Result.NonDBFile)
                {
                    return ConstructConnection(true);
                }
                else
                {
                    throw;
                }
            }
        }

        protected virtual SQLiteConnection ConstructConnection(bool migrateCipher = false)
        {
            PreKeyAction?.Invoke();

            var connection = new SQLiteConnection(GetConnectionString(connectionInfo.FilePath, connectionInfo.EncryptionKey, StoreDatetimeAsTicks, null, conn =>
            {
                if (migrateCipher)
                    conn.ExecuteScalar<int>("PRAGMA cipher_migrate;");
            }));

            // Connection is not yet assigned here, so this lock only orders the WAL switch
            // against work already running on the current connection.
            RunInMutex(() =>
            {
                connection.EnableWriteAheadLogging();
            });

            return connection;
        }

        private static SQLiteConnectionString GetConnectionString(string dbName,
                                                                  string encryptionKey,
                                                                  bool storeDatetimeAsticks,
                                                                  Action<SQLiteConnection> preKeyAction = null,
                                                                  Action<SQLiteConnection> postKeyAction = null)
        {
            // Opens the file read-write and creates it if it is missing. ProtectionComplete
            // requests the platform's complete file protection where that is supported.
            return new SQLiteConnectionString(dbName,
                                              SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.Create | SQLiteOpenFlags.ProtectionComplete,
                                              storeDateTimeAsTicks: storeDatetimeAsticks,
                                              key: encryptionKey,
                                              preKeyAction: preKeyAction,
                                              postKeyAction: postKeyAction);
        }

        /// <summary>
        /// Skipped when no key is configured. Otherwise it throws when the file can be read without
        /// the configured key.
        /// </summary>
        private void ValidateEncryption()
        {
            if (!string.IsNullOrEmpty(connectionInfo.EncryptionKey) &&
                !VerifyIsEncrypted())
            {
                throw new DatabaseIsNotEncrypedException();
            }
        }

        /// <summary>
        /// Opens the file a second time with a fixed key in place of the configured one. If opening
        /// and enabling WAL both succeed, the file is readable without the configured key and
        /// counts as not encrypted. A SQLiteException means it could not be read, which counts as
        /// encrypted. The test connection is disposed right away.
        /// </summary>
        private bool VerifyIsEncrypted()
        {
            try
            {
                using (var connection = new SQLiteConnection(GetConnectionString(connectionInfo.FilePath, "mm-invalid-db-key", StoreDatetimeAsTicks)))
                {
                    connection.EnableWriteAheadLogging();
                }

                return false;
            }
            catch (SQLiteException)
            {
                return true;
            }
        }

        /// <summary>
        /// Exit sits in finally so an exception from the action cannot leave the lock held and
        /// block every later call. The lock is re-entrant, so a transaction holds it while its
        /// action calls the other data methods on the same thread. A null action is allowed.
        /// </summary>
        private void RunInMutex(Action action)
        {
            try
            {
                Monitor.Enter(mutex);
                action?.Invoke();
            }
            finally
            {
                Monitor.Exit(mutex);
            }
        }

        /// <summary>
        /// Works like the Action form but returns the result. A null action throws inside the try,
        /// and the lock is still released.
        /// </summary>
        private T RunInMutex<T>(Func<T> action)
        {
            try
            {
                Monitor.Enter(mutex);
                return action();
            }
            finally
            {
                Monitor.Exit(mutex);
            }
        }

        /// <summary>
        /// AutoIncPK lets SQLite assign Ids on insert, which matches Add resetting a new item's Id
        /// to 0 before inserting it.
        /// </summary>
        public void CreateTable<TEntity>()
            where TEntity : Entity
        {
            RunInMutex(() =>
            {
                Connection.CreateTable<TEntity>(CreateFlags.AllImplicit | CreateFlags.AutoIncPK);
            });
        }

        public void DropTable<TEntity>()
            where TEntity : Entity
        {
            RunInMutex(() => Connection.DropTable<TEntity>());
        }
    }
}
