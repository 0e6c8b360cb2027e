/*
 * Holds one traffic event with its type, nature, idLocalisant, typeLoc and a Ligne synthese.
 */
namespace BriteDex.Models
{
    public class Evenement
    {
        public string type { get; set; }
        public string nature { get; set; }
        public string idLocalisant { get; set; }
        public string typeLoc { get; set; }
        public Ligne synthese { get; set; }
    }
}
