// Stands in for the Facebook login SDK (Xamarin.Facebook): login signs in with the access token BRITEDEX_FACEBOOK_TOKEN names; none set is a cancelled login.
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Xamarin.Facebook.Login;

namespace Xamarin.Facebook
{
    public class FacebookException : Exception
    {
        public FacebookException(string message) : base(message)
        {
        }
    }

    public interface IFacebookCallback
    {
        void OnCancel();
        void OnError(FacebookException error);
        void OnSuccess(Java.Lang.Object result);
    }

    public interface ICallbackManager
    {
        bool OnActivityResult(int requestCode, int resultCode, Intent data);
    }

    public static class CallbackManagerFactory
    {
        public static ICallbackManager Create() => new CallbackManager();
    }

    // The login activity's result reaches the callback that LoginManager registered here.
    class CallbackManager : ICallbackManager
    {
        internal IFacebookCallback Callback;

        public bool OnActivityResult(int requestCode, int resultCode, Intent data)
        {
            if (requestCode != LoginManager.RequestCode || Callback == null)
                return false;
            // Any result other than Ok is reported as a cancel in this stub, and OnError is never
            // called. The Facebook SDK reports a failed login through OnError.
            if (resultCode == (int)Result.Ok)
                Callback.OnSuccess(new LoginResult(new AccessToken(data.GetStringExtra(LoginManager.TokenExtra))));
            else
                Callback.OnCancel();
            return true;
        }
    }

    public class AccessToken : Java.Lang.Object
    {
        public AccessToken(string token)
        {
            Token = token;
        }

        public string Token { get; }
    }
}

namespace Xamarin.Facebook.Login
{
    public class LoginResult : Java.Lang.Object
    {
        public LoginResult(AccessToken accessToken)
        {
            AccessToken = accessToken;
        }

        public AccessToken AccessToken { get; }
    }

    public class LoginManager
    {
        internal const int RequestCode = 64206;
        internal const string TokenExtra = "access_token";

        public static LoginManager Instance { get; } = new LoginManager();

        public AccessToken CurrentAccessToken { get; private set; }

        public void RegisterCallback(ICallbackManager callbackManager, IFacebookCallback callback) => ((CallbackManager)callbackManager).Callback = callback;

        // Stands in for Facebook's login activity: it ends at once and hands its result to the calling activity.
        public void LogInWithReadPermissions(Activity activity, ICollection<string> permissions)
        {
            var token = Environment.GetEnvironmentVariable("BRITEDEX_FACEBOOK_TOKEN");
            CurrentAccessToken = string.IsNullOrEmpty(token) ? null : new AccessToken(token);
            // The permissions argument is ignored in this stub and no login screen is shown. The
            // SDK asks the user to grant the requested read permissions.
            activity.PerformActivityResult(RequestCode, CurrentAccessToken == null ? Result.Canceled : Result.Ok, new Intent().PutExtra(TokenExtra, token));
        }

        public void LogOut() => CurrentAccessToken = null;
    }
}

namespace Xamarin.Facebook.Login.Widget
{
    // Facebook's login button: a click logs in with its permissions and reports to the callback registered on it.
    public class LoginButton : Android.Widget.Button
    {
        ICollection<string> permissions = Array.Empty<string>();
        ICallbackManager callbackManager;
        IFacebookCallback callback;

        public LoginButton(Context context) : base(context)
        {
            // In this stub a click always starts a login. The SDK's button offers to log out
            // instead when a user is already signed in.
            Click += (sender, e) =>
            {
                LoginManager.Instance.RegisterCallback(callbackManager, callback);
                LoginManager.Instance.LogInWithReadPermissions((Activity)Context, permissions);
            };
        }

        public void SetPermissions(params string[] permissions) => this.permissions = permissions;

        public void RegisterCallback(ICallbackManager callbackManager, IFacebookCallback callback)
        {
            this.callbackManager = callbackManager;
            this.callback = callback;
        }
    }
}
