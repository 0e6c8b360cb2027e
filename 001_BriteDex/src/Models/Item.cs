/*
 * Holds one FAQ or news item: id, title, slug, image, icon, date text and its content blocks;
 * categoryId matches a Category id.
 */
using System.Collections.Generic;

namespace BriteDex.Models
{
    public class Item
    {
        public int id { get; set; }
        public string title { get; set; }
        public string slug { get; set; }
        public string image { get; set; }
        public int categoryId { get; set; }
        public bool evidenza { get; set; }
        public string icon { get; set; }
        public string date { get; set; }
        public List<Block> blocks { get; set; }
    }
}
