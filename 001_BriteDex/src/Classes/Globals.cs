using System.Collections.Generic;
using BriteDex.Models;

namespace BriteDex
{
    /// <summary>
    /// What the app keeps in memory while it runs: the downloaded data and the theme.
    /// </summary>
    public static class Globals
    {
        public static bool IsDarkMode { get; set; }
        public static Setting Settings { get; set; }
        public static NewsList News { get; set; } = new NewsList();
        public static Faq Faqs { get; set; } = new Faq();
        public static List<Ticket> Tickets { get; set; } = new List<Ticket>();
    }
}
