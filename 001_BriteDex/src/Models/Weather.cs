/*
 * Holds a temperature in degrees and when it was downloaded.
 */
using System;

namespace BriteDex.Models
{
    public class Weather
    {
        public float degrees { get; set; }
        public DateTime dateDownloaded { get; set; }
    }
}
