/*
 * Carries a single ticket number, held as a 64-bit long.
 */
namespace BriteDex.Models
{
    public class CheckTicket
    {
        public long Ticket { get; set; }
    }
}
