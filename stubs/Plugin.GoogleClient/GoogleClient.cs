// Stand-in for Plugin.GoogleClient: signs in as the account in setting BRITEDEX_GOOGLE_ACCOUNT, written "id|first name|last name|email";
// with none set the sign-in is canceled.
using System;
using System.Threading.Tasks;
using Plugin.GoogleClient.Shared;

namespace Plugin.GoogleClient.Shared
{
    public class GoogleUser
    {
        public string Id { get; set; }
        public string GivenName { get; set; }
        public string FamilyName { get; set; }
        public string Email { get; set; }
    }

    public class GoogleClientResultEventArgs<T> : EventArgs
    {
        public GoogleClientResultEventArgs(T data, string message)
        {
            Data = data;
            Message = message;
        }

        public T Data { get; }
        public string Message { get; }
    }

    public interface IGoogleClientManager
    {
        event EventHandler<GoogleClientResultEventArgs<GoogleUser>> OnLogin;
        /// <summary>
        /// The library's LoginAsync returns Task&lt;GoogleResponse&lt;GoogleUser&gt;&gt;, which
        /// carries the user and a status. Here it is a plain Task, and the user arrives only
        /// through OnLogin and CurrentUser.
        /// </summary>
        Task LoginAsync();
        void Logout();
    }

    public class GoogleClientBaseException : Exception
    {
        public GoogleClientBaseException(string message) : base(message) { }
    }

    public class GoogleClientSignInNetworkErrorException : GoogleClientBaseException
    {
        public GoogleClientSignInNetworkErrorException() : base("Network error") { }
    }

    public class GoogleClientSignInCanceledErrorException : GoogleClientBaseException
    {
        public GoogleClientSignInCanceledErrorException() : base("Sign in canceled") { }
    }

    public class GoogleClientSignInInvalidAccountErrorException : GoogleClientBaseException
    {
        public GoogleClientSignInInvalidAccountErrorException() : base("Invalid account") { }
    }

    public class GoogleClientSignInInternalErrorException : GoogleClientBaseException
    {
        public GoogleClientSignInInternalErrorException() : base("Internal error") { }
    }

    public class GoogleClientNotInitializedErrorException : GoogleClientBaseException
    {
        public GoogleClientNotInitializedErrorException() : base("GoogleClientManager.Initialize was not called") { }
    }
}

namespace Plugin.GoogleClient
{
    public static class CrossGoogleClient
    {
        public static IGoogleClientManager Current { get; } = new GoogleClientManager();
    }

    public class GoogleClientManager : IGoogleClientManager
    {
        static bool initialized;

        // Called by the Android start; the activity is an object here since this library has no Android types.
        public static void Initialize(object activity, string serverClientId = null, string clientId = null)
        {
            initialized = true;
        }

        /// <summary>
        /// This is empty here. The library's Android version passes the activity result to Google
        /// sign-in to finish a login.
        /// </summary>
        public static void OnAuthCompleted(int requestCode, object resultCode, object data)
        {
        }

        public GoogleUser CurrentUser { get; private set; }

        public event EventHandler<GoogleClientResultEventArgs<GoogleUser>> OnLogin;

        public Task LoginAsync()
        {
            if (!initialized)
                throw new GoogleClientNotInitializedErrorException();
            var account = Environment.GetEnvironmentVariable("BRITEDEX_GOOGLE_ACCOUNT")?.Split('|');
            if (account == null || account.Length < 4)
                throw new GoogleClientSignInCanceledErrorException();
            CurrentUser = new GoogleUser { Id = account[0], GivenName = account[1], FamilyName = account[2], Email = account[3] };
            OnLogin?.Invoke(this, new GoogleClientResultEventArgs<GoogleUser>(CurrentUser, "Login success"));
            return Task.CompletedTask;
        }

        public void Logout() => CurrentUser = null;
    }
}
