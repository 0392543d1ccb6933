/*
 * The business document type that the tests serve.
 */
using DorleTor.Infrastructures.Entities;

namespace DorleTor.Camunda.Infrastructures.Tests
{
    public class LoanDocument : BaseEntity
    {
        public decimal Amount { get; set; }
        public string Borrower { get; set; }
    }
}
