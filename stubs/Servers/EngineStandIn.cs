/*
 * Stand-in for the Camunda engine's REST API, for the tests and the example: only the two calls
 * that this library makes. POST engine-rest/process-definition/key/{key}/start answers a new
 * process instance, POST engine-rest/task/{id}/complete answers 204, anything else 404. Each call
 * is written to the console and kept in Received, its Authorization header in Authorization.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace Servers
{
    public class EngineStandIn
    {
        private readonly HttpListener _listener = new HttpListener();

        /// <summary>
        /// Port 0 takes a free port; Url tells the REST base to use.
        /// </summary>
        public EngineStandIn(int port)
        {
            if (port == 0)
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            Url = $"http://127.0.0.1:{port}/engine-rest/";
            _listener.Prefixes.Add(Url);
            _listener.Start();
            _ = Serve();
        }

        public string Url { get; }

        public List<(string Path, JsonNode Body)> Received { get; } = new List<(string Path, JsonNode Body)>();

        public string Authorization { get; private set; }

        private async Task Serve()
        {
            while (true)
            {
                var context = await _listener.GetContextAsync();
                var path = context.Request.Url.AbsolutePath;
                var text = await new StreamReader(context.Request.InputStream).ReadToEndAsync();
                Console.WriteLine($"engine stand-in: {context.Request.HttpMethod} {path} {text}");
                var start = Regex.Match(path, "^/engine-rest/process-definition/key/([^/]+)/start$");
                if (context.Request.HttpMethod != "POST" || !start.Success && !Regex.IsMatch(path, "^/engine-rest/task/[^/]+/complete$"))
                {
                    context.Response.StatusCode = 404;
                }
                else
                {
                    var body = JsonNode.Parse(text);
                    lock (Received)
                    {
                        Authorization = context.Request.Headers["Authorization"];
                        Received.Add((path, body));
                    }
                    context.Response.StatusCode = start.Success ? 200 : 204;
                    if (start.Success)
                    {
                        var instance = new JsonObject
                        {
                            ["id"] = Guid.NewGuid().ToString(),
                            ["definitionId"] = start.Groups[1].Value,
                            ["ended"] = false,
                            ["variables"] = body?["variables"]?.DeepClone()
                        };
                        context.Response.ContentType = "application/json";
                        await context.Response.OutputStream.WriteAsync(Encoding.UTF8.GetBytes(instance.ToJsonString()));
                    }
                }
                context.Response.Close();
            }
        }
    }
}
