/*
 * Holds a user's ids, names, email, password, token, privacy flag, profile and vehicle ids, social
 * login ids and culture; ReservationCompletePage reads it back from JSON stored under the app
 * property User.
 */
namespace BriteDex.Models
{
    public class User
    {
        public int UserId { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Email { get; set; }
        public string Password { get; set; }
        public string Token { get; set; }
        public bool Privacy { get; set; }
        public int Profile { get; set; }
        public int Vehicle { get; set; }
        public bool LoginSocial { get; set; }
        public string IdFacebook { get; set; }
        public string IdGoogle { get; set; }
        public string IdApple { get; set; }
        public string Culture { get; set; }
    }
}
