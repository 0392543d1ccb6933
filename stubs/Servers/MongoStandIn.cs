/*
 * Stand-in for a MongoDB server, for the tests and the example, since no registry here serves one
 * that runs offline. It listens on loopback, speaks the wire protocol (the legacy OP_QUERY
 * handshake and OP_MSG) and keeps documents in memory per database and collection. It answers only
 * what MongoDB.Driver sends for this library's calls; any other command answers ok: 0.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using MongoDB.Bson;
using MongoDB.Bson.Serialization;

namespace Servers
{
    public class MongoStandIn
    {
        private const int OpReply = 1;
        private const int OpQuery = 2004;
        private readonly TcpListener _listener;
        private readonly Dictionary<string, List<BsonDocument>> _collections = new Dictionary<string, List<BsonDocument>>();
        private int _nextId;

        /// <summary>
        /// Port 0 takes any free port; Port tells which.
        /// </summary>
        public MongoStandIn(int port)
        {
            _listener = new TcpListener(IPAddress.Loopback, port);
            _listener.Start();
            Port = ((IPEndPoint)_listener.LocalEndpoint).Port;
            _ = Accept();
        }

        public int Port { get; }

        private async Task Accept()
        {
            while (true)
            {
                var client = await _listener.AcceptTcpClientAsync();
                _ = Task.Run(() => Serve(client));
            }
        }

        private async Task Serve(TcpClient client)
        {
            using (client)
            {
                var stream = client.GetStream();
                var header = new byte[16];
                try
                {
                    while (true)
                    {
                        await stream.ReadExactlyAsync(header);
                        var body = new byte[BitConverter.ToInt32(header, 0) - 16];
                        await stream.ReadExactlyAsync(body);
                        await stream.WriteAsync(Answer(header, body));
                    }
                }
                catch (Exception)
                {
                    // The driver closed the connection, or sent what this stand-in does not read.
                }
            }
        }

        private byte[] Answer(byte[] header, byte[] body)
        {
            var reply = new MemoryStream();
            var writer = new BinaryWriter(reply);
            writer.Write(new byte[16]);
            var opCode = BitConverter.ToInt32(header, 12);
            if (opCode == OpQuery)
            {
                // flags, then "<db>.$cmd", then numberToSkip and numberToReturn, then the command.
                var end = Array.IndexOf(body, (byte)0, 4);
                var database = Encoding.UTF8.GetString(body, 4, end - 4).Split('.')[0];
                writer.Write(0);
                writer.Write(0L);
                writer.Write(0);
                writer.Write(1);
                writer.Write(Run(database, Read(body, end + 9)).ToBson());
                opCode = OpReply;
            }
            else
            {
                // OP_MSG: flagBits, then sections: kind 0 is the command, kind 1 a named sequence of
                // documents.
                var message = new BsonDocument();
                var last = (BitConverter.ToInt32(body, 0) & 1) == 1 ? body.Length - 4 : body.Length;
                for (var position = 4; position < last;)
                {
                    if (body[position++] == 0)
                    {
                        message = Read(body, position).Merge(message);
                        position += BitConverter.ToInt32(body, position);
                        continue;
                    }
                    var sectionEnd = position + BitConverter.ToInt32(body, position);
                    var nameEnd = Array.IndexOf(body, (byte)0, position + 4);
                    var documents = new BsonArray();
                    for (var at = nameEnd + 1; at < sectionEnd; at += BitConverter.ToInt32(body, at))
                    {
                        documents.Add(Read(body, at));
                    }
                    message[Encoding.UTF8.GetString(body, position + 4, nameEnd - position - 4)] = documents;
                    position = sectionEnd;
                }
                writer.Write(0);
                writer.Write((byte)0);
                writer.Write(Run(message["$db"].AsString, message).ToBson());
            }
            writer.Seek(0, SeekOrigin.Begin);
            writer.Write((int)reply.Length);
            writer.Write(Interlocked.Increment(ref _nextId));
            writer.Write(BitConverter.ToInt32(header, 4));
            writer.Write(opCode);
            return reply.ToArray();
        }

        private static BsonDocument Read(byte[] body, int offset)
        {
            return BsonSerializer.Deserialize<BsonDocument>(body[offset..(offset + BitConverter.ToInt32(body, offset))]);
        }

        private BsonDocument Run(string database, BsonDocument command)
        {
            var name = command.GetElement(0).Name;
            try
            {
                // One lock runs every command in turn, across all databases, where MongoDB runs
                // commands from different connections at once.
                lock (_collections)
                {
                    var result = Execute(name, command, database);
                    result["ok"] = 1;
                    return result;
                }
            }
            catch (Exception e)
            {
                // The error carries no code or codeName, unlike MongoDB's error replies, which
                // carry both.
                return new BsonDocument { { "ok", 0 }, { "errmsg", $"{name}: {e.Message}" } };
            }
        }

        private BsonDocument Execute(string name, BsonDocument command, string database)
        {
            switch (name)
            {
                case "hello":
                case "isMaster":
                case "ismaster":
                    // The reply gives a fixed wire version range and none of the size limits or
                    // session fields that a MongoDB server reports.
                    return new BsonDocument
                    {
                        { "ismaster", true },
                        { "isWritablePrimary", true },
                        { "helloOk", true },
                        { "minWireVersion", 0 },
                        { "maxWireVersion", 21 }
                    };
                case "ping":
                case "endSessions":
                    return new BsonDocument();
            }
            var key = database + "." + command[0];
            // Any command on a collection creates it, even a find, unlike MongoDB, which does not
            // create a collection for a find, count or delete.
            _collections.TryAdd(key, new List<BsonDocument>());
            var collection = _collections[key];
            switch (name)
            {
                case "insert":
                    // A document whose _id is already stored is added again, unlike MongoDB, which
                    // refuses it with a duplicate key error.
                    collection.AddRange(command["documents"].AsBsonArray.Select(document => WithId(document.AsBsonDocument)));
                    return new BsonDocument("n", command["documents"].AsBsonArray.Count);
                case "find":
                    var filter = Argument(command, "filter");
                    var projection = Argument(command, "projection");
                    var found = MongoQuery.Sort(collection.Where(document => MongoQuery.Matches(document, filter)), Argument(command, "sort"))
                        .Skip(command.GetValue("skip", 0).ToInt32());
                    var limit = Math.Abs(command.GetValue("limit", 0).ToInt32());
                    // Every match goes in firstBatch with cursor id 0, so the driver never sends
                    // getMore; MongoDB splits large results into batches.
                    return Cursor(key, (limit > 0 ? found.Take(limit) : found).Select(document => MongoQuery.Project(document, projection)));
                case "aggregate":
                    return Cursor(key, Aggregate(collection, command["pipeline"].AsBsonArray));
                case "findAndModify":
                    return FindAndModify(collection, command);
                case "delete":
                    var deleted = 0;
                    foreach (BsonDocument delete in command["deletes"].AsBsonArray)
                    {
                        var matches = collection.Where(document => MongoQuery.Matches(document, delete["q"].AsBsonDocument));
                        deleted += collection.RemoveAll((delete["limit"].ToInt32() == 1 ? matches.Take(1) : matches).ToHashSet().Contains);
                    }
                    return new BsonDocument("n", deleted);
                default:
                    throw new NotSupportedException("no such command: " + name);
            }
        }

        private static BsonDocument WithId(BsonDocument document)
        {
            return document.Contains("_id") ? document : new BsonDocument("_id", ObjectId.GenerateNewId()).AddRange(document);
        }

        private static BsonDocument Argument(BsonDocument command, string name)
        {
            return command.GetValue(name, BsonNull.Value) as BsonDocument ?? new BsonDocument();
        }

        private static BsonDocument Cursor(string key, IEnumerable<BsonDocument> documents)
        {
            return new BsonDocument("cursor", new BsonDocument { { "firstBatch", new BsonArray(documents) }, { "id", 0L }, { "ns", key } });
        }

        /// <summary>
        /// Only the stages that CountDocuments sends: $match, $skip, $limit and the $group that
        /// counts into n.
        /// </summary>
        private static IEnumerable<BsonDocument> Aggregate(IEnumerable<BsonDocument> documents, BsonArray pipeline)
        {
            var count = new BsonDocument { { "_id", 1 }, { "n", new BsonDocument("$sum", 1) } };
            foreach (BsonDocument stage in pipeline)
            {
                var argument = stage[0];
                documents = stage.GetElement(0).Name switch
                {
                    "$match" => documents.Where(document => MongoQuery.Matches(document, argument.AsBsonDocument)).ToList(),
                    "$skip" => documents.Skip(argument.ToInt32()).ToList(),
                    "$limit" => documents.Take(argument.ToInt32()).ToList(),
                    "$group" when argument == count => documents.Take(1).Select(_ => new BsonDocument { { "_id", 1 }, { "n", documents.Count() } }).ToList(),
                    _ => throw new NotSupportedException("unsupported stage " + stage)
                };
            }
            return documents;
        }

        private static BsonDocument FindAndModify(List<BsonDocument> collection, BsonDocument command)
        {
            var query = Argument(command, "query");
            var document = MongoQuery.Sort(collection.Where(candidate => MongoQuery.Matches(candidate, query)), Argument(command, "sort")).FirstOrDefault();
            var returnNew = command.GetValue("new", false).ToBoolean();
            var status = new BsonDocument { { "n", 1 }, { "updatedExisting", document != null } };
            BsonValue before = BsonNull.Value;
            if (document != null)
            {
                before = document.DeepClone();
                MongoQuery.Update(document, command["update"].AsBsonDocument, false);
            }
            else if (command.GetValue("upsert", false).ToBoolean())
            {
                // Only the query's top-level equality fields seed the new document, unlike
                // MongoDB, which also takes equality conditions from a top-level $and.
                document = new BsonDocument(query.Where(element => !element.Name.StartsWith("$") && !MongoQuery.IsOperators(element.Value)));
                MongoQuery.Update(document, command["update"].AsBsonDocument, true);
                collection.Add(document = WithId(document));
                status["upserted"] = document["_id"];
            }
            else
            {
                status["n"] = 0;
            }
            return new BsonDocument { { "lastErrorObject", status }, { "value", returnNew ? (BsonValue)document ?? BsonNull.Value : before } };
        }
    }
}
