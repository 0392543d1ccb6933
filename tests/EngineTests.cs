/*
 * The engine jobs of CamundaService against the engine stand-in: the key or task id and every
 * variable with its value and type arrive in the REST call, with the account from the settings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DorleTor.Camunda.Infrastructures.Serivces;
using Xunit;

namespace DorleTor.Camunda.Infrastructures.Tests
{
    public class EngineTests
    {
        private readonly CamundaService<LoanDocument> _service;

        public EngineTests()
        {
            var context = StandIns.Connect();
            _service = new CamundaService<LoanDocument>(context, context);
        }

        [Fact]
        public async Task StartCase_SendsTheKeyAndVariables()
        {
            // The account is set after the service is built, so the header check expects the
            // settings to be read when the call is made.
            Environment.SetEnvironmentVariable("CAMUNDA_USER", "ann");
            Environment.SetEnvironmentVariable("CAMUNDA_PASSWORD", "secret");
            await _service.StartCase("loan-approval", new Dictionary<string, object> { ["amount"] = 5000, ["borrower"] = "Ann" });

            var (path, body) = StandIns.Engine.Received.Last();
            Assert.Equal("/engine-rest/process-definition/key/loan-approval/start", path);
            Assert.Equal("Basic YW5uOnNlY3JldA==", StandIns.Engine.Authorization);
            // Each variable becomes an object with a value and a type; the int is sent as Integer
            // and the string as String.
            Assert.Equal("""{"amount":{"value":5000,"type":"Integer"},"borrower":{"value":"Ann","type":"String"}}""", body["variables"].ToJsonString());
        }

        [Fact]
        public async Task Complete_SendsTheTaskIdAndVariables()
        {
            // The task id goes into the path, and the variables go into the body as they do for
            // StartCase.
            await _service.Complete("task-7", new Dictionary<string, object> { ["approved"] = true });

            var (path, body) = StandIns.Engine.Received.Last();
            Assert.Equal("/engine-rest/task/task-7/complete", path);
            // A bool is sent with the type Boolean.
            Assert.Equal("""{"approved":{"value":true,"type":"Boolean"}}""", body["variables"].ToJsonString());
        }
    }
}
