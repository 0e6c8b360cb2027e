/*
 * Holds one vehicle with class and type ids, a title and an icon.
 */
namespace BriteDex.Models
{
    public class Vehicle
    {
        public int id { get; set; }
        public int classeVeicoloId { get; set; }
        public int typeVeicoloId { get; set; }
        public string title { get; set; }
        public string icon { get; set; }
    }
}
