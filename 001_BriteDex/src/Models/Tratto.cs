/*
 * Holds one section name, tratto, with a boolean stato.
 */
namespace BriteDex.Models
{
    public class Tratto
    {
        public string tratto { get; set; }
        public bool stato { get; set; }
    }
}
