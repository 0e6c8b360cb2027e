/*
 * Holds one journey: ids, andata and ritorno dates as text, direzione, vehicle, class and profile
 * ids, price text, and fasce, one list of JourneyHour bands per day.
 */
using System.Collections.Generic;

namespace BriteDex.Models
{
    public class Journey
    {
        public int id { get; set; }
        public int userId { get; set; }
        public string dateInserted { get; set; }
        public string andata { get; set; }
        public string ritorno { get; set; }
        public string direzione { get; set; }
        public int idClasse { get; set; }
        public int idVehicle { get; set; }
        public int idProfilo { get; set; }
        public string prezzo { get; set; }
        public List<List<JourneyHour>> fasce { get; set; }
    }
}
