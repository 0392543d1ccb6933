/*
 * A service limited to some process and task definition keys, as a derived service of a caller's.
 */
using System.Collections.Generic;
using DorleTor.Camunda.Infrastructures.Contracts;
using DorleTor.Camunda.Infrastructures.Serivces;

namespace DorleTor.Camunda.Infrastructures.Tests
{
    public class KeyedService : CamundaService<LoanDocument>
    {
        private readonly string[] _processKeys;
        private readonly string[] _taskKeys;

        public KeyedService(CamundaContext context, string[] processKeys, string[] taskKeys) : base(context, context)
        {
            _processKeys = processKeys;
            _taskKeys = taskKeys;
        }

        protected override IEnumerable<string> ProcessDefinitionKeys() => _processKeys;

        protected override IEnumerable<string> TaskDefinitionKeys() => _taskKeys;
    }
}
