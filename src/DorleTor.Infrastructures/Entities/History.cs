/*
 * One recorded update of a reference: the reference's code and the properties that changed.
 */
using System.Collections.Generic;
using DorleTor.Commons.Models;

namespace DorleTor.Infrastructures.Entities
{
    public class History : BaseEntity
    {
        public string RefCode { get; set; }
        public IEnumerable<Change> Changes { get; set; }
    }
}
