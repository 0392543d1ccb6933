/*
 * Stored wrapper of a business document of type T; cases and tasks point at it by its Code.
 */
namespace DorleTor.Infrastructures.Entities
{
    public class Reference<T> : BaseEntity where T : BaseEntity
    {
        public T Document { get; set; }
    }
}
