/*
 * Stand-in for the published client's started process instance, as the engine answers it.
 */
namespace Camunda.Api.Client.ProcessDefinition
{
    public class ProcessInstanceWithVariables
    {
        public string Id { get; set; }
        public string DefinitionId { get; set; }
        public bool Ended { get; set; }

        public override string ToString() => $"ProcessInstance [Id={Id}, DefinitionId={DefinitionId}, Ended={Ended}]";
    }
}
