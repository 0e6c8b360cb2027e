/*
 * Holds one content block of a news or FAQ item.
 */
namespace BriteDex.Models
{
    public class Block
    {
        public string type { get; set; }
        public string text { get; set; }
        public string src { get; set; }
    }
}
