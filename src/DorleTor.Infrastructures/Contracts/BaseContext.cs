/*
 * Opens the database that the builder names, once, and hands out repositories over it. Named
 * repositories are kept, one per name; references of T live in the collection named after T, and
 * their histories in T's name followed by "History".
 */
using System.Collections.Concurrent;
using DorleTor.Infrastructures.Contracts.Abstractions;
using DorleTor.Infrastructures.Entities;
using MongoDB.Driver;

namespace DorleTor.Infrastructures.Contracts
{
    public abstract class BaseContext : IContext
    {
        private readonly IDbBuilder _builder;
        private readonly ConcurrentDictionary<string, object> _repositories = new ConcurrentDictionary<string, object>();
        private IMongoDatabase _database;

        protected BaseContext(IDbBuilder builder)
        {
            _builder = builder;
        }

        public IRepository<CodeGenerate> CodeGenerateRepository => ResolveRepository<CodeGenerate>(nameof(CodeGenerate));

        public IMongoDatabase GetDatabase()
        {
            return _database ??= new MongoClient(_builder.GetConnectionString().Result).GetDatabase(_builder.GetDatabaseName().Result);
        }

        public abstract IRepository<T> ResolveRepository<T>() where T : BaseEntity;

        public IRepository<T> ResolveRepository<T>(string name) where T : BaseEntity
        {
            return (IRepository<T>)_repositories.GetOrAdd(name, _ => ResolveRepository<T>());
        }

        public IRepository<Reference<T>> ResolveReferenceRepository<T>() where T : BaseEntity => new BaseRepository<Reference<T>>(GetDatabase(), typeof(T).Name);

        public IRepository<History> ResolveHistoryRepository<T>() where T : BaseEntity => new BaseRepository<History>(GetDatabase(), typeof(T).Name + "History");
    }
}
