/*
 * Holds one country's temperature in degrees as a float.
 */
namespace BriteDex.Models
{
    public class Temperature
    {
        public string country { get; set; }
        public float degrees { get; set; }
    }
}
