/*
 * Starts the Android app: initialises the plugins and Forms, registers the environment service,
 * subscribes to the webcam page's orientation messages, then loads App. It also forwards
 * permission results to Xamarin.Essentials and activity results to the Google client and to the
 * Facebook callback manager that the Facebook login renderer registers with.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using BriteDex.Classes;
using BriteDex.Droid.Renderers;
using BriteDex.Views;
using Plugin.CurrentActivity;
using Plugin.GoogleClient;
using Xamarin.Facebook;
using Xamarin.Forms;

namespace BriteDex.Droid
{
    [Activity(Label = "BriteDex", MainLauncher = true, ScreenOrientation = ScreenOrientation.Portrait,
        ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation | ConfigChanges.UiMode | ConfigChanges.ScreenLayout | ConfigChanges.SmallestScreenSize)]
    public class MainActivity : Xamarin.Forms.Platform.Android.FormsAppCompatActivity
    {
        /// <summary>
        /// Receives the Facebook login result that comes back through OnActivityResult.
        /// </summary>
        public static ICallbackManager CallbackManager { get; } = CallbackManagerFactory.Create();

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // These setup calls run before LoadApplication, so pages built by App find the current
            // activity, popups, maps and the Google client ready.
            CrossCurrentActivity.Current.Init(this, savedInstanceState);
            Xamarin.Essentials.Platform.Init(this, savedInstanceState);
            Rg.Plugins.Popup.Popup.Init(this);
            Forms.Init(this, savedInstanceState);
            Xamarin.FormsMaps.Init(this, savedInstanceState);
            GoogleClientManager.Initialize(this);
            // Pages resolve IEnvironment through DependencyService; Environment_Android answers on
            // this platform.
            DependencyService.Register<IEnvironment, Environment_Android>();

            // Only the webcam video may turn to landscape; the app is portrait otherwise.
            MessagingCenter.Subscribe<WebcamDetailPage>(this, "AllowLandscape", sender => RequestedOrientation = ScreenOrientation.FullSensor);
            // Only messages sent with a WebcamDetailPage as sender reach these two handlers.
            MessagingCenter.Subscribe<WebcamDetailPage>(this, "PreventLandscape", sender => RequestedOrientation = ScreenOrientation.Portrait);

            LoadApplication(new App());
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
            Xamarin.Essentials.Platform.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }

        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            // Every activity result goes to both the Google client and the Facebook callback
            // manager, so either login can complete here.
            GoogleClientManager.OnAuthCompleted(requestCode, resultCode, data);
            CallbackManager.OnActivityResult(requestCode, (int)resultCode, data);
        }

        /// <summary>
        /// An open popup gets the back key first.
        /// </summary>
        public override void OnBackPressed()
        {
            Rg.Plugins.Popup.Popup.SendBackPressed(base.OnBackPressed);
        }
    }
}
