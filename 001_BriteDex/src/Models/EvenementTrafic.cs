/*
 * Wraps an EvenementList; Map.evt holds one of these.
 */
namespace BriteDex.Models
{
    public class EvenementTrafic
    {
        public EvenementList evenementTrafic { get; set; }
    }
}
