using System.Globalization;
using BriteDex.Classes;
using BriteDex.Device;
using BriteDex.Models;
using Xunit;

namespace BriteDex.Tests
{
    // Jobs 11-16 (account and reservations) on the phone stand-in against the server stand-in, and the rules they rest on.
    public class AccountJobsTests
    {
        // The app on its map, the works-calendar prompt answered.
        static Phone Start(params string[] settings)
        {
            var phone = PhoneStart.Run("en-US", settings);
            phone.Do("cancel");
            return phone;
        }

        // A new Google account (so server state from other tests does not matter), logged in, back on the map.
        static (Phone, string) StartAsNewGoogleUser()
        {
            // The "N" format gives 32 hex digits with no hyphens, so each call gets an unused id,
            // and the e-mail built from it is unused too.
            var id = "g" + Guid.NewGuid().ToString("N");
            // The account is given as id|first name|last name|e-mail, the same form Job13 writes
            // straight into the environment.
            var phone = Start($"BRITEDEX_GOOGLE_ACCOUNT={id}|Giulia|Neri|{id}@example.com");
            // From the map, tap 1 reaches the login page when nobody is signed in, and tap 3 there
            // is the Google sign-in, as Job13 also shows.
            phone.Do("tap 1");
            Assert.Contains("Welcome back Giulia Neri", phone.Do("tap 3"));
            // Dismissing the welcome alert lands back on the map, as Job11 checks.
            phone.Do("ok");
            return (phone, id);
        }

        /// <summary>
        /// The commands run one after another and their outputs are joined before the final screen
        /// dump is taken, because the left operand of + is evaluated first. An assertion can
        /// therefore match either an alert raised by a command or the page as it stands afterwards.
        /// </summary>
        static string Screen(Phone phone, params string[] commands) => string.Concat(commands.Select(phone.Do)) + phone.Do("screen");

        [Fact]
        public void Job11EmailLoginChecksThenStoresTheUserAcrossARestart()
        {
            var phone = Start();
            Assert.Contains("== LoginPage", Screen(phone, "tap 5"));
            // Submitting with both fields still empty gives the fill-in message rather than a
            // server answer.
            Assert.Contains("Enter e-mail and password.", Screen(phone, "tap 1", "tap 4"));
            Assert.Contains("Wrong e-mail or password.", Screen(phone, "type 2 mario@example.com", "type 3 wrong", "tap 4"));
            // The forgot-password page opens at the server's URL with the phone's culture as the
            // path segment.
            Assert.Contains("WebView " + TestServer.Url + "/en-US/forgot-app-password", Screen(phone, "tap 5"));
            // Back returns to the login form with the e-mail still typed, so only the password is
            // replaced before logging in.
            Assert.Contains("Welcome back Mario Rossi", Screen(phone, "back", "type 3 password", "tap 4"));
            Assert.Contains("== TrafficPage", Screen(phone, "ok"));
            // Closed by Back at the map and launched again: the stored user is read back.
            Assert.Contains("the app is closed", phone.Do("back"));
            // Resume launches the app again, and the works-calendar prompt appears again and must
            // be cancelled before the profile can be opened.
            phone.Do("resume");
            phone.Do("cancel");
            var profile = Screen(phone, "tap 1");
            Assert.Contains("Label \"Mario Rossi\"", profile);
            Assert.Contains("Label \"mario@example.com\"", profile);
        }

        [Fact]
        public void LoginAndRegistrationCheckTheEmail()
        {
            var phone = Start();
            phone.Do("tap 1");
            // An address with no domain is rejected, and so is the display-name form "Name
            // <address>", so only a plain address passes.
            Assert.Contains("Invalid e-mail.", Screen(phone, "tap 1", "type 2 mario", "type 3 x", "tap 4"));
            Assert.Contains("Invalid e-mail.", Screen(phone, "type 2 Mario <mario@example.com>", "tap 4"));
            phone.Do("back");
            // Every field is filled and privacy is accepted, so the only thing wrong here is the
            // bare "anna" e-mail.
            var form = Screen(phone, "tap 5", "type 2 Anna", "type 3 Bianchi", "type 4 anna", "type 5 a", "type 6 a", "toggle 9", "tap 10");
            Assert.Contains("Invalid e-mail.", form);
        }

