/*
 * Stand-in for the published Camunda REST client, which no registry here serves: only the members
 * that this library calls. Each call is a real HTTP request relative to the HttpClient's base
 * address, with camelCase JSON, and throws on a status that is not a success.
 */
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;
using System.Threading.Tasks;
using Camunda.Api.Client.ProcessDefinition;
using Camunda.Api.Client.UserTask;

namespace Camunda.Api.Client
{
    public class CamundaClient
    {
        private static readonly JsonSerializerOptions _options = new JsonSerializerOptions(JsonSerializerDefaults.Web);
        private readonly HttpClient _http;

        private CamundaClient(HttpClient http)
        {
            _http = http;
        }

        public static CamundaClient Create(HttpClient http) => new CamundaClient(http);

        public ProcessDefinitionService ProcessDefinitions => new ProcessDefinitionService(this);

        public UserTaskService UserTasks => new UserTaskService(this);

        internal async Task<HttpResponseMessage> Post(string path, object body)
        {
            var response = await _http.PostAsJsonAsync(path, body, _options);
            response.EnsureSuccessStatusCode();
            return response;
        }

        internal async Task<TResult> Post<TResult>(string path, object body)
        {
            return await (await Post(path, body)).Content.ReadFromJsonAsync<TResult>(_options);
        }
    }
}
