/*
 * Holds the FAQ categories and the items that point to them by categoryId.
 */
using System.Collections.Generic;

namespace BriteDex.Models
{
    public class Faq
    {
        public List<Category> categories { get; set; }
        public List<Item> items { get; set; }
    }
}
