/*
 * Holds one profile choice with id, title and slug.
 */
namespace BriteDex.Models
{
    public class Profile
    {
        public int id { get; set; }
        public string title { get; set; }
        public string slug { get; set; }
    }
}
