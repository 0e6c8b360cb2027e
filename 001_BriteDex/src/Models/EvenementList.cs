/*
 * Wraps the list of Evenement entries under the key evenement.
 */
using System.Collections.Generic;

namespace BriteDex.Models
{
    public class EvenementList
    {
        public List<Evenement> evenement { get; set; }
    }
}
