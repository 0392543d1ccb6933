/*
 * Connecting, and the case and task jobs of CamundaService over the MongoDB stand-in: pages with
 * counts and keys, pending pages, single reads, the tasks of a case and deletes, each case and
 * task joined with its reference.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DorleTor.Camunda.Infrastructures.Contracts;
using DorleTor.Camunda.Infrastructures.Entities;
using DorleTor.Camunda.Infrastructures.Serivces;
using DorleTor.Infrastructures.Entities;
using MongoDB.Bson;
using MongoDB.Driver;
using Xunit;

namespace DorleTor.Camunda.Infrastructures.Tests
{
    /// <summary>
    /// Each test gets a new instance and, through Connect, a new database, so the seed below is all
    /// a test sees.
    /// </summary>
    public class CaseAndTaskTests
    {
        private readonly CamundaContext _context = StandIns.Connect();
        private readonly CamundaService<LoanDocument> _service;
        private readonly string _refCode;

        public CaseAndTaskTests()
        {
            _service = new CamundaService<LoanDocument>(_context, _context);
            // This creates the one stored LoanDocument that the seeded records point to by
            // RefCode; .Result blocks because a constructor cannot await.
            _refCode = _service.CreateRef(new LoanDocument { Borrower = "Ann", Amount = 5000 }).Result;
            // case-1 is a started loan with a group and owner, case-2 an ended loan whose RefCode
            // names no stored document, and case-3 a card case.
            StandIns.Insert(_context, "CamundaCase", Record("case-1", "loan", "start").Add("Group", "g1").Add("Owner", "o1"),
                Record("case-2", "loan", "end").Set("RefCode", "no-such-ref"), Record("case-3", "card", "update"));
            // task-1 and task-2 belong to case-1 through ProcessInstanceCode, task-2 has ended,
            // and task-3 is a card task of case-3.
            StandIns.Insert(_context, "CamundaTask", Record("task-1", "loan", "create", "review", "case-1"),
                Record("task-2", "loan", "end", "approve", "case-1"), Record("task-3", "card", "create", "review", "case-3"));
        }

        /// <summary>
        /// The conditional entries add ActivityCode and ProcessInstanceCode only when a value is
        /// given, so case records lack those fields instead of holding nulls.
        /// </summary>
        private BsonDocument Record(string code, string process, string eventType, string activity = null, string instance = null)
        {
            return new BsonDocument
            {
                { "Code", code }, { "ProcessDefCode", process }, { "EventType", eventType }, { "RefCode", _refCode },
                { "ActivityCode", activity, activity != null }, { "ProcessInstanceCode", instance, instance != null }
            };
        }

        /// <summary>
        /// The codes are sorted so that assertions ignore the order in which the store returns
        /// them.
        /// </summary>
        private static string[] Codes(IEnumerable<BaseEntity> models) => models.Select(model => model.Code).OrderBy(code => code).ToArray();

        /// <summary>
        /// A null key becomes an empty list, which the tests treat as no limit: with no process
        /// key, review tasks of both processes come back.
        /// </summary>
        private static KeyedService Keyed(CamundaContext context, string process, string task)
        {
            return new KeyedService(context, process == null ? new string[0] : new[] { process }, task == null ? new string[0] : new[] { task });
        }

        [Fact]
        public async Task Connect_ReadsTheSettingsOrTheirDefaults()
        {
            Assert.Equal(Environment.GetEnvironmentVariable("CAMUNDA_DB_NAME"), _context.GetDatabase().DatabaseNamespace.DatabaseName);

            // Clearing the settings leaves the existing context alone; only the new builder sees
            // the defaults, and the next Connect writes the settings again.
            Environment.SetEnvironmentVariable("CAMUNDA_CONNECTION_STRING", null);
            Environment.SetEnvironmentVariable("CAMUNDA_DB_NAME", null);
            var builder = new CamundaDbBuilder();
            Assert.Equal(("mongodb://localhost:27017", "camunda"), (await builder.GetConnectionString(), await builder.GetDatabaseName()));
        }

        [Fact]
        public async Task GetCasePageByExpression_CountsAllMatchesAndJoinsReferencesOnOnePage()
        {
            var sort = Builders<CamundaCase>.Sort.Ascending(x => x.Code);
            // With one per page by ascending code, page 1 holds case-1 and page 2 holds case-2.
            var first = await _service.GetCasePageByExpression(x => x.ProcessDefCode == "loan", 1, 1, sort);
            var second = await _service.GetCasePageByExpression(x => x.ProcessDefCode == "loan", 2, 1, sort);

            // Count is all matches, 2, not the page size, 1.
            Assert.Equal(2, first.Count);
            var @case = Assert.Single(first.Models);
            Assert.Equal(("case-1", "g1", "o1", "Ann"), (@case.Code, @case.Group, @case.Owner, @case.Reference.Document.Borrower));
            // case-2's RefCode has no stored document, so its reference is null.
            Assert.Null(Assert.Single(second.Models).Reference);
        }

        [Fact]
        public async Task GetCasePageByExpression_TakesTenWhenQuantityIsZeroOrLess()
        {
            StandIns.Insert(_context, "CamundaCase", Enumerable.Range(0, 11).Select(i => Record("bulk-" + i, "bulk", "start")).ToArray());

            var page = await _service.GetCasePageByExpression(x => x.ProcessDefCode == "bulk", 1, -5);

            // A quantity of -5 gives ten models, while Count still reports all eleven matches.
            Assert.Equal((11, 10), (page.Count, page.Models.Count()));
        }

        [Fact]
        public async Task CasePages_KeepToTheDerivedServicesProcessKeys()
        {
            // The expression and the key both apply: of case-2 and case-3, only case-3 has the
            // card key, and Count shows that the key limits the total too.
            var page = await Keyed(_context, "card", null).GetCasePageByExpression(x => x.Code != "case-1", 1);
            // Of the loan cases, case-2 has ended, so only case-1 is pending.
            var pending = await Keyed(_context, "loan", null).GetPendingCasePageByExpression(null, 1);

            Assert.Equal(1, page.Count);
            Assert.Equal(new[] { "case-3" }, Codes(page.Models));
            Assert.Equal(new[] { "case-1" }, Codes(pending.Models));
        }

        [Fact]
        public async Task GetPendingCasePageByExpression_LeavesOutEndedCases()
        {
            // A null expression matches every case; pending drops case-2, whose EventType is end.
            var page = await _service.GetPendingCasePageByExpression(null, 1);

            Assert.Equal(2, page.Count);
            Assert.Equal(new[] { "case-1", "case-3" }, Codes(page.Models));
        }

        [Fact]
        public async Task GetCaseByCode_JoinsTheReferenceOrGivesNull()
        {
            var @case = await _service.GetCaseByCode("case-1");

            Assert.Equal(("loan", "g1", "o1", 5000m), (@case.ProcessDefCode, @case.Group, @case.Owner, @case.Reference.Document.Amount));
            // An unknown code gives null rather than an exception.
            Assert.Null(await _service.GetCaseByCode("case-9"));
        }

        [Fact]
        public async Task GetTaskPageByExpression_MatchesTaskKeysOnActivityAndProcessKeysOnDefinition()
        {
            // Task keys are compared with ActivityCode, so review picks task-1 and task-3; adding
            // the loan key narrows it to task-1.
            var review = await Keyed(_context, null, "review").GetTaskPageByExpression(null, 1);
            var loanReview = await Keyed(_context, "loan", "review").GetTaskPageByExpression(null, 1);

            Assert.Equal(new[] { "task-1", "task-3" }, Codes(review.Models));
            Assert.Equal(1, loanReview.Count);
            Assert.Equal("Ann", Assert.Single(loanReview.Models).Reference.Document.Borrower);
        }

        [Fact]
        public async Task GetPendingTaskPageByExpression_LeavesOutEndedTasks()
        {
            // task-2 has ended, so it is left out of both the page and its Count.
            var page = await _service.GetPendingTaskPageByExpression(null, 1);

            Assert.Equal(2, page.Count);
            Assert.Equal(new[] { "task-1", "task-3" }, Codes(page.Models));
        }

        [Fact]
        public async Task GetTaskByCode_JoinsTheReferenceOrGivesNull()
        {
            var task = await _service.GetTaskByCode("task-2");

            Assert.Equal(("approve", "case-1", "Ann"), (task.ActivityCode, task.ProcessInstanceCode, task.Reference.Document.Borrower));
            Assert.Null(await _service.GetTaskByCode("task-9"));
        }

        [Fact]
        public async Task GetTasksByCase_GivesTheTasksOfTheProcessInstance()
        {
            // Tasks are matched by ProcessInstanceCode equal to the case code, giving task-1 and
            // task-2 but not task-3.
            var tasks = await _service.GetTasksByCase("case-1");

            Assert.Equal(new[] { "task-1", "task-2" }, Codes(tasks));
            Assert.All(tasks, task => Assert.Equal(_refCode, task.Reference.Code));
        }

        [Fact]
        public async Task DeleteCaseAndDeleteTask_RemoveOnlyTheirCode()
        {
            await _service.DeleteCase("case-1");
            await _service.DeleteTask("task-1");

            Assert.Null(await _service.GetCaseByCode("case-1"));
            Assert.Null(await _service.GetTaskByCode("task-1"));
            // The other case and task remain, so each delete removes only the record with its own
            // code.
            Assert.NotNull(await _service.GetCaseByCode("case-3"));
            Assert.NotNull(await _service.GetTaskByCode("task-2"));
        }
    }
}
