/*
 * Holds a list of TrafficInfo entries. Each entry keeps its date and hour as separate strings,
 * plus a type and description text; nothing here parses them.
 */
using System.Collections.Generic;

namespace BriteDex.Models
{
    public class Traffic
    {
        public List<TrafficInfo> infos { get; set; }

        public class TrafficInfo
        {
            public string year { get; set; }
            public string month { get; set; }
            public string day { get; set; }
            public string dayString { get; set; }
            public string hour { get; set; }
            public string type { get; set; }
            public string description { get; set; }
        }
    }
}
