/*
 * Stand-in for the published client's user task resource: completes the task with variables.
 */
using System.Threading.Tasks;

namespace Camunda.Api.Client.UserTask
{
    public class UserTaskResource
    {
        private readonly CamundaClient _client;
        private readonly string _path;

        internal UserTaskResource(CamundaClient client, string path)
        {
            _client = client;
            _path = path;
        }

        public Task Complete(CompleteTask completeTask) => _client.Post(_path + "/complete", completeTask);
    }
}
