/*
 * Stand-in for the published client's completion request: the variables to complete with.
 */
using System.Collections.Generic;

namespace Camunda.Api.Client.UserTask
{
    public class CompleteTask
    {
        public Dictionary<string, VariableValue> Variables { get; set; } = new Dictionary<string, VariableValue>();

        public CompleteTask SetVariable(string name, object value)
        {
            Variables[name] = VariableValue.FromObject(value);
            return this;
        }
    }
}
