/*
 * Counter behind generated codes: one record per tag and day, its Code the key, Count the last
 * number given.
 */
namespace DorleTor.Infrastructures.Entities
{
    public class CodeGenerate : BaseEntity
    {
        public int Count { get; set; }
    }
}
