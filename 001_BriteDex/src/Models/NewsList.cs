/*
 * Holds news categories and the items shown under them.
 */
using System.Collections.Generic;

namespace BriteDex.Models
{
    public class NewsList
    {
        public List<Category> categories { get; set; }
        public List<Item> items { get; set; }
    }
}
