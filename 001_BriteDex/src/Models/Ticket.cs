/*
 * Holds one ticket kept in Globals.Tickets: Abbonamento number, Status, TransitiDisponibili count,
 * TipoTitolo and the ValidoDal and ValidoAl dates.
 */
using System;

namespace BriteDex.Models
{
    public class Ticket
    {
        public long Abbonamento { get; set; }
        public string Status { get; set; }
        public int TransitiDisponibili { get; set; }
        public string TipoTitolo { get; set; }
        public DateTime ValidoDal { get; set; }
        public DateTime ValidoAl { get; set; }
    }
}
