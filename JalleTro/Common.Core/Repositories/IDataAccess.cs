using System;
using System.Collections.Generic;
using System.Linq.Expressions;

namespace Common.Core.Repositories
{
    /// <summary>
    /// The unit of work the repositories run on: entity tables, typed queries and raw SQL with
    /// '?' parameters.
    /// </summary>
    public interface IDataAccess
    {
        IEnumerable<TEntity> PerformQuery<TEntity>(string query, params object[] args) where TEntity : class, new();

        int PerformScalarQuery(string query, params object[] args);

        List<T> Query<T>(string q, params object[] p) where T : class, new();

        void PerformNonResultQuery(string query, params object[] args);

        /// <summary>
        /// Inserts a new entity (Id -1) and updates an existing one.
        /// </summary>
        int Add<TEntity>(TEntity item) where TEntity : Entity, new();

        void Update<TEntity>(TEntity item) where TEntity : Entity, new();

        IEnumerable<TEntity> AsEnumerable<TEntity>() where TEntity : Entity, new();

        TEntity Find<TEntity>(int id) where TEntity : Entity, new();

        IEnumerable<TEntity> Find<TEntity>(Expression<Func<TEntity, bool>> filter) where TEntity : Entity, new();

        TEntity FindFirstOrDefault<TEntity>(Expression<Func<TEntity, bool>> filter) where TEntity : Entity, new();

        TEntity FindFirstOrDefaultOrderDesc<TEntity, TKProperty>(Expression<Func<TEntity, TKProperty>> order)
            where TEntity : Entity, new();

        IEnumerable<TEntity> GetPaged<TEntity, TKProperty>(int pageIndex, int pageCount,
            Expression<Func<TEntity, bool>> filter,
            Expression<Func<TEntity, TKProperty>> orderByExpression,
            bool ascending = true)
            where TEntity : Entity, new();

        void Remove<TEntity>(TEntity item) where TEntity : Entity;

        void RemoveAll<TEntity>() where TEntity : Entity;

        /// <summary>
        /// Removes the matching entities and returns them.
        /// </summary>
        IEnumerable<TEntity> Delete<TEntity>(Expression<Func<TEntity, bool>> filter) where TEntity : Entity, new();

        bool IsNewEntity(Entity item);

        TEntity RunInTransation<TEntity>(Func<TEntity> action);

        void RunInTransation(Action action);

        /// <summary>
        /// Like RunInTransation, but a failure is rolled back and rethrown to the caller.
        /// </summary>
        T RunInTransaсtionWithError<T>(Func<T> action);

        void CreateTable<TEntity>() where TEntity : Entity;

        void DropTable<TEntity>() where TEntity : Entity;
    }
}
