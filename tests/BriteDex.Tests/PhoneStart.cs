using BriteDex.Device;

namespace BriteDex.Tests
{
    // Starts the app as the phone stand-in does (through MainActivity), against the server stand-in, with an empty data folder.
    public static class PhoneStart
    {
        public static Phone Run(string culture = "en-US", params string[] settings)
        {
            TestServer.Use(culture);
            Environment.SetEnvironmentVariable("LANG", culture);
            Environment.SetEnvironmentVariable("BRITEDEX_DATA", Directory.CreateTempSubdirectory("britedex").FullName);
            foreach (var name in new[] { "BRITEDEX_GOOGLE_ACCOUNT", "BRITEDEX_FACEBOOK_TOKEN", "BRITEDEX_LOCATION", "BRITEDEX_NIGHT" })
                Environment.SetEnvironmentVariable(name, null);
            foreach (var setting in settings)
                Environment.SetEnvironmentVariable(setting.Split('=')[0], setting.Substring(setting.IndexOf('=') + 1));
            Xamarin.Essentials.Connectivity.NetworkAccess = Xamarin.Essentials.NetworkAccess.Internet;
            // As in a new process, the previous app's message subscriptions are gone.
            typeof(Xamarin.Forms.MessagingCenter).GetMethod("ClearSubscribers", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).Invoke(null, null);
            var phone = new Phone();
            phone.Start();
            return phone;
        }
    }
}
