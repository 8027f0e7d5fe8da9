/*
 * Provides a SQLite-backed store for the app's entity types through sqlite-net, behind the
 * IDataAccess interface. The constructor opens the database file, applies the optional key and
 * creates every entity table, so the connection is ready before any other method is called. All
 * query, write and transaction methods share that single connection field. Erase closes and
 * deletes the file, then runs the same setup again, so the object stays usable afterwards.
 */
using Common.Core.Repositories;
using JalleTro.Core;
using JalleTro.Domain;
using JalleTro.Exceptions;
using SQLite;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq.Expressions;

namespace JalleTro.Forms.Android
{
    public class SQLiteDataAccess : IDataAccess, IDisposable
    {
        private readonly string fileName;
        private readonly string key;
        private SQLiteConnection conn;

        /// <summary>
        /// A NotADB result during opening or table creation is rethrown as InvalidDbKeyException
        /// wrapping the original error. Any other SQLite error propagates unchanged.
        /// </summary>
        public SQLiteDataAccess(string fileName, string key = null)
        {
            this.fileName = fileName;
            this.key = key;

            try
            {
                this.Init();
            }
            catch (SQLiteException ex)
            {
                if (ex.Result == SQLite3.Result.NotADB)
                {
                    throw new InvalidDbKeyException(ex);
                }
                
                throw;
            }
        }

        private void Init()
        {
            // The parent directory is created first so that opening a path in a folder that does
            // not exist yet can succeed.
            new Java.IO.File(fileName).ParentFile.Mkdirs();

            this.conn = new SQLiteConnection(this.fileName, false);
            if (key != null)
                this.conn.Execute(string.Format("pragma key = '{0}'", key.Replace("'", "''")));
            // Creation is repeated on every Init, including after Erase, so each entity type has a
            // table before its first use.
            CreateTable<RulebaseSyncEntity>(CreateFlags.ImplicitPK | CreateFlags.ImplicitIndex | CreateFlags.AutoIncPK);
            CreateTable<CaseModelEntity>(CreateFlags.ImplicitPK | CreateFlags.ImplicitIndex | CreateFlags.AutoIncPK);
            CreateTable<StreamPartEntity>(CreateFlags.ImplicitPK | CreateFlags.ImplicitIndex | CreateFlags.AutoIncPK);
            CreateTable<DeviceInfoEntity>(CreateFlags.ImplicitPK | CreateFlags.ImplicitIndex | CreateFlags.AutoIncPK);
            CreateTable<LogErrorLogEntity>(CreateFlags.ImplicitPK | CreateFlags.ImplicitIndex | CreateFlags.AutoIncPK);
            CreateTable<SoftwareInfoEntity>(CreateFlags.ImplicitPK | CreateFlags.ImplicitIndex | CreateFlags.AutoIncPK);
            CreateTable<DeviceSessionEntity>(CreateFlags.ImplicitPK | CreateFlags.ImplicitIndex | CreateFlags.AutoIncPK);
        }

        public IEnumerable<TEntity> PerformQuery<TEntity>(string query, params object[] args) where TEntity : class, new()
        {
            return conn.Query<TEntity>(query, args);
        }

        public virtual int PerformScalarQuery(string query, params object[] args)
        {
            return this.conn.ExecuteScalar<int>(query, args);
        }

        public virtual List<T> Query<T>(string q, params object[] p) where T : class, new()
        {
            return this.conn.Query<T>(q, p);
        }

        /// <summary>
        /// An Id of -1 marks an unsaved entity. Its Id is reset to 0 before Insert, and with
        /// AutoIncPK the inserted row's id is written back into item.Id. For example, an item with
        /// Id -1 is inserted and might come back with Id 7, which is returned. Any other Id is
        /// treated as an existing row and updated, and that Id is returned.
        /// </summary>
        public int Add<TEntity>(TEntity item) where TEntity : Entity, new()
        {
            if (this.IsNewEntity(item))
            {
                item.Id = 0;
                this.conn.Insert(item);
            }
            else
            {
                this.conn.Update(item);
            }

            return item.Id;
        }

        public void Update<TEntity>(TEntity item) where TEntity : Entity, new()
        {
            this.conn.Update(item);
        }

        public IEnumerable<TEntity> AsEnumerable<TEntity>() where TEntity : Entity, new()
        {
            return this.conn.Table<TEntity>();
        }

