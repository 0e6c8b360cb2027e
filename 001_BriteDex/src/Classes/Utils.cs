/*
 * Static helpers for connectivity checks, string and image utilities, and refreshing cached
 * weather and settings. Weather for the two area coordinates and the settings object are stored as
 * JSON strings in Application.Current.Properties and saved with SavePropertiesAsync after each
 * change. UpdateSettings drives the flow: it refreshes weather only when both weather keys already
 * exist. It then compares map timestamps to decide whether to replace Globals.Settings, persist it
 * and notify views through MessagingCenter.
 */
using Nancy.Json;
using System;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using BriteDex.Classes;
using BriteDex.Models;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Http;
using System.Globalization;

namespace BriteDex.Classes
{
    public class Utils
    {
        /// <summary>
        /// Shared serializer that UpdateSettings uses to write Globals.Settings; GetWeatherInfo
        /// declares its own local instance.
        /// </summary>
        static JavaScriptSerializer js = new JavaScriptSerializer();

        public class Coords
        {
            public float Lat { get; set; }
            public float Lon { get; set; }
        }

        /// <summary>
        /// Fixed points; only the two Area entries are passed to the weather service in this class.
        /// </summary>
        public static Coords CoordsItaTunnel = new Coords { Lat = 45.817616F, Lon = 6.954126F };
        public static Coords CoordsItaArea = new Coords { Lat = 45.738650F, Lon = 7.380868F };
        public static Coords CoordsFraTunnel = new Coords { Lat = 45.900850F, Lon = 6.860465F };
        public static Coords CoordsFraArea = new Coords { Lat = 45.914845F, Lon = 6.721654F };

        /// <summary>
        /// Only full internet access counts as online, so local-only or constrained access returns
        /// false.
        /// </summary>
        public static bool AppIsOnline()
        {
            return Connectivity.NetworkAccess == NetworkAccess.Internet; 
        }

        /// <summary>
        /// Uppercases just the first character using the current culture and leaves the rest
        /// unchanged, so "hELLO" becomes "HELLO"; null or empty input yields an empty string.
        /// </summary>
        public static string ToUpperFirstLetter(string source)
        {
            // Handle any invalid input gracefully
            if (string.IsNullOrEmpty(source))
            {
                return string.Empty;
            }
            // convert to char array of the string
            char[] letters = source.ToCharArray();
            // upper case the first char
            letters[0] = char.ToUpper(letters[0]);
            return new string(letters);
        }

        /// <summary>
        /// Returns an image source that stays cached for seven days; the Uri constructor throws if
        /// urlImage is null or not an absolute URI.
        /// </summary>
        public static UriImageSource CacheImage(string urlImage)
        {
            return new UriImageSource
            {
                Uri = new Uri(urlImage),
                CachingEnabled = true,
                CacheValidity = new TimeSpan(7, 0, 0, 0)
            };
        }

        #region "Weather"
        /// <summary>
        /// Checks each area's cached forecast on its own, Ita first and then Fra. An entry is
        /// downloaded again when its key is missing, when it deserializes to null, or when
        /// dateDownloaded is more than two hours behind UTC now: 2.5 hours old is refetched,
        /// exactly 2 is kept. Exceptions from the API call or from saving reach the caller; a
        /// normal run always returns true.
        /// </summary>
        public static async Task<bool> GetWeatherInfo()
        {
            JavaScriptSerializer js = new JavaScriptSerializer();
            Weather weatherItaArea = null;
            Weather weatherFraArea = null;
            bool toDownloadItaArea = false;
            bool toDownloadFraArea = false;
            if (Application.Current.Properties.ContainsKey("WeatherItaArea"))
            {
                weatherItaArea = js.Deserialize<Weather>((string)Application.Current.Properties["WeatherItaArea"]);
                if (weatherItaArea != null)
                {
                    if ((DateTime.Now.ToUniversalTime() - weatherItaArea.dateDownloaded).TotalHours > 2)
                        toDownloadItaArea = true;
                }
                else
                    toDownloadItaArea = true;
            }
            else
                toDownloadItaArea = true;
            if (toDownloadItaArea)
            {
                weatherItaArea = await ApiCalls.WeatherAsync(CoordsItaArea.Lat, CoordsItaArea.Lon);
                // The first area is serialized and saved before the second is checked, so a
                // failure on the second area still leaves the first one persisted.
                string JSONData = js.Serialize(weatherItaArea);
                Application.Current.Properties["WeatherItaArea"] = JSONData;
                await Application.Current.SavePropertiesAsync();
            }
            if (Application.Current.Properties.ContainsKey("WeatherFraArea"))
            {
                weatherFraArea = js.Deserialize<Weather>((string)Application.Current.Properties["WeatherFraArea"]);
                if (weatherFraArea != null)
                {
                    if ((DateTime.Now.ToUniversalTime() - weatherFraArea.dateDownloaded).TotalHours > 2)
                        toDownloadFraArea = true;
                }
                else
                    toDownloadFraArea = true;
            }
            else
                toDownloadFraArea = true;
            if (toDownloadFraArea)
            {
                weatherFraArea = await ApiCalls.WeatherAsync(CoordsFraArea.Lat, CoordsFraArea.Lon);
                string JSONData = js.Serialize(weatherFraArea);
                Application.Current.Properties["WeatherFraArea"] = JSONData;
                await Application.Current.SavePropertiesAsync();
            }
            return true;
        }

