/*
 * One page of results, with Count giving the number of all matches, not only those on the page.
 */
using System.Collections.Generic;

namespace DorleTor.Commons.Models
{
    public class FetchResult<T>
    {
        public long Count { get; set; }
        public IEnumerable<T> Models { get; set; }
    }
}