        public TEntity Find<TEntity>(int id) where TEntity : Entity, new()
        {
            return this.conn.Find<TEntity>(id);
        }

        /// <summary>
        /// Returns a lazy table query, so the SQL runs only when the result is enumerated.
        /// </summary>
        public IEnumerable<TEntity> Find<TEntity>(Expression<Func<TEntity, bool>> filter) where TEntity : Entity, new()
        {
            return this.conn.Table<TEntity>().Where(filter);
        }

        public TEntity FindFirstOrDefault<TEntity>(Expression<Func<TEntity, bool>> filter) where TEntity : Entity, new()
        {
            return this.conn.Table<TEntity>().Where(filter).Take(1).FirstOrDefault();
        }

        /// <summary>
        /// Returns the entity with the highest value of the order property, or null when the table
        /// is empty.
        /// </summary>
        public TEntity FindFirstOrDefaultOrderDesc<TEntity, TKProperty>(Expression<Func<TEntity, TKProperty>> order) where TEntity : Entity, new()
        {
            return this.conn.Table<TEntity>().OrderByDescending(order).Take(1).FirstOrDefault();
        }

         /// <summary>
         /// Ordering is applied first, then the optional filter, then paging. Skip equals pageIndex
         /// times pageCount, so pageIndex 2 with pageCount 10 skips 20 rows and returns at most
         /// rows 21 to 30. A null filter pages over the whole table.
         /// </summary>
         public IEnumerable<TEntity> GetPaged<TEntity, TKProperty>(int pageIndex, int pageCount, Expression<Func<TEntity, bool>> filter, Expression<Func<TEntity, TKProperty>> orderByExpression, bool ascending = true) where TEntity : Entity, new()
        {
            var query = (conn.Table<TEntity>());

            if (ascending)
            {
                query = (query.OrderBy(orderByExpression));
            }
            else
            {
                query = (query.OrderByDescending(orderByExpression));
            }
            if (filter != null)
            {
                query = (query.Where(filter));
            }
            query = query.Skip(pageIndex * pageCount).Take(pageCount);
            return query;
        }

        public void Remove<TEntity>(TEntity item) where TEntity : Entity
        {
            this.conn.Delete(item);
        }

        /// <summary>
        /// Add relies on -1 as the marker for an entity that has not been stored.
        /// </summary>
        public bool IsNewEntity(Entity item)
        {
            return item.Id == -1;
        }

        public void PerformNonResultQuery(string query, params object[] args)
        {
            this.conn.Execute(query, args);
        }

        public void Dispose()
        {
            this.conn.Dispose();
        }


        public int CreateTable<TEntity>(CreateFlags flags = CreateFlags.None) where TEntity : Entity
        {
            return this.conn.CreateTable<TEntity>(flags);
        }

        public IEnumerable<TEntity> Delete<TEntity>(Expression<Func<TEntity, bool>> filter) where TEntity : Entity, new()
        {
            // Matches are copied into a list before any row is deleted, so the lazy query is fully
            // read first. The returned list holds the removed entities.
            var entities = new List<TEntity>(this.Find<TEntity>(filter));
            foreach (var ent in entities)
            {
                this.Remove(ent);
            }

            return entities;
        }

        /// <summary>
        /// After the file is deleted, Init reopens it with the same key and recreates empty tables.
        /// Unlike the constructor, Erase does not turn NotADB errors into InvalidDbKeyException.
        /// </summary>
        public void Erase()
        {
            this.conn.Close();
            File.Delete(this.fileName);
            this.Init();
        }

        /// <summary>
        /// Commits when the action returns and passes its result back. On any exception it rolls
        /// back, then rethrows the original error.
        /// </summary>
        public TEntity RunInTransation<TEntity>(Func<TEntity> action)
        {
            this.conn.BeginTransaction();
            try
            {
                var ret = action();
                this.conn.Commit();
                return ret;
            }
            catch
            {
                this.conn.Rollback();
                throw;
            }
        }

        /// <summary>
        /// Same commit-or-rollback flow as the generic overload, for actions that return no value.
        /// </summary>
        public void RunInTransation(Action action)
        {
            this.conn.BeginTransaction();
            try
            {
                action();
                this.conn.Commit();
            }
            catch
            {
                this.conn.Rollback();
                throw;
            }
        }

    }
}
