/*
 * Holds the map data: temperatures, lastUpdate text, section states, traffic events and equipment
 * lists.
 */
namespace BriteDex.Models
{
    public class Map
    {
        public TemperatureList info { get; set; }
        public string lastUpdate { get; set; }
        public TrattoList etat { get; set; }
        public EvenementTrafic evt { get; set; }
        public Equipements temps { get; set; }
    }
}