        [Fact]
        public void Job12RegistrationSavesTheChosenVehicleAndMotive()
        {
            // A fresh address each run, so registration never meets the already-registered answer.
            var email = $"anna{Guid.NewGuid():N}@example.com";
            var phone = Start();
            phone.Do("tap 1");
            phone.Do("tap 5");
            foreach (var command in new[] { "type 2 Anna", "type 3 Bianchi", "type 4 " + email, "type 5 secret1", "type 6 secret1", "toggle 9" })
                phone.Do(command);
            // Tap 7 opens the vehicle-type list, tap 3 opens one type's vehicles, and picking
            // Coach followed by tap 8 then offers the motives.
            Assert.Contains("Label \"Heavy vehicles\"", Screen(phone, "tap 7"));
            Assert.Contains("Label \"Coach\"", Screen(phone, "tap 3"));
            Assert.Contains("Button \"Business\"", Screen(phone, "tap 3", "tap 8"));
            var form = Screen(phone, "tap 2");
            Assert.Contains("[7] Label \"Coach\"", form);
            Assert.Contains("[8] Label \"Business\"", form);
            Assert.Contains("Registration complete.", Screen(phone, "tap 10"));
            // Reading the account back from the server proves what was stored. Here 5 and 2 are
            // the ids the test expects for the Coach and Business chosen above.
            var user = ApiCalls.LoginAsync(new User { Email = email, Password = "secret1" }).Result.dati;
            Assert.Equal(("Anna", 5, 2), (user.FirstName, user.Vehicle, user.Profile));
        }

        [Fact]
        public void RegistrationChecksFieldsPrivacyPasswordsAndTheServersAnswer()
        {
            var phone = Start();
            phone.Do("tap 1");
            Assert.Contains("Please fill in every field.", Screen(phone, "tap 5", "type 2 Anna", "tap 10"));
            foreach (var command in new[] { "type 3 Bianchi", "type 4 mario@example.com", "type 5 secret1", "type 6 secret2" })
                phone.Do(command);
            // The passwords still differ here, yet the privacy message comes first, so privacy is
            // checked before the passwords match.
            Assert.Contains("Please accept the privacy policy.", Screen(phone, "tap 10"));
            Assert.Contains("Passwords do not match.", Screen(phone, "toggle 9", "tap 10"));
            Assert.Contains("E-mail already registered.", Screen(phone, "type 6 secret1", "tap 10"));
        }

        [Fact]
        public void AVehicleTypeWithoutVehiclesAnswersNoVehicleAndClosesBothLists()
        {
            var phone = Start();
            phone.Do("tap 1");
            phone.Do("tap 5");
            // A type that has no vehicles is added to the loaded settings after the registration
            // page is open, and tap 4 in the type list then picks it.
            Globals.Settings.vehiclesTypes.Add(new VehicleType { id = 99, title = "Special" });
            var output = Screen(phone, "tap 7", "tap 4");
            Assert.Contains("== RegistrationPage", output);
            Assert.DoesNotContain("unhandled", output);
            // The vehicle field still shows Motorbike, so picking the empty type changed nothing.
            Assert.Contains("[7] Label \"Motorbike\"", output);
            // Saving with no vehicle chosen says so and stops the loader.
            var saved = Screen(phone, "tap 10");
            Assert.Contains("Please fill in every field.", saved);
            Assert.DoesNotContain("ActivityIndicator running", saved);
        }

