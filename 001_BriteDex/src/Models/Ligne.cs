/*
 * Wraps a single string, ligneString, used as Evenement.synthese.
 */
namespace BriteDex.Models
{
    public class Ligne
    {
        public string ligneString { get; set; }
    }
}
