/*
 * Repository for the workflow entities that adds nothing to BaseRepository and only passes the
 * database on.
 */
using DorleTor.Infrastructures.Contracts;
using DorleTor.Infrastructures.Entities;
using MongoDB.Driver;

namespace DorleTor.Camunda.Infrastructures.Contracts
{
    public class CamundaRepository<T> : BaseRepository<T> where T : BaseEntity
    {
        public CamundaRepository(IMongoDatabase database) : base(database)
        { }
    }
}
