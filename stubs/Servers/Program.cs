/*
 * Starts the stand-ins until the process is stopped: MongoDB at localhost:27017 and the engine's
 * REST API at http://127.0.0.1:8080/engine-rest/.
 */
using System;
using System.Threading;
using Servers;

var mongo = new MongoStandIn(27017);
var engine = new EngineStandIn(8080);
Console.WriteLine($"MongoDB stand-in on localhost:{mongo.Port}, engine stand-in on {engine.Url}; Ctrl+C stops.");
Thread.Sleep(Timeout.Infinite);
