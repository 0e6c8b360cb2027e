/*
 * Holds one vehicle type, an id and a title.
 */
namespace BriteDex.Models
{
    public class VehicleType
    {
        public int id { get; set; }
        public string title { get; set; }
    }
}
