/*
 * IRepository over a MongoDB collection, named after T unless a name is given.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;
using DorleTor.Infrastructures.Contracts.Abstractions;
using DorleTor.Infrastructures.Entities;
using MongoDB.Driver;

namespace DorleTor.Infrastructures.Contracts
{
    public class BaseRepository<T> : IRepository<T> where T : BaseEntity
    {
        private readonly IMongoCollection<T> _collection;

        /// <summary>
        /// Without a name, the collection is named after T's runtime type name. For a generic type
        /// that name carries its arity, as in "Reference`1", so BaseContext passes a name for
        /// references and histories.
        /// </summary>
        public BaseRepository(IMongoDatabase database, string name = null)
        {
            _collection = database.GetCollection<T>(name ?? typeof(T).Name);
        }

        public IMongoCollection<T> GetCollection() => _collection;

        public Task<long> Count(Expression<Func<T, bool>> filter) => _collection.CountDocumentsAsync(filter);

        public async Task<IEnumerable<T>> GetPageByExpression(int page, int quantity, Expression<Func<T, bool>> filter, SortDefinition<T> sort = null, ProjectionDefinition<T> projection = null)
        {
            // Page 3 with quantity 20 skips (3 - 1) * 20 = 40 matches and returns at most the next
            // 20.
            var find = _collection.Find(filter).Sort(sort).Skip((page - 1) * quantity).Limit(quantity);
            // A projected document is read back as T, so the fields it leaves out keep their
            // default values.
            return await (projection == null ? find : find.Project<T>(projection)).ToListAsync();
        }

        public Task<IEnumerable<T>> GetByExpression(Expression<Func<T, bool>> filter) => GetByExpression(Builders<T>.Filter.Where(filter));

        public async Task<IEnumerable<T>> GetByExpression(FilterDefinition<T> filter) => await _collection.Find(filter).ToListAsync();

        /// <summary>
        /// With no sort, the first match is whichever document the server returns first.
        /// </summary>
        public async Task<T> GetSingleByExpression(Expression<Func<T, bool>> filter) => await _collection.Find(filter).FirstOrDefaultAsync();

        public Task Add(T entity) => _collection.InsertOneAsync(entity);

        /// <summary>
        /// Without an upsert option nothing is inserted, and the result is null when no document
        /// matches; ReturnDocument picks whether the document from before or after the update comes
        /// back.
        /// </summary>
        public Task<T> FindOneAndUpdate(FilterDefinition<T> filter, UpdateDefinition<T> update, ReturnDocument returnDocument)
        {
            return _collection.FindOneAndUpdateAsync(filter, update, new FindOneAndUpdateOptions<T, T> { ReturnDocument = returnDocument });
        }

        public Task Delete(Expression<Func<T, bool>> filter) => _collection.DeleteManyAsync(filter);
    }
}