        /// <summary>
        /// Returns true only when newer settings were applied. Weather failures are swallowed and
        /// never affect the result, but exceptions from ReloadSettingsAsync or from saving
        /// propagate.
        /// </summary>
        public static async Task<bool> UpdateSettings()
        {
            if (Application.Current.Properties.ContainsKey("WeatherItaArea") && Application.Current.Properties.ContainsKey("WeatherFraArea"))
            {
                bool okWeather = false;
                try
                {
                    await GetWeatherInfo();
                    okWeather = true;
                }
                catch { }
                // After any weather failure, both cached entries are overwritten with empty
                // strings and saved, so both keys stay present.
                if (!okWeather)
                    {
                    Application.Current.Properties["WeatherItaArea"] = "";
                    Application.Current.Properties["WeatherFraArea"] = "";
                    await Application.Current.SavePropertiesAsync();
                }
            }
            if (Application.Current.Properties.ContainsKey("Settings"))
            {
                BriteDex.Models.Setting settingsNEW = await ApiCalls.ReloadSettingsAsync(System.Globalization.CultureInfo.CurrentCulture.Name);
                if (settingsNEW != null && Globals.Settings != null && settingsNEW.map != null)
                {
                    // If parsing the old timestamp throws, both values stay at DateTime.MinValue;
                    // if only the new one fails, it alone stays MinValue. Either way the
                    // comparison below is false, so an update needs both strings in the exact
                    // format and the new one strictly later.
                    DateTime lastUpdateOLD = new DateTime();
                    DateTime lastUpdateNEW = new DateTime();
                    try
                    {
                        lastUpdateOLD = DateTime.ParseExact(Globals.Settings.map.lastUpdate, "yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture);
                        lastUpdateNEW = DateTime.ParseExact(settingsNEW.map.lastUpdate, "yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture);
                    }
                    catch { }
                    if (lastUpdateOLD < lastUpdateNEW)
                    {
                        // Aggiorna la classe su memoria
                        MessagingCenter.Send<App, bool>(App.Current as App, "PushLoader", true);
                        // The loader was shown just above. The map is always replaced, while the
                        // other sections are replaced only when the response carries them, so
                        // missing ones keep their previous values.
                        Globals.Settings.map = settingsNEW.map;
                        if (settingsNEW.webcams != null)
                            Globals.Settings.webcams = settingsNEW.webcams;
                        if (settingsNEW.alerts != null)
                            Globals.Settings.alerts = settingsNEW.alerts;
                        if (settingsNEW.informations != null)
                            Globals.Settings.informations = settingsNEW.informations;
                        // The whole merged Globals.Settings is persisted, not just the downloaded
                        // response.
                        var JSONdata = js.Serialize(Globals.Settings);
                        Application.Current.Properties["Settings"] = JSONdata;
                        await Application.Current.SavePropertiesAsync();
                        // A one-shot 3000 ms timer fires on a thread-pool thread, asks views to
                        // reload, hides the loader, then stops and disposes itself; the method
                        // returns true without waiting for it.
                        System.Timers.Timer timer = new System.Timers.Timer(3000);
                        timer.Elapsed += (sender, e) =>
                        {
                            MessagingCenter.Send<App, string>(Application.Current as App, "ReloadViews", "");
                            MessagingCenter.Send<App, bool>(App.Current as App, "PushLoader", false);
                            timer.Stop();
                            timer.Dispose();
                            timer = null;
                        };
                        timer.Enabled = true;
                        timer.Start();
                        return true;
                    }
                }
            }
            return false;
        }
        #endregion
    }
}