        [Fact]
        public void Job13GoogleLoginSetsTheDefaultProfileAndVehicle()
        {
            var id = "g" + Guid.NewGuid().ToString("N");
            var phone = Start();
            phone.Do("tap 1");
            // The phone starts with no Google account setting, so Google sign-in reports a cancel.
            Assert.Contains("Sign in canceled", phone.Do("tap 3"));
            phone.Do("ok");
            // The environment variable is set while the app is running, and the next tap picks it
            // up without a restart.
            Environment.SetEnvironmentVariable("BRITEDEX_GOOGLE_ACCOUNT", $"{id}|Giulia|Neri|{id}@example.com");
            var welcome = phone.Do("tap 3");
            // Exactly one line of the output holds the welcome, so the greeting is not shown
            // twice.
            Assert.Single(welcome.Split('\n'), l => l.Contains("Welcome back Giulia Neri"));
            var profile = Screen(phone, "ok", "tap 1");
            Assert.Contains("Label \"Giulia Neri\"", profile);
            Assert.Contains("img/moto.png", profile);
            Assert.Contains("[3] Label \"Leisure\"", profile);
            var user = ApiCalls.LoginAsync(new User { IdGoogle = id, LoginSocial = true, Email = id + "@example.com" }).Result.dati;
            // A first Google login stores profile 1 and vehicle 1, which the profile page shows as
            // Leisure and the moto image.
            Assert.Equal((1, 1), (user.Profile, user.Vehicle));
        }

        [Fact]
        public void Job13FacebookLoginThroughItsButtonAndLogout()
        {
            var phone = Start("BRITEDEX_FACEBOOK_TOKEN=fbtokenluigi");
            // On the login page, tap 2 is the Facebook button. The stub button logs in at once
            // with the token from the setting.
            Assert.Contains("FacebookLoginButton \"Login\"", Screen(phone, "tap 1"));
            Assert.Contains("Welcome back Luigi Verdi", phone.Do("tap 2"));
            var profile = Screen(phone, "ok", "tap 1");
            Assert.Contains("Label \"luigi@example.com\"", profile);
            Assert.Contains("img/moto.png", profile);
            // Tap 6 on the profile page logs out, after which tap 1 on the map leads to the login
            // page again.
            Assert.Contains("You have logged out.", phone.Do("tap 6"));
            Assert.Contains("== LoginPage", Screen(phone, "ok", "tap 1"));
        }

        [Fact]
        public void Job14ProfileChangesVehicleAndMotiveThenLogsOut()
        {
            var (phone, _) = StartAsNewGoogleUser();
            phone.Do("tap 1");
            // A vehicle change on the profile is saved straight away and answered with "Profile
            // updated".
            Assert.Contains("Profile updated.", Screen(phone, "tap 2", "tap 3", "tap 2"));
            Assert.Contains("img/camion.png", Screen(phone, "ok"));
            // Changing the motive to commercial is what makes the map show the regulation areas
            // below.
            Assert.Contains("Profile updated.", Screen(phone, "tap 3", "tap 3"));
            Assert.Contains("[3] Label \"Commercial transport\"", Screen(phone, "ok"));
            Assert.Contains("Saved trips", Screen(phone, "tap 5"));
            // A commercial user's map shows the regulation areas; after logout it does not.
            Assert.Contains("Regulation area Italy", Screen(phone, "back", "back"));
            Assert.Contains("You have logged out.", Screen(phone, "tap 1", "tap 6"));
            var map = Screen(phone, "ok");
            Assert.Contains("== TrafficPage", map);
            Assert.DoesNotContain("Regulation area", map);
            Assert.Contains("== LoginPage", Screen(phone, "tap 1"));
        }

        [Fact]
        public void AMotiveChosenForATripChangesOnlyTheTrip()
        {
            var (phone, id) = StartAsNewGoogleUser();
            phone.Do("tap 1");
            phone.Do("back");
            // From the map, tap 5 opens the reservation page, and tap 8 there picks the trip's
            // motive.
            var trip = Screen(phone, "tap 5", "tap 8", "tap 2");
            Assert.DoesNotContain("Profile updated", trip);
            Assert.Contains("[8] Label \"Business\"", trip);
            var user = ApiCalls.LoginAsync(new User { IdGoogle = id, LoginSocial = true, Email = id + "@example.com" }).Result.dati;
            // The profile on the server stays 1, the default a new Google user gets.
            Assert.Equal(1, user.Profile);
        }

