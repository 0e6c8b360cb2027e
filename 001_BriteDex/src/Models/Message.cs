/*
 * Holds an API reply: a status flag, description and a User.
 */
namespace BriteDex.Models
{
    public class Message
    {
        public bool status { get; set; }
        public string description { get; set; }
        public User dati { get; set; }
    }
}
