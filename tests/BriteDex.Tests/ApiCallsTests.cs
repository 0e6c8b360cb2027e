using System.Globalization;
using BriteDex.Classes;
using BriteDex.Models;
using Xunit;

namespace BriteDex.Tests
{
    // The server stand-in, started once in-process on a free loopback port; the app's hosts point at it before ApiCalls initialises.
    public static class TestServer
    {
        public static readonly string Url;

        static TestServer()
        {
            Url = BriteDex.Server.Program.Start("http://127.0.0.1:0").Urls.First();
            foreach (var name in new[] { "BRITEDEX_URLDOMAIN", "BRITEDEX_WEATHER_URL", "BRITEDEX_GRAPH_URL" })
                Environment.SetEnvironmentVariable(name, Url);
        }

        public static void Use(string culture)
        {
            _ = Url;
            CultureInfo.CurrentCulture = new CultureInfo(culture);
        }
    }

    public class ApiCallsTests
    {
        [Fact]
        public async Task SettingsAreParsedInTheUsersLanguage()
        {
            TestServer.Use("fr-FR");
            var s = await ApiCalls.SettingsAsync("fr-FR");
            Assert.Equal("Annuler", s.labels.Find(l => l.Key == "Annulla").Value);
            Assert.Equal(new[] { "ITALY", "FRANCE" }, s.map.info.temperature.Select(t => t.country));
            Assert.All(s.map.temps.equipements.equipement, e => Assert.Matches(@"^0\d:\d\d$", e.temps));
            Assert.StartsWith(TestServer.Url + "/img/", s.vehicles[0].icon);
            Assert.Contains(s.profiles, p => p.slug == "COMMERCIALE");
            Assert.StartsWith(TestServer.Url, s.webcams.fr.portale);
        }

        [Fact]
        public async Task LoginSucceedsWithTheRightPasswordOnly()
        {
            TestServer.Use("en-US");
            var ok = await ApiCalls.LoginAsync(new User { Email = "mario@example.com", Password = "password" });
            Assert.True(ok.status);
            Assert.Equal("Mario", ok.dati.FirstName);
            Assert.Matches("^[A-Za-z0-9]+$", ok.dati.Token);
            var ko = await ApiCalls.LoginAsync(new User { Email = "mario@example.com", Password = "wrong" });
            Assert.False(ko.status);
            Assert.Equal("Wrong e-mail or password.", ko.description);
            Assert.Null(ko.dati);
        }

        [Fact]
        public async Task PlannedJourneyGetsPriceAndTimeBands()
        {
            TestServer.Use("it-IT");
            var user = (await ApiCalls.LoginAsync(new User { Email = "mario@example.com", Password = "password" })).dati;
            var j = await ApiCalls.PlanJourney(new Journey { andata = "5-01-2026", ritorno = "7-01-2026", direzione = "ITA_FRA", idClasse = 2, idVehicle = 2, idProfilo = 1 }, user, "it-IT");
            Assert.Equal("57,90", j.prezzo);
            Assert.Equal(2, j.fasce.Count);
            var first = j.fasce[0][0];
            Assert.Equal(("lun", 5, "00:00-05:00", "C", "Traforo chiuso per lavori"), (first.nome, first.giorno, first.fascia, first.codice, first.note));
            Assert.Equal("00:00-04:00", j.fasce[1][0].fascia);
        }

        [Fact]
        public async Task TrafficMonthHas48RowsADay()
        {
            TestServer.Use("en-US");
            var t = await ApiCalls.TrafficAsync("2026", "FRA_ITA", "2", "en-US");
            Assert.Equal(28 * 48, t.infos.Count);
            var row = t.infos[47];
            Assert.Equal(("2026", "2", "1", "dom/dim/sun", "23:30", "V", "Light traffic"), (row.year, row.month, row.day, row.dayString, row.hour, row.type, row.description));
        }

        [Fact]
        public async Task WeatherIsAskedWithInvariantCoordinates()
        {
            TestServer.Use("it-IT");
            var w = await ApiCalls.WeatherAsync(Utils.CoordsItaArea.Lat, Utils.CoordsItaArea.Lon);
            Assert.Equal(17.8f, w.degrees);
        }
    }
}
