/*
 * Supplies connection settings to the base builder. The connection string and database name are
 * read from AppSettings keys, and each is returned as an already completed task.
 */
using System.Threading.Tasks;
using DorleTor.Commons;
using DorleTor.Camunda.Infrastructures.Contracts.Abstractions;
using DorleTor.Infrastructures.Contracts;

namespace DorleTor.Camunda.Infrastructures.Contracts
{
    public class CamundaDbBuilder : BaseDbBuilder, ICamundaDbBuilder
    {
        /// <summary>
        /// When the setting is null, falls back to a MongoDB server on localhost at its default
        /// port.
        /// </summary>
        public override Task<string> GetConnectionString() => Task.FromResult<string>(AppSettings.Instance.Get("CAMUNDA_CONNECTION_STRING") ?? "mongodb://localhost:27017");

        public override Task<string> GetDatabaseName() => Task.FromResult<string>(AppSettings.Instance.Get("CAMUNDA_DB_NAME") ?? "camunda");
    }
}
