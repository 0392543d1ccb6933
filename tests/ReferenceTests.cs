/*
 * The reference jobs of CamundaService over the MongoDB stand-in: creating and updating business
 * documents, their change histories, and the per-day counter codes.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using DorleTor.Camunda.Infrastructures.Contracts;
using DorleTor.Camunda.Infrastructures.Serivces;
using Xunit;

namespace DorleTor.Camunda.Infrastructures.Tests
{
    /// <summary>
    /// Each test gets a fresh database from Connect, so every counter starts again at 0001.
    /// </summary>
    public class ReferenceTests
    {
        private readonly CamundaContext _context = StandIns.Connect();
        private readonly CamundaService<LoanDocument> _service;
        /// <summary>
        /// Codes are made of the tag, the local date as yyyyMMdd and a four-digit counter; the date
        /// is taken once here to build the expected values.
        /// </summary>
        private readonly string _today = DateTime.Now.ToString("yyyyMMdd");

        public ReferenceTests()
        {
            _service = new CamundaService<LoanDocument>(_context, _context);
        }

        [Fact]
        public async Task CreateRef_StoresTheDocumentUnderANewCode()
        {
            var first = await _service.CreateRef(new LoanDocument { Borrower = "Ann" });
            var second = await _service.CreateRef(new LoanDocument { Borrower = "Bob" });

            // CreateRef uses the document type's name as the tag, so two creates on one day give
            // the counters 0001 and 0002.
            Assert.Equal(("LoanDocument" + _today + "0001", "LoanDocument" + _today + "0002"), (first, second));
            // The document is read back through the reference repository, where the stored entity
            // wraps it in Document.
            var stored = await _context.ResolveReferenceRepository<LoanDocument>().GetSingleByExpression(x => x.Code == second);
            Assert.Equal("Bob", stored.Document.Borrower);
        }

        [Fact]
        public async Task UpdateRef_StoresTheDocumentAndRecordsOnlyTheChangedProperties()
        {
            var code = await _service.CreateRef(new LoanDocument { Borrower = "Ann", Amount = 5000 });

            // Only Amount differs between the stored document and the new one.
            await _service.UpdateRef(code, new LoanDocument { Borrower = "Ann", Amount = 7000 });

            var stored = await _context.ResolveReferenceRepository<LoanDocument>().GetSingleByExpression(x => x.Code == code);
            Assert.Equal(7000m, stored.Document.Amount);
            var history = Assert.Single(await _service.GetHistoriesByRefCode(code));
            // The history row gets its own code under the tag LoanDocumentHistory, counted apart
            // from the LoanDocument codes, and keeps the reference's code in RefCode.
            Assert.Equal(("LoanDocumentHistory" + _today + "0001", code), (history.Code, history.RefCode));
            var change = Assert.Single(history.Changes);
            // Only the changed property is listed, with its old and new values; Borrower is
            // unchanged and is left out.
            Assert.Equal(("Amount", "5000", "7000"), (change.Name, change.Old.ToString(), change.New.ToString()));
        }

        [Fact]
        public async Task GetHistoriesByRefCode_GivesTheRowsOfThatReferenceOnly()
        {
            var ann = await _service.CreateRef(new LoanDocument { Borrower = "Ann" });
            var bob = await _service.CreateRef(new LoanDocument { Borrower = "Bob" });
            await _service.UpdateRef(ann, new LoanDocument { Borrower = "Anna" });
            await _service.UpdateRef(bob, new LoanDocument { Borrower = "Rob" });
            // Three updates make three history rows, two of them for ann.
            await _service.UpdateRef(ann, new LoanDocument { Borrower = "Anne" });

            var histories = await _service.GetHistoriesByRefCode(ann);

            Assert.Equal(2, histories.Count());
            Assert.All(histories, history => Assert.Equal(ann, history.RefCode));
        }

        [Fact]
        public async Task GenerateCode_CountsPerTagAndDay()
        {
            // The counter is kept per tag: A reaches 0002 while B starts at 0001.
            var codes = new[] { await _service.GenerateCode("A"), await _service.GenerateCode("A"), await _service.GenerateCode("B") };

            Assert.Equal(new[] { "A" + _today + "0001", "A" + _today + "0002", "B" + _today + "0001" }, codes);
        }
    }
}
