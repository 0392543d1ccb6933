/*
 * One differing property found by ChangeComparable: its name, and its old and new values.
 */
namespace DorleTor.Commons.Models
{
    public class Change
    {
        public string Name { get; set; }
        public object Old { get; set; }
        public object New { get; set; }
    }
}
