/*
 * Wraps the list of Temperature entries under the key temperature.
 */
using System.Collections.Generic;

namespace BriteDex.Models
{
    public class TemperatureList
    {
        public List<Temperature> temperature { get; set; }
    }
}
