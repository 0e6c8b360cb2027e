/*
 * Holds one equipment entry with an id, type and temps text.
 */
namespace BriteDex.Models
{
    public class Equipement
    {
        public string id { get; set; }
        public string temps { get; set; }
        public string type { get; set; }
    }
}
