/*
 * Stand-in for the published client's process definition service: picks a definition by key.
 */
namespace Camunda.Api.Client.ProcessDefinition
{
    public class ProcessDefinitionService
    {
        private readonly CamundaClient _client;

        internal ProcessDefinitionService(CamundaClient client)
        {
            _client = client;
        }

        public ProcessDefinitionResource ByKey(string key) => new ProcessDefinitionResource(_client, "process-definition/key/" + key);
    }
}
