/*
 * Wraps an EquipementList; Map.temps holds one of these.
 */
namespace BriteDex.Models
{
    public class Equipements
    {
        public EquipementList equipements { get; set; }
    }
}
