/*
 * Starts the MongoDB and engine stand-ins once for the test run, on free loopback ports, and
 * connects as a caller does: through the settings, CamundaDbBuilder and CamundaContext. Each
 * connection gets a database of its own; the tests run one at a time, since settings are global.
 */
using System;
using DorleTor.Camunda.Infrastructures.Contracts;
using MongoDB.Bson;
using Servers;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DorleTor.Camunda.Infrastructures.Tests
{
    internal static class StandIns
    {
        public static readonly MongoStandIn Mongo = new MongoStandIn(0);
        public static readonly EngineStandIn Engine = new EngineStandIn(0);

        public static CamundaContext Connect()
        {
            Environment.SetEnvironmentVariable("CAMUNDA_CONNECTION_STRING", $"mongodb://127.0.0.1:{Mongo.Port}");
            Environment.SetEnvironmentVariable("CAMUNDA_DB_NAME", "test" + Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("CAMUNDA_URL", Engine.Url);
            return new CamundaContext(new CamundaDbBuilder());
        }

        /// <summary>
        /// Writes records as the engine's history writer does, with a field that no entity has.
        /// </summary>
        public static void Insert(CamundaContext context, string collection, params BsonDocument[] documents)
        {
            foreach (var document in documents)
            {
                document["WrittenBy"] = "history writer";
            }
            context.GetDatabase().GetCollection<BsonDocument>(collection).InsertMany(documents);
        }
    }
}
