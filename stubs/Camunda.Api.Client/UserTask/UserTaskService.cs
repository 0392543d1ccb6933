/*
 * Stand-in for the published client's user task service: picks a task by its id.
 */
namespace Camunda.Api.Client.UserTask
{
    public class UserTaskService
    {
        private readonly CamundaClient _client;

        internal UserTaskService(CamundaClient client)
        {
            _client = client;
        }

        public UserTaskResource this[string taskId] => new UserTaskResource(_client, "task/" + taskId);
    }
}
