/*
 * Stand-in for the published client's start request: the process variables to start with.
 */
using System.Collections.Generic;

namespace Camunda.Api.Client.ProcessDefinition
{
    public class StartProcessInstance
    {
        public Dictionary<string, VariableValue> Variables { get; set; } = new Dictionary<string, VariableValue>();

        public StartProcessInstance SetVariable(string name, object value)
        {
            Variables[name] = VariableValue.FromObject(value);
            return this;
        }
    }
}
