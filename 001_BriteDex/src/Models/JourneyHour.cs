/*
 * One time band: date parts, day name, fascia text, a codice that picks its colour, and a note.
 */
namespace BriteDex.Models
{
    public class JourneyHour
    {
        public int anno { get; set; }
        public int mese { get; set; }
        public string nome { get; set; }
        public int giorno { get; set; }
        public string fascia { get; set; }
        public string codice { get; set; }
        public string note { get; set; }
    }
}
