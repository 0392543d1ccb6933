/*
 * Data access to one MongoDB collection of T: counting, paging and fetching by filter, adding,
 * atomic update and deleting.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;
using DorleTor.Infrastructures.Entities;
using MongoDB.Driver;

namespace DorleTor.Infrastructures.Contracts.Abstractions
{
    public interface IRepository<T> where T : BaseEntity
    {
        IMongoCollection<T> GetCollection();

        Task<long> Count(Expression<Func<T, bool>> filter);

        /// <summary>
        /// Pages count from 1.
        /// </summary>
        Task<IEnumerable<T>> GetPageByExpression(int page, int quantity, Expression<Func<T, bool>> filter, SortDefinition<T> sort = null, ProjectionDefinition<T> projection = null);

        Task<IEnumerable<T>> GetByExpression(Expression<Func<T, bool>> filter);

        Task<IEnumerable<T>> GetByExpression(FilterDefinition<T> filter);

        /// <summary>
        /// The first match, or null when nothing matches.
        /// </summary>
        Task<T> GetSingleByExpression(Expression<Func<T, bool>> filter);

        Task Add(T entity);

        Task<T> FindOneAndUpdate(FilterDefinition<T> filter, UpdateDefinition<T> update, ReturnDocument returnDocument);

        /// <summary>
        /// Removes every match.
        /// </summary>
        Task Delete(Expression<Func<T, bool>> filter);
    }
}
