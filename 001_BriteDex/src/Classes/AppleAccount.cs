/*
 * Plain data holder for the account details returned by an Apple sign-in.
 */
namespace BriteDex.Classes
{
    public class AppleAccount
    {
        public string Email { get; set; }

        public string Name { get; set; }

        public string Token { get; set; }

        public string RealUserStatus { get; set; }

        public string UserId { get; set; }
    }
}
