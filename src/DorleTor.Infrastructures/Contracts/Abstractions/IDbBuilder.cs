/*
 * Supplies the MongoDB connection string and the name of the database that a context opens.
 */
using System.Threading.Tasks;

namespace DorleTor.Infrastructures.Contracts.Abstractions
{
    public interface IDbBuilder
    {
        Task<string> GetConnectionString();

        Task<string> GetDatabaseName();
    }
}
