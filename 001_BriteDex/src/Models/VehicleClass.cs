/*
 * Holds one vehicle class with id, title, icon and description.
 */
namespace BriteDex.Models
{
    public class VehicleClass
    {
        public int id { get; set; }
        public string title { get; set; }
        public string icon { get; set; }
        public string description { get; set; }
    }
}
