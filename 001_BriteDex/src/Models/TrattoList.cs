/*
 * Wraps the list of Tratto entries under the key troncon.
 */
using System.Collections.Generic;

namespace BriteDex.Models
{
    public class TrattoList
    {
        public List<Tratto> troncon { get; set; }
    }
}
