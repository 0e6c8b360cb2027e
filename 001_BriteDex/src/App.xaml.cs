/*
 * Serves as the application entry point. The constructor sets up push notifications, fills the
 * persisted Properties store with default keys, and shows a loader page. OnStart starts App Center
 * analytics and crash reporting and records whether the OS uses a dark theme. OnResume reads the
 * theme again and refreshes settings when online. Platform code sets a static platform-methods
 * hook through Init.
 */
using Com.OneSignal;
using Com.OneSignal.Abstractions;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using BriteDex.Interfaces;
using BriteDex.Models;
using BriteDex.Views;
using Xamarin.Forms;

namespace BriteDex
{
    public partial class App : Application
    {
        public App()
        {
            InitializeComponent();

            OneSignal.Current.StartInit("YOUR_ONESIGNAL_APP_ID")
              .InFocusDisplaying(OSInFocusDisplayOption.Notification)
              .EndInit();

            // Full seeding runs only when "IsLoggedIn" is missing, so existing installs keep their
            // stored values.
            if (!App.Current.Properties.ContainsKey("IsLoggedIn"))
            {
                App.Current.Properties.Add("IsLoggedIn", false);
                App.Current.Properties.Add("LoggedWith", "");
                App.Current.Properties.Add("User", "");
                App.Current.Properties.Add("Settings", "");
                App.Current.Properties.Add("News", "");
                App.Current.Properties.Add("Faqs", "");
                App.Current.Properties.Add("WeatherItaArea", "");
                App.Current.Properties.Add("WeatherFraArea", "");
                App.Current.Properties.Add("UserTickets", "");
                App.Current.Properties.Add("PopupClosure", "");

                // The save is not awaited, so the constructor goes on before it finishes.
                App.Current.SavePropertiesAsync();
            }

            // Stores that already have "IsLoggedIn" may still lack these later keys. Each one is
            // added on its own, and the ContainsKey check is needed because Add throws on a
            // duplicate key.
            if (!App.Current.Properties.ContainsKey("UserTickets"))
            {
                App.Current.Properties.Add("UserTickets", "");
                App.Current.SavePropertiesAsync();
            }

            if (!App.Current.Properties.ContainsKey("PopupClosure"))
            {
                App.Current.Properties.Add("PopupClosure", "");
                App.Current.SavePropertiesAsync();
            }

            MainPage = new LoaderPage(true);
        }

        protected override void OnStart()
        {
            AppCenter.Start("ios=YOUR_IOS_APP_SECRET;" +
                  "android=YOUR_ANDROID_APP_SECRET",
                  typeof(Analytics), typeof(Crashes));

            // Re-read on resume because the theme may change while the app is in the background.
            Globals.IsDarkMode = DependencyService.Get<Classes.IEnvironment>().GetOperatingSystemTheme() == Classes.Theme.Dark;
        }

        protected override void OnSleep()
        {
        }

        protected override void OnResume()
        {
            Globals.IsDarkMode = DependencyService.Get<Classes.IEnvironment>().GetOperatingSystemTheme() == Classes.Theme.Dark;

            // The settings refresh is skipped while offline.
            if (Classes.Utils.AppIsOnline())
            {
                Classes.Utils.UpdateSettings();
            }
        }

        public static IPlatformMethods PlatformMethods { get; private set; }

        public static void Init(IPlatformMethods platformMethods)
        {
            PlatformMethods = platformMethods;
        }
    }
}
