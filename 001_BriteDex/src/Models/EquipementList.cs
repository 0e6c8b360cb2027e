/*
 * Wraps the list of Equipement entries under the key equipement.
 */
using System.Collections.Generic;

namespace BriteDex.Models
{
    public class EquipementList
    {
        public List<Equipement> equipement { get; set; }
    }
}
