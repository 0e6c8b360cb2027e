/*
 * Holds the fields of a contact message: sender details, subject text and id, the message itself
 * and a privacy flag.
 */
namespace BriteDex.Models
{
    public class Contact
    {
        public string Company { get; set; }
        public string Email { get; set; }
        public string Firstname { get; set; }
        public string Lastname { get; set; }
        public string Message { get; set; }
        public string Phone { get; set; }
        public bool Privacy { get; set; }
        public string Subject { get; set; }
        public string SubjectId { get; set; }
    }
}
