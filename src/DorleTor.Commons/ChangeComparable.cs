/*
 * Compares two objects property by property and lists each public property whose value differs,
 * with its old and new values.
 */
using System.Collections.Generic;
using System.Linq;
using DorleTor.Commons.Models;

namespace DorleTor.Commons
{
    public class ChangeComparable
    {
        private readonly object _old;
        private readonly object _new;

        public ChangeComparable(object old, object @new)
        {
            _old = old;
            _new = @new;
        }

        public IEnumerable<Change> Compare()
        {
            return _new.GetType().GetProperties()
                .Select(property => new Change
                {
                    Name = property.Name,
                    Old = property.GetValue(_old),
                    New = property.GetValue(_new)
                })
                .Where(change => !Equals(change.Old, change.New))
                .ToList();
        }
    }
}
