/*
 * The example's own business document: a loan application.
 */
using DorleTor.Infrastructures.Entities;

namespace Example
{
    public class LoanApplication : BaseEntity
    {
        public string Borrower { get; set; }
        public decimal Amount { get; set; }
    }
}
