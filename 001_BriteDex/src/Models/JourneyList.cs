/*
 * Wraps a list of Journey entries under the key journeys.
 */
using System.Collections.Generic;

namespace BriteDex.Models
{
    public class JourneyList
    {
        public List<Journey> journeys { get; set; }
    }
}
