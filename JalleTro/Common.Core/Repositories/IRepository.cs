using System;
using System.Collections.Generic;
using System.Linq.Expressions;

namespace Common.Core.Repositories
{
    /// <summary>
    /// Entity storage through a unit of work of type TUnitOfWork.
    /// </summary>
    public interface IRepository<TEntity, TUnitOfWork>
        where TEntity : Entity, new()
        where TUnitOfWork : IDataAccess
    {
        /// <summary>
        /// Inserts a new entity (Id -1) and updates an existing one.
        /// </summary>
        int Add(TEntity entity);

        void Update(TEntity entity);

        IEnumerable<TEntity> GetAll();

        IEnumerable<TEntity> GetFiltered(Expression<Func<TEntity, bool>> filter);

        /// <summary>
        /// The entity with the greatest key, or null when there is none.
        /// </summary>
        TEntity GetFirstOrDefaultOrderDesc<TKey>(Expression<Func<TEntity, TKey>> order);
    }
}
