/*
 * Holds one key and text pair, looked up by Key.
 */
namespace BriteDex.Models
{
    public class Labels
    {
        public string Key { get; set; }
        public string Value { get; set; }
    }
}
