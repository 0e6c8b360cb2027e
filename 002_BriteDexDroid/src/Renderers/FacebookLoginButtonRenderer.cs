/*
 * Renders FacebookLoginButton on Android as the Facebook SDK's LoginButton, asking for
 * public_profile and email. The native button is created once per renderer and its callback is
 * registered with the shared callback manager in MainActivity; each element change then copies
 * CustomText and sets the element's Logout action.
 */
using Android.Content;
using BriteDex.Droid.Renderers;
using Xamarin.Facebook;
using Xamarin.Facebook.Login;
using Xamarin.Facebook.Login.Widget;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(BriteDex.FacebookLoginButton), typeof(FacebookLoginButtonRenderer))]
namespace BriteDex.Droid.Renderers
{
    /// <summary>
    /// Shows Facebook's login button. The login result comes back through MainActivity's callback
    /// manager and runs the element's OnSuccess (with the access token), OnCancel or OnError.
    /// </summary>
    public class FacebookLoginButtonRenderer : ViewRenderer<FacebookLoginButton, LoginButton>
    {
        public FacebookLoginButtonRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<FacebookLoginButton> e)
        {
            base.OnElementChanged(e);

            if (e.NewElement != null)
            {
                // Creating the control only once keeps a second callback from being registered
                // when the element is replaced.
                if (Control == null)
                {
                    var button = new LoginButton(Context);
                    button.SetPermissions("public_profile", "email");
                    button.RegisterCallback(MainActivity.CallbackManager, new FacebookCallback(this));
                    SetNativeControl(button);
                }
                Control.Text = e.NewElement.CustomText;
                // Logout goes through the shared LoginManager instance, not through this control.
                e.NewElement.Logout = () => LoginManager.Instance.LogOut();
            }
        }

        class FacebookCallback : Java.Lang.Object, IFacebookCallback
        {
            readonly FacebookLoginButtonRenderer renderer;

            public FacebookCallback(FacebookLoginButtonRenderer renderer)
            {
                this.renderer = renderer;
            }

            public void OnSuccess(Java.Lang.Object result)
            {
                // Element is read when the callback fires, so with no element attached nothing
                // runs; the command receives the token string.
                renderer.Element?.OnSuccess?.Execute(((LoginResult)result).AccessToken.Token);
            }

            public void OnCancel()
            {
                renderer.Element?.OnCancel?.Execute(null);
            }

            public void OnError(FacebookException error)
            {
                // Only the exception's message reaches OnError.
                renderer.Element?.OnError?.Execute(error.Message);
            }
        }
    }
}
