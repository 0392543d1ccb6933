/*
 * Stand-in for the published client's process definition resource: starts an instance of the
 * latest version of the definition, and reads back the instance that the engine answers.
 */
using System.Threading.Tasks;

namespace Camunda.Api.Client.ProcessDefinition
{
    public class ProcessDefinitionResource
    {
        private readonly CamundaClient _client;
        private readonly string _path;

        internal ProcessDefinitionResource(CamundaClient client, string path)
        {
            _client = client;
            _path = path;
        }

        public Task<ProcessInstanceWithVariables> StartProcessInstance(StartProcessInstance parameters)
        {
            return _client.Post<ProcessInstanceWithVariables>(_path + "/start", parameters);
        }
    }
}
