/*
 * Apple sign-in contract covering availability, credential-state lookup by user id, and a sign-in
 * call returning an AppleAccount; the state enum has explicit values 0 to 3.
 */
using System.Threading.Tasks;
using BriteDex.Classes;

namespace BriteDex.Interfaces
{
    public interface IAppleSignInService
    {
        bool IsAvailable { get; }
        Task<AppleSignInCredentialState> GetCredentialStateAsync(string userId);
        Task<AppleAccount> SignInAsync();
    }
}

namespace BriteDex.Classes
{
    public enum AppleSignInCredentialState
    {
        Authorized = 0,
        Revoked = 1,
        NotFound = 2,
        Unknown = 3
    }
}
