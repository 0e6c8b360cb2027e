/*
 * Holds one category that FAQ and news items group under.
 */
namespace BriteDex.Models
{
    public class Category
    {
        public int id { get; set; }
        public string title { get; set; }
        public string icon { get; set; }
    }
}
