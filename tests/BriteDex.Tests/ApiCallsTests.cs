using System.Globalization;
using System.Runtime.CompilerServices;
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
            // ApiCalls fixes its page URLs by the culture it first meets; the phones here are English, whichever class runs first.
            CultureInfo.CurrentCulture = new CultureInfo("en-US");
            RuntimeHelpers.RunClassConstructor(typeof(ApiCalls).TypeHandle);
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
            Assert.Contains(s.profiles, p => p.slug == "COMMERCIALE");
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
