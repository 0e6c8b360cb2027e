/*
 * Drives the app through a scripted Phone whose Do commands (screen, tap N, back, menu, marker N,
 * info N, pause, resume, offline, wait S) return a text dump of what is shown. The tests assert on
 * substrings and regexes of that dump. Every test calls PhoneStart.Run first, directly or through
 * Map, so it starts with a new data folder and cleared environment settings. To change what a page
 * shows, the tests edit Globals.Settings or Application.Current.Properties directly, then use
 * Reappear or pause and resume so the page reads them again. Until polls for results of requests
 * that a resume starts without awaiting.
 */
using System.Text.RegularExpressions;
using BriteDex.Classes;
using BriteDex.Controls;
using BriteDex.Device;
using BriteDex.Droid.Renderers;
using BriteDex.Models;
using Nancy.Json;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace BriteDex.Tests
{
    // Jobs 1-10 and 22-24 of JOBS.md (start, menu, resume, map, webcams, forecasts, web pages, renderers) on the phone and server stand-ins.
    public class TrafficJobsTests
    {
        // A fresh start answers the works-calendar prompt (shown once a day) with Cancel.
        static Phone Map(string culture = "en-US", params string[] settings)
        {
            // The settings pass straight through, so each "NAME=value" string becomes an
            // environment variable before the phone starts.
            var phone = PhoneStart.Run(culture, settings);
            // Tests that assert on the prompt itself call PhoneStart.Run directly instead of Map.
            phone.Do("cancel");
            return phone;
        }

        // Leaves the map for the alerts ticker's page and comes back: the map reads settings, user and weather again.
        static string Reappear(Phone phone)
        {
            // On the map, tap 2 is the alerts ticker, which opens the Notices page.
            phone.Do("tap 2");
            phone.Do("back");
            // The dump is taken after returning, so callers can read the map's markers as rebuilt
            // from the changed data.
            return phone.Do("screen");
        }

        // A resume starts the weather and settings requests without awaiting them: reads again, after half-second
        // waits (four seconds at most), until the result shows.
        static string Until(Phone phone, Func<string> read, Func<string, bool> shows)
        {
            // There is one read before the loop and at most eight more after it, so a result that
            // appears after 1.2 s is caught on the third pass.
            var result = read();
            for (var step = 0; step < 8 && !shows(result); step++)
                result = phone.Do("wait 0.5") + read();
            return result;
        }

        /// <summary>
        /// Writes the login state where the app reads it when the map reappears or resumes. The
        /// tests call this with profile 3 before they expect the regulation-area markers.
        /// </summary>
        static void LogIn(int profile)
        {
            Application.Current.Properties["IsLoggedIn"] = true;
            // User is stored as a JSON string, not as an object.
            Application.Current.Properties["User"] = new JavaScriptSerializer().Serialize(new User { UserId = 1, Profile = profile });
        }

        /// <summary>
        /// Finds the day's 8sp label followed by its "Colours" line and returns the space-separated
        /// colours. For "Label \"MON 3\" 8sp\nColours #FFFFFF #27BA32\n" it returns "#FFFFFF
        /// #27BA32". On no match it returns an empty string.
        /// </summary>
        static string Row(string screen, string day) => Regex.Match(screen, $"Label \"{day}\" 8sp\nColours (.*)\n").Groups[1].Value;

        [Fact]
        public void StartLoadsTheMapOnlineAndFromTheCacheOffline()
        {
            // Calls Run rather than Map so the works-calendar prompt stays on screen.
            var phone = PhoneStart.Run();
            var screen = phone.Do("screen");
            Assert.Contains("== TrafficPage", screen);
            Assert.Contains("marker 1: \"Information\" \"Keep 150 m between vehicles.\" icon pin_info", screen);
            Assert.Contains("-- alert \"\": \"See the work schedule\"", screen);
            phone.Do("ok");
            Assert.Contains("WebView " + TestServer.Url + "/en-US/work-schedule?app=1", phone.Do("screen"));

            // The map is cached in this same data folder by the online start above, so the offline
            // resume still shows pins.
            phone.Do("offline");
            phone.Do("back");
            phone.Do("back");
            Assert.Contains("-- alert \"Warning\": \"Data not up to date: no connection.\"", phone.Do("resume"));
            phone.Do("ok");
            screen = phone.Do("screen");
            Assert.Contains("== TrafficPage", screen);
            Assert.Contains("icon pin_info", screen);
            // The once-a-day prompt does not come back on this resume.
            Assert.DoesNotContain("work schedule", screen);
        }

        [Fact]
        public void MenuOpensEachPageDimsItsEntryAndTheLogoGoesBackToTheMap()
        {
            var phone = Map();
            phone.Do("menu");
            // An opacity of 0.4 marks the entry of the page being shown. Tap numbers follow the
            // "[n]" order of the dump.
            Assert.Contains("[1] Label \"Traffic\" 38sp (opacity 0.4)", phone.Do("screen"));
            phone.Do("tap 6");
            Assert.Contains("== WebViewPage \"Tolls\"", phone.Do("screen"));
            phone.Do("menu");
            var screen = phone.Do("screen");
            Assert.Contains("[1] Label \"Traffic\" 38sp\n", screen);
            Assert.Contains("Label \"Tolls\" 38sp (opacity 0.4)", screen);
            phone.Do("tap 2");
            Assert.Contains("== TrafficInfoPage", phone.Do("screen"));
            phone.Do("tap 1");
            Assert.Contains("== TrafficPage", phone.Do("screen"));
            phone.Do("menu");
            Assert.Contains("[1] Label \"Traffic\" 38sp (opacity 0.4)", phone.Do("screen"));
        }

        [Fact]
        public void ResumeReadsTheThemeAndReloadsTheMapOnlyWhenTheServerIsNewer()
        {
            var phone = Map();
            phone.Do("pause");
            // The night setting is read again on resume, not only at start.
            Environment.SetEnvironmentVariable("BRITEDEX_NIGHT", "yes");
            phone.Do("resume");
            Assert.True(Globals.IsDarkMode);
            Assert.Contains("== TrafficPage", phone.Do("screen"));

            // Keeps the server's timestamp, then backdates the local copy so that resume finds the
            // server newer and reloads.
            var newest = Globals.Settings.map.lastUpdate;
            Globals.Settings.map.lastUpdate = "2000-01-01T00:00:00";
            phone.Do("pause");
            phone.Do("resume");
            // LoaderPage only appears once the unawaited resume requests finish, so this polls.
            // The following four-second wait lets the reload complete.
            Assert.Contains("== LoaderPage", Until(phone, () => phone.Do("screen"), shown => shown.Contains("== LoaderPage")));
            var screen = phone.Do("wait 4") + phone.Do("screen");
            Assert.Contains("== TrafficPage", screen);
            // The label shows the server's timestamp reformatted as dd-MM-yyyy HH:mm:ss.
            Assert.Contains("Last update " + DateTime.Parse(newest).ToString("dd-MM-yyyy HH:mm:ss"), screen);
            Assert.Equal(newest, Globals.Settings.map.lastUpdate);
        }

        [Fact]
        public void WaitTimesColourThePinsAndCommercialUsersSeeTheAreas()
        {
            var phone = Map();
            Assert.Contains("Map centre 45.846513,6.921494 radius 15 km", phone.Do("screen"));
            Assert.Contains("ImageButton InfoWindowBtn magnifier_eng", phone.Do("marker 1"));
            var window = phone.Do("marker 2");
            Assert.Contains("ImageView InfoWindowImage car_green", window);
            Assert.Contains("TextView InfoWindowLabel \"Toll France\"", window);
            Assert.Contains("ImageButton InfoWindowBtn iconwebcam", window);

            var temps = Globals.Settings.map.temps.equipements.equipement;
            // Each case sets France's and Italy's wait times and gives the pin colour expected for
            // each. From these cases: 00:30 is green, 00:31 and 01:00 are yellow, 01:01 and 02:00
            // are red, and 02:01 is black.
            foreach (var (fra, ita, fraPin, itaPin) in new[] { ("00:31", "01:00", "yellow", "yellow"), ("01:01", "02:00", "red", "red"), ("02:01", "00:30", "black", "green") })
            {
                temps.First(e => e.type == "P" && e.id == "fra").temps = fra;
                temps.First(e => e.type == "P" && e.id == "ita").temps = ita;
                // The pins are only recoloured when the map reads the settings again on
                // reappearing.
                var screen = Reappear(phone);
                Assert.Matches($"marker 2: \"Toll France\" .* icon pin_{fraPin}\n", screen);
                Assert.Matches($"marker 3: \"Toll Italy\" .* icon pin_{itaPin}\n", screen);
                Assert.Contains("InfoWindowImage car_" + fraPin, phone.Do("marker 2"));
            }

            // A closed France section shows pin_closed whatever its wait time. The login widens
            // the map to 35 km and adds area markers, so the Italy area becomes marker 5.
            Globals.Settings.map.etat.troncon.First(t => t.tratto == "fra").stato = false;
            LogIn(3);
            var areas = Reappear(phone);
            Assert.Contains("Map centre 45.849898,6.994306 radius 35 km", areas);
            // The title is matched loosely because only the closed icon is being checked here.
            Assert.Matches("marker 2: \"[^\"]*\" \"[^\"]*\" icon pin_closed", areas);
            Assert.Contains("InfoWindowImage closed", phone.Do("marker 2"));
            Assert.Contains("marker 3: \"Regulation area France\"", areas);
            Assert.Contains("marker 5: \"Regulation area Italy\"", areas);
        }

        [Fact]
        public void InfoWindowsOpenTheirPagesAgainAfterBack()
        {
            var phone = Map();
            // "info N" presses the button in marker N's info window. On the alert detail page, tap
            // 2 opens the work schedule, and two backs return to the map.
            phone.Do("info 1");
            var screen = phone.Do("screen");
            Assert.Contains("== GenericAlertDetailPage", screen);
            Assert.Contains("Label \"Keep 150 m between vehicles.\"", screen);
            phone.Do("back");
            phone.Do("info 1");
            phone.Do("tap 2");
            Assert.Contains("work-schedule?app=1", phone.Do("screen"));
            phone.Do("back");
            phone.Do("back");
            // Info 2 and info 3 open the France and Italy webcam lists.
            phone.Do("info 2");
            Assert.Contains("Label \"France\" 35sp", phone.Do("screen"));
            phone.Do("back");
            phone.Do("info 3");
            Assert.Contains("Label \"Italy\" 35sp", phone.Do("screen"));
        }

        [Fact]
        public void TickersAndBannerOpenTheirPages()
        {
            var phone = Map();
            // Taps 2 and 3 are the two tickers; tap 8 is the banner.
            phone.Do("tap 2");
            var screen = phone.Do("screen");
            Assert.Contains("Label \"Notices\" 35sp", screen);
            Assert.Contains("Label \"Winter equipment required from 15 November.\"", screen);
            phone.Do("back");
            phone.Do("tap 3");
            Assert.Contains("Label \"COURMAYEUR - Roadworks\" 35sp", phone.Do("screen"));
            phone.Do("back");
            phone.Do("tap 8");
            Assert.Contains("WebView " + TestServer.Url + "/popup/estate?app=1", phone.Do("screen"));
        }

        [Fact]
        public void ReloadSaysWhetherTheServerHadNewerSettings()
        {
            var phone = Map();
            // Tap 4 is reload. A local timestamp that cannot be parsed counts as up to date, not
            // as older.
            Assert.Contains("\"Data already up to date.\"", phone.Do("tap 4"));
            phone.Do("ok");
            Globals.Settings.map.lastUpdate = "not a date";
            Assert.Contains("\"Data already up to date.\"", phone.Do("tap 4"));
            phone.Do("ok");
            Globals.Settings.map.lastUpdate = "2000-01-01T00:00:00";
            Assert.Contains("\"Data updated.\"", phone.Do("tap 4"));
            phone.Do("ok");
            Assert.Contains("== TrafficPage", phone.Do("wait 4") + phone.Do("screen"));
            phone.Do("offline");
            // When offline, the connection check answers before any comparison with the server.
            Assert.Contains("\"The device is not connected to the internet.\"", phone.Do("tap 4"));
        }

        [Fact]
        public void UserPositionLegendAndCentre()
        {
            // BRITEDEX_LOCATION gives the user position as "lat,lon". The centre stays the
            // logged-out one and the dump adds "user shown".
            var phone = Map("en-US", "BRITEDEX_LOCATION=45.8,6.9");
            var screen = phone.Do("screen");
            Assert.Contains("Map centre 45.846513,6.921494 radius 15 km, user shown", screen);
            Assert.Contains("Image bubble_car_green.png", screen);
            // After a wait and tap 6, the car bubble legend is gone but the centre is unchanged.
            screen = phone.Do("wait 4") + phone.Do("tap 6") + phone.Do("screen");
            Assert.DoesNotContain("bubble_car", screen);
            Assert.Contains("Map centre 45.846513,6.921494 radius 15 km, user shown", screen);
        }

        [Fact]
        public void WeatherOlderThanTwoHoursIsFetchedAgain()
        {
            var phone = Map();
            LogIn(3);
            var js = new JavaScriptSerializer();
            // Cached weather that is 1.5 hours old is kept. At 2.5 hours old it is fetched again,
            // which replaces the stored -5 degrees, so the -5 text and the red icon that goes with
            // it disappear.
            foreach (var (hours, kept) in new[] { (1.5, true), (2.5, false) })
            {
                Application.Current.Properties["WeatherFraArea"] = js.Serialize(new Weather { degrees = -5, dateDownloaded = DateTime.UtcNow.AddHours(-hours) });
                phone.Do("pause");
                phone.Do("resume");
                // The predicate waits for the expected kept-or-replaced state, because the weather
                // request started by resume is not awaited.
                var window = Until(phone, () => Reappear(phone) + phone.Do("marker 3"), read => read.Contains("\"Regulation area France\"") && kept == read.Contains("\"Temperature: -5"));
                Assert.Contains("\"Regulation area France\"", window);
                Assert.Equal(kept, window.Contains("\"Temperature: -5"));
                Assert.Equal(kept, window.Contains("InfoWindowImageTemperature meteo_red"));
            }
        }

        [Fact]
        public void WebcamsPlayUntilClosedAndTurnOnlyWhilePlaying()
        {
            // it-IT gives the Italian labels, such as "Italia" and "Francia".
            var phone = Map("it-IT");
            phone.Do("info 3");
            var screen = phone.Do("screen");
            Assert.Contains("Label \"Italia\" 35sp", screen);
            Assert.Contains("ImageButton " + TestServer.Url + "/img/it-portale.png", screen);
            phone.Do("tap 3");
            screen = phone.Do("screen");
            // The detail page rotates and plays the video. Tap 1 closes it back to the list, which
            // is not marked as rotating.
            Assert.Contains("== WebcamDetailPage \"\" (rotates)", screen);
            Assert.Contains("Video " + TestServer.Url + "/video/it-portale.mp4 (playing)", screen);
            phone.Do("tap 1");
            screen = phone.Do("screen");
            Assert.Contains("== WebcamListPage \"\" (menu)", screen);
            phone.Do("tap 2");
            // The France list needs the wait before it shows.
            screen = phone.Do("wait 1.5") + phone.Do("screen");
            Assert.Contains("Label \"Francia\" 35sp", screen);
            phone.Do("tap 4");
            Assert.Contains("/video/fr-pedaggio.mp4 (playing)", phone.Do("screen"));
        }

        [Fact]
        public void ForecastGridGroupsTheMonthByDayAndRange()
        {
            var phone = Map();
            phone.Do("menu");
            phone.Do("tap 2");
            var screen = phone.Do("screen");
            // Each day's row holds twelve colour cells in every range checked here. Repeat builds
            // the space-separated form that Row returns.
            string white = "#FFFFFF", green = "#27BA32", grey = "#808080";
            string Repeat(string colour, int n) => string.Join(" ", Enumerable.Repeat(colour, n));
            // There is one Colours row per day, and the grid follows the current month from
            // DateTime.Now.
            Assert.Equal(DateTime.DaysInMonth(DateTime.Now.Year, DateTime.Now.Month), Regex.Matches(screen, "\nColours").Count);
            Assert.Contains("[4] Button \"00h / 06h\" 14sp (on)", screen);
            // FirstDay gives the date of the first Monday. If the month starts on a Saturday, the
            // row label is "MON 3".
            Assert.Equal(Repeat(white, 10) + " " + Repeat(green, 2), Row(screen, "MON " + FirstDay(DayOfWeek.Monday)));
            Assert.Equal(Repeat(grey, 8) + " " + Repeat(green, 4), Row(screen, "WED " + FirstDay(DayOfWeek.Wednesday)));

            // Tap 5 selects 07h/12h, and the 00h/06h button turns off, so only one range is on at
            // a time.
            screen = phone.Do("tap 5") + phone.Do("screen");
            Assert.Contains("[4] Button \"00h / 06h\" 14sp (off)", screen);
            Assert.Contains("[5] Button \"07h / 12h\" 14sp (on)", screen);
            Assert.Contains("Label \"06 - 07\" 8sp", screen);
            // Monday's first four cells are green; the rest share one other colour, which is kept
            // in heavy[4].
            var heavy = Row(screen, "MON " + FirstDay(DayOfWeek.Monday)).Split(' ');
            Assert.Equal(new[] { green, green, green, green }, heavy.Take(4));
            Assert.Single(heavy.Skip(4).Distinct());
            Assert.NotEqual(green, heavy[4]);

            // Tapping 2 twice switches to FRA > ITA and resets the range to 00h/06h.
            phone.Do("tap 2");
            phone.Do("tap 2");
            screen = phone.Do("screen");
            Assert.Contains("[2] Label \"FRA > ITA\"", screen);
            Assert.Contains("[4] Button \"00h / 06h\" 14sp (on)", screen);
            phone.Do("tap 5");
            // In this direction, Monday's 07h/12h row is six green cells, then six of the colour
            // seen the other way.
            Assert.Equal(Repeat(green, 6) + " " + Repeat(heavy[4], 6), Row(phone.Do("screen"), "MON " + FirstDay(DayOfWeek.Monday)));

            var next = DateTime.Now.AddMonths(1);
            phone.Do("tap 3");
            phone.Do("tap 2");
            screen = phone.Do("screen");
            // The month label is "MMMM yyyy" in the current culture with its first letter made
            // upper case.
            Assert.Contains("[3] Label \"" + Utils.ToUpperFirstLetter(next.ToString("MMMM yyyy")) + "\"", screen);
            Assert.Equal(DateTime.DaysInMonth(next.Year, next.Month), Regex.Matches(screen, "\nColours").Count);

            // Offline, moving to another month gives the no-connection message instead of a grid.
            phone.Do("offline");
            phone.Do("tap 3");
            Assert.Contains("\"The device is not connected to the internet.\"", phone.Do("tap 1"));
        }

        /// <summary>
        /// The first seven days of a month hold each weekday once, so First always finds a match.
        /// </summary>
        static int FirstDay(DayOfWeek day) => Enumerable.Range(1, 7).First(d => new DateTime(DateTime.Now.Year, DateTime.Now.Month, d).DayOfWeek == day);

        [Fact]
        public void TariffsWebPageReloadsWithTheRenderersSettings()
        {
            var phone = Map();
            phone.Do("menu");
            phone.Do("tap 6");
            // The expected dump carries the renderer's WebView settings: zoom and zoom controls
            // on, file access from files and universal access off.
            var web = "WebView " + TestServer.Url + "/en-US/vehicles-classification-and-tolls-app?app=1 (zoom True, zoom controls True, shown True, file access from files False, universal False)";
            Assert.Contains(web, phone.Do("screen"));
            // Tap 1 reloads the page and the same settings stay; tap 2 goes back to the map.
            phone.Do("tap 1");
            Assert.Contains(web, phone.Do("screen"));
            phone.Do("tap 2");
            Assert.Contains("== TrafficPage", phone.Do("screen"));
        }

        [Fact]
        public void FontRenderersSetTextSizesInSp()
        {
            var phone = Map();
            var screen = phone.Do("screen");
            Assert.Contains("[5] Button \"Plan\" 18sp", screen);
            Assert.Contains("Label \"!\" 14sp", screen);
            phone.Do("menu");
            phone.Do("tap 2");
            screen = phone.Do("screen");
            Assert.Contains("Label \"Closures and forecasts\" 24sp", screen);
            Assert.Contains("Button \"19h / 24h\" 14sp (off)", screen);
            // Resolving a ToggleButton returns the custom renderer that sets its text size.
            Assert.IsType<CustomToggleButtonRenderer>(new FormsAppCompatActivity().GetRenderer(new ToggleButton()));
        }

        [Fact]
        public void GradientLayoutPaintsTopToBottomBeforeItsChildren()
        {
            // Map is called only to start the app before a renderer is built; its phone is not
            // used.
            Map();
            var renderer = (Android.Views.ViewGroup)new FormsAppCompatActivity().GetRenderer(new GradientStacklayout { StartColor = Color.Red, EndColor = Color.Blue });
            var child = new Android.Views.View(renderer.Context);
            renderer.AddView(child);
            // A height of 200 makes the gradient run from (0,0) to (0,200), top to bottom.
            renderer.Height = 200;
            var canvas = new Android.Graphics.Canvas();
            renderer.Draw(canvas);
            // The gradient paint is the first thing drawn, and the child comes second.
            var gradient = (Android.Graphics.LinearGradient)((Android.Graphics.Paint)canvas.Drawn[0]).Shader;
            Assert.Equal((0f, 0f, 0f, 200f), gradient.Line);
            Assert.Equal((Color.Red.ToAndroid(), Color.Blue.ToAndroid()), gradient.Colors);
            Assert.Same(child, canvas.Drawn[1]);
        }
    }
}
