/*
 * Forwards every repository call unchanged to the unit of work given to the constructor, so
 * results, insert-or-update choice and errors all come from IDataAccess.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;

namespace Common.Core.Repositories
{
    /// <summary>
    /// Maps the repository calls onto the unit of work; derived repositories add their own
    /// queries through UnitOfWork.
    /// </summary>
    public class Repository<TEntity, TUnitOfWork> : IRepository<TEntity, TUnitOfWork>
        where TEntity : Entity, new()
        where TUnitOfWork : IDataAccess
    {
        /// <summary>
        /// The only state; derived repositories use it for queries of their own.
        /// </summary>
        protected TUnitOfWork UnitOfWork { get; }

        public Repository(TUnitOfWork unitOfWork)
        {
            UnitOfWork = unitOfWork;
        }

        public int Add(TEntity entity)
        {
            return UnitOfWork.Add(entity);
        }

        public void Update(TEntity entity)
        {
            UnitOfWork.Update(entity);
        }

        public IEnumerable<TEntity> GetAll()
        {
            return UnitOfWork.AsEnumerable<TEntity>();
        }

        public IEnumerable<TEntity> GetFiltered(Expression<Func<TEntity, bool>> filter)
        {
            // The filter stays an expression tree, not a compiled delegate, so the data access
            // decides how to run it.
            return UnitOfWork.Find(filter);
        }

        public TEntity GetFirstOrDefaultOrderDesc<TKey>(Expression<Func<TEntity, TKey>> order)
        {
            return UnitOfWork.FindFirstOrDefaultOrderDesc(order);
        }
    }
}