        [Fact]
        public void Job15PlanningAReturnTripShowsPriceAndBandsThenSavesIt()
        {
            var (phone, id) = StartAsNewGoogleUser();
            // The return date is two days ahead, so it is always in the future when the test runs.
            var back = DateTime.Today.AddDays(2);
            // With no user stored, the reservation page closes itself.
            var stored = Xamarin.Forms.Application.Current.Properties["User"];
            // Blanking the stored user lets the test check that path without logging out. The
            // original value is restored so the rest of the test runs as the signed-in user.
            Xamarin.Forms.Application.Current.Properties["User"] = "";
            Assert.Contains("== TrafficPage", Screen(phone, "tap 5"));
            Xamarin.Forms.Application.Current.Properties["User"] = stored;
            phone.Do("tap 5");
            // A later outbound date moves the return date with it.
            var form = Screen(phone, "tap 4", $"date 11 {back.AddDays(3):yyyy-MM-dd}", $"date 10 {back:yyyy-MM-dd}", "tap 6", "tap 2");
            // The page shows dates as day, short month and two-digit year in English.
            Assert.Contains($"[7] Label \"{back.ToString("d MMM yy", CultureInfo.GetCultureInfo("en-US"))}\"", form);
            Assert.Contains("[6] Label \"France\"", form);
            var plan = Screen(phone, "tap 12");
            Assert.Contains("== ReservationCompletePage", plan);
            Assert.Contains("Label \"FRA - ITA\"", plan);
            // The plan shows the day with no leading zero and the month with one, so the expected
            // text is built from back.Day plus MM-yyyy.
            Assert.Contains($"{back.Day}-{back:MM-yyyy} / {back.Day}-{back:MM-yyyy}\"", plan);
            // The price is expected with a comma decimal even on this English phone.
            Assert.Contains("Label \"€ 37,30\"", plan);
            Assert.Contains("Light traffic", plan);
            Assert.Contains("Label \"Tunnel closed\"", Screen(phone, "tap 2"));
            Assert.Contains("Journey saved.", Screen(phone, "back", "tap 3"));
            Assert.Contains("== TrafficPage", Screen(phone, "ok"));
            var user = ApiCalls.LoginAsync(new User { IdGoogle = id, LoginSocial = true, Email = id + "@example.com" }).Result.dati;
            // The account is new, so exactly one journey proves the save happened once.
            Assert.Single(ApiCalls.JourneyList(user).Result.journeys);
        }

        [Fact]
        public void Job16SavedTripsListDetailAndDelete()
        {
            var (phone, id) = StartAsNewGoogleUser();
            var user = ApiCalls.LoginAsync(new User { IdGoogle = id, LoginSocial = true, Email = id + "@example.com" }).Result.dati;
            // This is the same day-month-year form the plan displays. An empty ritorno below makes
            // it a one-way trip.
            var day = DateTime.Today.AddDays(1).ToString("d-MM-yyyy");
            // The journey is planned and saved through ApiCalls directly, so the list page has
            // exactly one trip to show without any form being used.
            var journey = ApiCalls.PlanJourney(new Journey { userId = user.UserId, andata = day, ritorno = "", direzione = "ITA_FRA", idClasse = 2, idVehicle = 2, idProfilo = 1 }, user, "en-US").Result;
            Assert.True(ApiCalls.InsertJourney(journey, user, "en-US").Result.status);
            phone.Do("tap 1");
            // Offline, the saved trips page says so and stops its loader.
            Assert.DoesNotContain("ActivityIndicator running", Screen(phone, "offline", "tap 5", "ok"));
            var list = Screen(phone, "online", "back", "tap 5");
            Assert.Contains("== SavedTripsPage", list);
            // This is the icon the test expects for the trip planned with idVehicle 2.
            Assert.Contains("img/auto.png", list);
            var detail = Screen(phone, "tap 2");
            Assert.Contains("Label \"€ 46,40\"", detail);
            // The delete button keeps its Italian text on this English phone.
            Assert.Contains("Button \"Elimina\"", detail);
            Assert.Contains("Journey deleted.", Screen(phone, "tap 3"));
            Assert.Contains("== SavedTripsPage", Screen(phone, "ok"));
            // Deleting in the app removes the journey on the server too.
            Assert.Empty(ApiCalls.JourneyList(user).Result.journeys);
        }
    }
}
