/*
 * Loads app data at startup, then replaces the application's main page with MainPage. When the
 * page appears and was built with isInit true, GetData fetches settings, news and FAQs through
 * ApiCalls. It writes each accepted download to Application.Current.Properties as JSON, otherwise
 * falls back to the JSON already stored there, and publishes the results through Globals. Settings
 * are mandatory: the method keeps retrying until they come from the web or from a non-empty cached
 * entry. The page also listens for the "PushLoader" message, so that a false argument closes the
 * topmost modal page.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;
using BriteDex.Classes;
using BriteDex.Models;
using Nancy.Json;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BriteDex.Views
{
    public class FaqQuestions
    {
        public int Id { get; set; }
        public string Number { get; set; }
        public string Question { get; set; }
    }

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoaderPage : ContentPage
    {
        private Labels AttenzioneLabel;
        private Labels NoDatiRealiLabel;
        private bool _isInit;

        /// <summary>
        /// One serializer instance, shared by all LoaderPage instances, is used for every save and
        /// load of the cached JSON strings.
        /// </summary>
        private static JavaScriptSerializer js = new JavaScriptSerializer();

        public LoaderPage(bool isInit)
        {
            InitializeComponent();
            _isInit = isInit;

            MessagingCenter.Unsubscribe<App, bool>(this, "PushLoader");
            // The handler moves to the main thread before navigating. Only a false argument with
            // at least one modal page open pops the top one, without animation, and any exception
            // from the pop is swallowed.
            MessagingCenter.Subscribe<App, bool>(this, "PushLoader", async (snd, arg) =>
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    try
                    {
                        if (!arg && Navigation.ModalStack.Count > 0)
                        {
                            await Navigation.PopModalAsync(false);
                        }
                    }
                    catch { }
                });
            });
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // GetData runs on each appearance while _isInit is true, so a page created with false
            // shows without loading anything or replacing MainPage.
            if (_isInit)
            {
                GetData();
            }
        }

        private async void GetData()
        {
            Setting setting = null;
            var okSettingsDownloaded = false;
            // Web data
            if (Utils.AppIsOnline())
            {
                setting = await ApiCalls.SettingsAsync(CultureInfo.CurrentCulture.Name);
                // A download is stored only when it is non-null and the "Settings" key already
                // exists; otherwise the cached copy below is used.
                if (Application.Current.Properties.ContainsKey("Settings") && setting != null)
                {
                    okSettingsDownloaded = true;
                    Globals.Settings = setting;

                    var settingsJson = js.Serialize(setting);
                    Application.Current.Properties["Settings"] = settingsJson;
                    await Application.Current.SavePropertiesAsync();
                }
            }

            if (!okSettingsDownloaded)
            {
                // Cache (non-volatile) data
                if (Application.Current.Properties.ContainsKey("Settings"))
                {
                    var strSettings = (string)Application.Current.Properties["Settings"];
                    if (!string.IsNullOrEmpty(strSettings))
                    {
                        setting = js.Deserialize<Setting>(strSettings);
                        Globals.Settings = setting;

                        // The label lookups fall back to the built-in Italian title and message
                        // when the labels list is missing or empty, or lacks either key.
                        if (Globals.Settings.labels != null && Globals.Settings.labels.Count > 0)
                        {
                            AttenzioneLabel = Globals.Settings.labels.Find(l => l.Key == "Attenzione");
                            NoDatiRealiLabel = Globals.Settings.labels.Find(l => l.Key == "NoDatiReali");
                        }

                        // Reaching this alert means the settings came from the cache, so the user
                        // is warned that the displayed state may not match real values; GetData
                        // waits for Ok before continuing.
                        await DisplayAlert(AttenzioneLabel != null ? AttenzioneLabel.Value : "Attenzione", NoDatiRealiLabel != null ? NoDatiRealiLabel.Value : "Il dispositivo non è connesso alla rete. Lo stato dell'app può non coincidere con i valori reali.", "Ok");
                    }
                    else
                    {
                        // With no usable cached settings, the method waits one second and restarts
                        // from the top, retrying the web download too. Nothing after this point
                        // runs, and MainPage is not shown, until settings are obtained.
                        await Task.Delay(1000);
                        GetData();
                        return;
                    }
                }
                else
                {
                    await Task.Delay(1000);
                    GetData();
                    return;
                }
            }

            NewsList news = null;
            var okNewsDownloaded = false;
            // Web data
            if (Utils.AppIsOnline())
            {
                news = await ApiCalls.NewsAsync(CultureInfo.CurrentCulture.Name);
                if (Application.Current.Properties.ContainsKey("News") && news != null)
                {
                    okNewsDownloaded = true;
                    Globals.News = news;

                    var newsJson = js.Serialize(news);
                    Application.Current.Properties["News"] = newsJson;
                    await Application.Current.SavePropertiesAsync();
                }
            }

            // Unlike settings, news has no retry: if neither a download nor a non-empty cache is
            // available, Globals.News keeps whatever it held before.
            if (!okNewsDownloaded)
            {
                // Cache (non-volatile) data
                if (Application.Current.Properties.ContainsKey("News"))
                {
                    var strNews = (string)Application.Current.Properties["News"];
                    if (!string.IsNullOrEmpty(strNews))
                    {
                        news = js.Deserialize<NewsList>(strNews);
                        Globals.News = news;
                    }
                }
            }

            Faq faqs = null;
            var okFaqsDownloaded = false;
            // Web data
            if (Utils.AppIsOnline())
            {
                faqs = await ApiCalls.FaqsAsync(CultureInfo.CurrentCulture.Name);
                if (Application.Current.Properties.ContainsKey("Faqs") && faqs != null)
                {
                    okFaqsDownloaded = true;
                    Globals.Faqs = faqs;

                    var s = js.Serialize(faqs);
                    Application.Current.Properties["Faqs"] = s;
                    await Application.Current.SavePropertiesAsync();
                }
            }

            // FAQs use the same fallback as news: there is no retry, and Globals.Faqs stays
            // unchanged when nothing is available.
            if (!okFaqsDownloaded)
            {
                // Cache (non-volatile) data
                if (Application.Current.Properties.ContainsKey("Faqs"))
                {
                    var strFaqs = (string)Application.Current.Properties["Faqs"];
                    if (!string.IsNullOrEmpty(strFaqs))
                    {
                        faqs = js.Deserialize<Faq>(strFaqs);
                        Globals.Faqs = faqs;
                    }
                }
            }

            if (Utils.AppIsOnline())
            {
                // Weather is refreshed only when both weather keys already exist.
                if (Application.Current.Properties.ContainsKey("WeatherItaArea") && 
                   Application.Current.Properties.ContainsKey("WeatherFraArea"))
                {
                    var okWeather = false;
                    try {
                        await Utils.GetWeatherInfo();
                        okWeather = true;
                    }
                    catch {}

                    // A failed refresh blanks both entries instead of keeping stale values, so
                    // the keys stay present and the next start tries again.
                    if (!okWeather) {
                        Application.Current.Properties["WeatherItaArea"] = "";
                        Application.Current.Properties["WeatherFraArea"] = "";
                        await Application.Current.SavePropertiesAsync();
                    }
                }
            }

            // A null or empty deserialized list becomes a fresh empty list, so Globals.Tickets is
            // never set to null here; when the key is absent, Globals.Tickets is left untouched.
            if (Application.Current.Properties.ContainsKey("UserTickets"))
            {
                var tickets = js.Deserialize<List<Ticket>>((string)Application.Current.Properties["UserTickets"]);
                if (tickets != null && tickets.Count > 0)
                {
                    Globals.Tickets = tickets;
                }
                else
                {
                    Globals.Tickets = new List<Ticket>();
                }
            }

            // Replacing MainPage ends the loader. This line is reached only once settings are
            // loaded, after news, FAQs, weather and tickets have each been attempted.
            Application.Current.MainPage = new MainPage();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }
    }
}
