/*
 * Base for database builders; a derived builder says where its settings come from.
 */
using System.Threading.Tasks;
using DorleTor.Infrastructures.Contracts.Abstractions;

namespace DorleTor.Infrastructures.Contracts
{
    public abstract class BaseDbBuilder : IDbBuilder
    {
        public abstract Task<string> GetConnectionString();

        public abstract Task<string> GetDatabaseName();
    }
}
