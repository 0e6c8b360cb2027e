/*
 * Shows a traffic map for two sides, keyed "fra" and "ita", built from Globals.Settings, with a
 * red alert ticker, a news ticker, a short-lived legend of bubbles and a sliding popup banner, all
 * laid out in code on one RelativeLayout. The constructor builds the views and resolves the custom
 * labels. It then calls checkUser to set isCommerciale and LoadData, which turns each equipement
 * wait time into colour and pin-image fields and hands off to addPins; showLegend reads those same
 * fields, so it must follow LoadData. Later appearances and the "ReloadViews" message go through
 * UpdateData, which clears the pins and repeats checkUser and LoadData on the UI thread.
 * System.Timers timers drive the ticker scrolling and the legend fade, and their handlers run off
 * the UI thread, while MessagingCenter subscriptions let other code open detail, webcam and loader
 * pages over this one.
 */
using System;
using System.Collections.Generic;
using Nancy.Json;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using BriteDex.Classes;
using BriteDex.Controls;
using BriteDex.Models;
using System.Net.Http;
using Xamarin.Forms.Maps;
using static Xamarin.Essentials.Permissions;
using System.Globalization;
using System.Timers;
using System.Linq;
using System.Threading.Tasks;

using Point = Xamarin.Forms.Point;
using Easing = Xamarin.Forms.Easing;

namespace BriteDex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TrafficPage : ContentPage
    {
        /// <summary>
        /// Set by checkUser() from the stored "User" property.
        /// </summary>
        private User u;

        /// <summary>
        /// Turns the JSON strings kept in Application.Current.Properties under "User",
        /// "WeatherItaArea" and "WeatherFraArea" back into model objects.
        /// </summary>
        JavaScriptSerializer js = new JavaScriptSerializer();

        /// <summary>
        /// Filled in addPins from the cached "WeatherItaArea" and "WeatherFraArea" properties.
        /// </summary>
        Models.Weather wItaArea, wFraArea;

        /// <summary>
        /// Wait-time colour names for the toll ("P") entries. LoadData overwrites them through
        /// GetColorAttesa, and addPins and showLegend build image names such as "car_yellow.png" or
        /// "bubble_car_red.png" from them.
        /// </summary>
        private string trafficoCaselloIT = "green";
        private string trafficoCaselloITPin = "pin_green.png";
        private string trafficoCaselloFR = "green";
        private string trafficoCaselloFRPin = "pin_green.png";

        /// <summary>
        /// The same colour and pin pair for the area ("A") entries, shown on the area pins and in
        /// their truck icons.
        /// </summary>
        private string trafficoSmistamentoIT = "green";
        private string trafficoSmistamentoITPin = "pin_green.png";
        private string trafficoSmistamentoFR = "green";
        private string trafficoSmistamentoFRPin = "pin_green.png";

        /// <summary>
        /// Set by checkUser. When true, addPins also adds the two area pins, centerMap uses the
        /// wider view and showLegend fills the Comm bubbles instead of the Tur ones.
        /// </summary>
        private bool isCommerciale;
        /// <summary>
        /// Created and placed only by showLegend; hideLegend fades them, so it depends on
        /// showLegend having run first.
        /// </summary>
        private Grid BubbleFraTur, BubbleItaTur, BubbleFraComm, BubbleItaComm;
        private bool itaClosed;

        /// <summary>
        /// True means the next scrollNews tick scrolls toward the label's end; each tick flips it.
        /// </summary>
        private bool newsScrollViewIsLeft = true;
        /// <summary>
        /// In milliseconds: 4000 plus the 1000 added when the timer is
        /// created gives a 5000 ms tick.
        /// </summary>
        private uint newsAutoScrollMilliseconds = 4000;
        /// <summary>
        /// Same role as newsScrollViewIsLeft, for the alert ticker.
        /// </summary>
        private bool alertScrollViewIsLeft = true;
        /// <summary>
        /// Length in milliseconds of each alert scroll leg. LoadData sets the alert timer to this
        /// plus 1000, so each leg ends 1000 ms before the next tick.
        /// </summary>
        private uint alertAutoScrollMilliseconds = 4000;
        /// <summary>
        /// Index into evenement of the item in the news label. scrollNews advances it after each
        /// return-to-start leg and wraps it to 0 at the end of the list.
        /// </summary>
        private int newsIndex;

        /// <summary>
        /// Pins added by addPins; the same list object is assigned to TunnelMap.CustomPins. addPins
        /// only appends, so UpdateData clears it before reloading.
        /// </summary>
        private List<CustomPin> customPins = new List<CustomPin>();

        /// <summary>
        /// popupBannerOpen records which margin setPopupBannerHp applied last. isFirstTime lets the
        /// constructor show the legend and makes the first OnAppearing skip UpdateData, since the
        /// constructor has just loaded everything.
        /// </summary>
        private bool popupBannerOpen, isFirstTime = true;
        /// <summary>
        /// While empty, tapping the banner text does nothing. LoadData clears it and rebuilds it
        /// only when the popup has a slug.
        /// </summary>
        private string popupBannerLink = "";

        /// <summary>
        /// Looked up by key in the constructor. Each may be null when its key is missing, and every
        /// use then falls back to a built-in Italian text.
        /// </summary>
        private Models.Labels TrafficoAggiornamentoLabel;
        private Models.Labels TrafficoTemperaturaLabel;
        private Models.Labels TrafficoSmistamentoLabel;
        private Models.Labels TrafficoPedaggioLabel;
        private Models.Labels TrafficoTempoAttesaLabel;
        private Models.Labels TrafficoPianificaLabel;
        private Models.Labels TrafficoNoTrafficoLabel;
        private Models.Labels TrafficoChiusuraLabel;
        private Models.Labels TrafficoPassoDirezioneLabel;
        private Models.Labels TrafficoInfoLabel;
        private Models.Labels TrafficoAlertLabel;
        private Models.Labels TrafficoPopupCalendarioLavoriLabel;
        private Models.Labels TrafficoTitleCalendarioLavoriLabel;
        private Models.Labels PopupCalendarioLavoriVisibileLabel;
        private Models.Labels AttenzioneLabel;
        private Models.Labels AppAggiornataLabel;
        private Models.Labels AppGiaAggiornataLabel;
        private Models.Labels NoConnessioneLabel;
        private Models.Labels AnnullaLabel;


        /// <summary>
        /// Drives scrollNews and exists only when there is more than one news item. LoadData stops
        /// and disposes it before each reload.
        /// </summary>
        System.Timers.Timer _timerNews;

        /// <summary>
        /// Drives scrollAlert while the alerts text is non-empty; disposed the same way as
        /// _timerNews.
        /// </summary>
        System.Timers.Timer _timerAutoScrollAlert;

        /// <summary>
        /// Used once: hideLegend stops and disposes it on its first tick.
        /// </summary>
        System.Timers.Timer _timerLegend;

        /// <summary>
        /// The steps run in a fixed order: views first, then labels, then user state and data, then
        /// the legend, and lastly the message handlers.
        /// </summary>
        public TrafficPage()
        {
            // Creates every view field used below; any access to them before this call would hit
            // null.
            InitializeComponent();

            //Load Custom Labels
            if (Globals.Settings.labels != null && Globals.Settings.labels.Count > 0)
            {
                // List.Find returns null when no label has the key, which the null checks at each
                // use rely on.
                TrafficoAggiornamentoLabel = Globals.Settings.labels.Find(l => l.Key == "TrafficoAggiornamento");
                TrafficoTemperaturaLabel = Globals.Settings.labels.Find(l => l.Key == "TrafficoTemperatura");
                TrafficoSmistamentoLabel = Globals.Settings.labels.Find(l => l.Key == "TrafficoSmistamento");
                TrafficoPedaggioLabel = Globals.Settings.labels.Find(l => l.Key == "TrafficoPedaggio");
                TrafficoTempoAttesaLabel = Globals.Settings.labels.Find(l => l.Key == "TrafficoTempoAttesa");
                TrafficoPianificaLabel = Globals.Settings.labels.Find(l => l.Key == "TrafficoPianifica");
                TrafficoNoTrafficoLabel = Globals.Settings.labels.Find(l => l.Key == "TrafficoNoTraffico");
                TrafficoChiusuraLabel = Globals.Settings.labels.Find(l => l.Key == "TrafficoChiusura");
                TrafficoPassoDirezioneLabel = Globals.Settings.labels.Find(l => l.Key == "TrafficoPassoDirezione");
                TrafficoInfoLabel = Globals.Settings.labels.Find(l => l.Key == "TrafficoInfo");
                TrafficoAlertLabel = Globals.Settings.labels.Find(l => l.Key == "TrafficoAlert");
                TrafficoPopupCalendarioLavoriLabel = Globals.Settings.labels.Find(l => l.Key == "TrafficoPopupCalendarioLavori");
                TrafficoTitleCalendarioLavoriLabel = Globals.Settings.labels.Find(l => l.Key == "TrafficoTitleCalendarioLavori");
                PopupCalendarioLavoriVisibileLabel = Globals.Settings.labels.Find(l => l.Key == "PopupCalendarioLavoriVisibile");
                AttenzioneLabel = Globals.Settings.labels.Find(l => l.Key == "Attenzione");
                AppAggiornataLabel = Globals.Settings.labels.Find(l => l.Key == "AppAggiornata");
                AppGiaAggiornataLabel = Globals.Settings.labels.Find(l => l.Key == "AppGiaAggiornata");
                NoConnessioneLabel = Globals.Settings.labels.Find(l => l.Key == "NoConnessione");
                AnnullaLabel = Globals.Settings.labels.Find(l => l.Key == "Annulla");
            }

            // Uses the custom text from settings when present, otherwise the Italian default.
            PlanButton.Text = TrafficoPianificaLabel != null ? TrafficoPianificaLabel.Value : "Pianifica";

            // On Android only, gives the plan button 2 units of bottom padding.
            if (Device.RuntimePlatform == Device.Android)
            {
                PlanButton.Padding = new Thickness(0, 0, 0, 2);
            }

            //Show popups at app startup
            showPopups();

            //Check user permissions to get reservation status
            checkUser();

            // Must follow checkUser, because addPins reads isCommerciale to decide on the area
            // pins.
            LoadData();

            // Still true here, because only OnAppearing clears it, so the legend shows once per
            // page instance. It relies on the colour fields that LoadData just set.
            if (isFirstTime)
            {
                showLegend();
            }

            // The subscriber is Application.Current, not this page, so unsubscribing first removes
            // any handler left under that subscriber by an earlier page instance before this one
            // is added.
            MessagingCenter.Unsubscribe<App, string>(Application.Current, "OpenGenericAlertDetailPage");
            MessagingCenter.Subscribe<App, string>(Application.Current, "OpenGenericAlertDetailPage", (snd, arg) =>
            {
                string detailTitleGenericAlert = "";
                string detailDescGenericAlert = "";

                try
                {
                    // The argument is expected as "title|description". "Chiusura|Tunnel chiuso"
                    // yields those two parts, and fields after a second '|' are ignored. A string
                    // without '|', or a null one, throws inside the try and leaves the description
                    // empty.
                    detailTitleGenericAlert = arg.Split('|')[0];
                    detailDescGenericAlert = arg.Split('|')[1];
                }
                catch
                {

                }

                // Both parts must be non-empty, so a malformed message opens nothing.
                if (!string.IsNullOrEmpty(detailTitleGenericAlert) && !string.IsNullOrEmpty(detailDescGenericAlert))
                {
                    // Navigation is marshalled to the UI thread, whatever thread sent the message.
                    Device.BeginInvokeOnMainThread(() => {
                        Navigation.PushAsync(new GenericAlertDetailPage(detailTitleGenericAlert, detailDescGenericAlert, true, true));
                    });
                }
            });

            // Uses the same Application.Current subscriber pattern as above, so only the latest
            // page instance handles it.
            MessagingCenter.Unsubscribe<App, string>(Application.Current, "OpenWebcamListPage");
            MessagingCenter.Subscribe<App, string>(Application.Current, "OpenWebcamListPage", (snd, arg) =>
            {
                if (!string.IsNullOrEmpty(arg))
                {
                    // These defaults stay when parsing fails; the argument is "border|isArea".
                    // "camfr|true" gives camfr and true. "camfr" alone sets border, then throws on
                    // the missing second part, and isArea stays false. "camfr|yes" fails in
                    // Convert.ToBoolean with the same result. An empty or null argument opens
                    // nothing.
                    string border = "camit";
                    bool isArea = false;

                    try
                    {
                        border = arg.Split('|')[0];
                        isArea = Convert.ToBoolean(arg.Split('|')[1]);
                    }
                    catch
                    {

                    }

                    Device.BeginInvokeOnMainThread(() => {
                        Navigation.PushAsync(new WebcamListPage(border, isArea));
                    });
                }
            });

            // Clears any pages stacked on top and reloads the map data.
            MessagingCenter.Unsubscribe<App, string>(Application.Current, "ReloadViews");
            MessagingCenter.Subscribe<App, string>(Application.Current, "ReloadViews", async (snd, arg) =>
            {
                Device.BeginInvokeOnMainThread(async () => {

                    try
                    {
                        // PopModalAsync removes only the topmost modal page.
                        if (Navigation.ModalStack.Count > 0)
                        {
                            await Navigation.PopModalAsync();
                        }

                        // A count above 1 means pages were pushed over this root page.
                        if (Navigation.NavigationStack.Count > 1)
                        {
                            await Navigation.PopToRootAsync();
                        }
                    }
                    catch
                    {

                    }
                });

                // Called outside the queued lambda, so the refresh is queued on its own and does
                // not wait for the pops to finish. refreshView does its own marshalling.
                refreshView();
            });

            // Unlike the other three, this subscription is keyed to this page, so Unsubscribe
            // removes only this instance's previous handler.
            MessagingCenter.Unsubscribe<App, bool>(this, "PushLoader");
            MessagingCenter.Subscribe<App, bool>(this, "PushLoader", async (snd, arg) =>
                {
                    try
                    {
                        Device.BeginInvokeOnMainThread(async () => {
                            // A false argument is ignored here. A true one covers the page with a
                            // LoaderPage pushed without animation.
                            if (arg)
                            {
                                await Navigation.PushModalAsync(new LoaderPage(false), false);
                            }
                        });
                    }
                    catch
                    {

                    }
                }
            );
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // The constructor already ran LoadData, so the first appearance only clears the flag.
            if (isFirstTime)
            {
                isFirstTime = false;
                return;
            }

            // Re-reads the login state and the data each time the page comes back into view, for
            // example when a pushed page is popped.
            UpdateData();

            // Drops this page's subscriptions for these four messages; Unsubscribe for a message
            // with no subscription does nothing.
            MessagingCenter.Unsubscribe<ReservationPopup, string>(this, "motivePro");
            MessagingCenter.Unsubscribe<App, string>(this, "mezzoVehiclePro");
            
            MessagingCenter.Unsubscribe<ReservationPopup, string>(this, "motive");
            MessagingCenter.Unsubscribe<App, string>(this, "mezzoVehicle");
        }

        /// <summary>
        /// Only the ticker positions are reset. The ticker timers keep running and resume from the
        /// start.
        /// </summary>
        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            resetScrolls();
        }

        /// <summary>
        /// Waits for the location check. Then, when the "PopupCalendarioLavoriVisibile" label is
        /// "true", it offers the works calendar at most once a day. Because it is async void, it
        /// returns to the constructor at its first pending await, so the rest may run after
        /// LoadData.
        /// </summary>
        private async void showPopups() {

            // The result is ignored; the call matters only for switching on the user's location on
            // the map.
            await detectUserPosition();

            //Popup Calendario Lavori

            if (PopupCalendarioLavoriVisibileLabel != null && PopupCalendarioLavoriVisibileLabel.Value == "true")
            {
                bool needPopup = false;
                // The time of the last showing is stored under "PopupClosure" as an invariant
                // "yyyy-MM-ddTHH:mm:ss" string.
                if (Application.Current.Properties.ContainsKey("PopupClosure"))
                {
                    string dataChiusuraPopup = Application.Current.Properties["PopupClosure"].ToString();

                    if (!string.IsNullOrEmpty(dataChiusuraPopup))
                    {
                        // A value that fails to parse leaves DateTime.MinValue, so the elapsed
                        // days are huge. The popup then shows and the stored value is rewritten in
                        // the expected format.
                        DateTime dateTimeClosed = DateTime.MinValue;

                        try
                        {
                            dateTimeClosed = DateTime.ParseExact(dataChiusuraPopup, "yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture);
                        }
                        catch
                        {

                        }

                        // Both sides use local time. A value stored 25 hours ago gives TotalDays
                        // of about 1.04, so the popup shows; 23 hours gives about 0.96, so it does
                        // not.
                        double totalDays = (DateTime.Now - dateTimeClosed).TotalDays;

                        if (totalDays >= 1)
                        {
                            //Default popups close 1 time per day
                            Application.Current.Properties["PopupClosure"] = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture);
                            await Application.Current.SavePropertiesAsync();
                            needPopup = true;
                        }
                    }
                    else
                    {
                        // An empty stored value counts as never shown.
                        Application.Current.Properties["PopupClosure"] = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture);
                        await Application.Current.SavePropertiesAsync();
                        needPopup = true;
                    }
                }

                if (needPopup)
                {
                    // DisplayAlert returns true for the accept button, so only "Ok" opens the
                    // calendar.
                    if (await DisplayAlert("", TrafficoPopupCalendarioLavoriLabel != null ? TrafficoPopupCalendarioLavoriLabel.Value : "Vuoi visionare il calendario lavori previsti sul tunnel?", "Ok", AnnullaLabel != null ? AnnullaLabel.Value : "Annulla"))
                    {
                        await Navigation.PushAsync(new WebViewPage(TrafficoTitleCalendarioLavoriLabel != null ? TrafficoTitleCalendarioLavoriLabel.Value : "Calendario lavori", ApiCalls.UrlCalendarioLavori));
                    }
                }
            }
        }

        /// <summary>
        /// UpdateData also queues its work on the UI thread, so the reload runs after two queued
        /// hops.
        /// </summary>
        private void refreshView()
        {
            Device.BeginInvokeOnMainThread(() => {
                UpdateData();
            });
        }

        /// <summary>
        /// Resets the tickers and the banner, stops the old timers, then rebuilds them and the pins
        /// from Globals.Settings. It only appends pins, so callers other than the constructor must
        /// first clear customPins and TunnelMap.Pins, as UpdateData does.
        /// </summary>
        private void LoadData()
        {
            // Index 0 matches the first item, which is written to the label below.
            newsIndex = 0;

            newsScrollView.IsVisible = false;
            alertsScrollView.IsVisible = false;
            frPopup.IsVisible = false;
            popupBannerLink = "";

            // Stopping and disposing first keeps a reload from leaving two timers driving the same
            // ticker.
            if (_timerNews != null)
            {
                _timerNews.Stop();
                _timerNews.Dispose();
                _timerNews = null;
            }

            if (_timerAutoScrollAlert != null)
            {
                _timerAutoScrollAlert.Stop();
                _timerAutoScrollAlert.Dispose();
                _timerAutoScrollAlert = null;
            }

            resetScrolls();

            // Only Globals.Settings is checked for null; map and its nested members are read as if
            // present.
            if (Globals.Settings != null)
            {
                // A lastUpdate that fails to parse leaves the default DateTime, which the label
                // then shows.
                DateTime lastDate = new DateTime();
                try
                {
                    lastDate = DateTime.ParseExact(Globals.Settings.map.lastUpdate, "yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture);
                }
                catch
                {

                }
                lastUpdateLabel.Text = (TrafficoAggiornamentoLabel != null ? TrafficoAggiornamentoLabel.Value + " " : "Ultimo aggiornamento ") + lastDate.ToString("dd-MM-yyyy HH:mm:ss");

                // Each entry is matched on type ("A" for area, "P" for toll) and id ("fra",
                // "ita"); if two entries match the same pair, the later one wins. For example,
                // type "P", id "ita", temps "00:45" sets trafficoCaselloIT to "yellow" and its pin
                // to "pin_yellow.png".
                if (Globals.Settings.map.temps.equipements.equipement != null && Globals.Settings.map.temps.equipements.equipement.Count > 0)
                {
                    foreach (Equipement equipement in Globals.Settings.map.temps.equipements.equipement)
                    {
                        if (equipement.type == "A" && equipement.id == "fra")
                        {
                            trafficoSmistamentoFR = GetColorAttesa(equipement.temps);
                            trafficoSmistamentoFRPin = GetColorAttesaPin(equipement.temps);
                        }
                        if (equipement.type == "P" && equipement.id == "fra")
                        {
                            trafficoCaselloFR = GetColorAttesa(equipement.temps);
                            trafficoCaselloFRPin = GetColorAttesaPin(equipement.temps);
                        }

                        if (equipement.type == "A" && equipement.id == "ita")
                        {
                            trafficoSmistamentoIT = GetColorAttesa(equipement.temps);
                            trafficoSmistamentoITPin = GetColorAttesaPin(equipement.temps);
                        }
                        if (equipement.type == "P" && equipement.id == "ita")
                        {
                            trafficoCaselloIT = GetColorAttesa(equipement.temps);
                            trafficoCaselloITPin = GetColorAttesaPin(equipement.temps);
                        }
                    }

                }

                // The ticker shows only for a non-empty alerts string, and then its timer starts
                // whatever the text length.
                if (Globals.Settings.alerts != null && !string.IsNullOrEmpty(Globals.Settings.alerts))
                {
                    alertsScrollView.IsVisible = true;

                    alertsLabel.Text = Globals.Settings.alerts;

                    // AutoReset keeps its default of true, so the timer repeats, and its handler
                    // runs on a thread-pool thread.
                    System.Timers.Timer aTimer = new System.Timers.Timer(alertAutoScrollMilliseconds + 1000);
                    aTimer.Elapsed += scrollAlert; //Call scrollAlert() Method when time is finished
                    aTimer.Enabled = true;
                    _timerAutoScrollAlert = aTimer;
                }
                
                // A news list with items shows the news ticker; a null or empty list leaves it
                // hidden.
                if (Globals.Settings.map.evt.evenementTrafic.evenement != null && Globals.Settings.map.evt.evenementTrafic.evenement.Count > 0)
                {
                    newsScrollView.IsVisible = true;

                    // Both bars are placed at y 33 in InitializeComponent. With alerts showing,
                    // the news bar is added again at y 66, under the update bar (0 to 33) and the
                    // alert bar (33 to 66), at full width and with no X constraint.
                    if (alertsScrollView.IsVisible)
                    {
                        relLayout.Children.Add(newsScrollView,
                            null,
                            Constraint.RelativeToParent((parent) =>
                            {
                                return 0 * parent.Height + 66;
                            }),
                            Constraint.RelativeToParent((parent) =>
                            {
                                return 1 * parent.Width + 0;
                            }));
                    }
                   
                    //Show news

                    string alertDescription = "";

                    // A null synthese leaves only the upper-cased idLocalisant followed by ": ".
                    if (Globals.Settings.map.evt.evenementTrafic.evenement[0].synthese != null)
                    {
                        alertDescription = Globals.Settings.map.evt.evenementTrafic.evenement[0].synthese.ligneString;
                    }

                    newsLabel.Text = Globals.Settings.map.evt.evenementTrafic.evenement[0].idLocalisant.ToUpper() + ": "+ alertDescription;
                    // The tap handler reads the shown item's index back from ClassId.
                    newsLabel.ClassId = newsIndex.ToString();
                    newsIndex = 0;

                    // A single item stays still; only two or more items get a timer.
                    if (Globals.Settings.map.evt.evenementTrafic.evenement.Count > 1)
                    {
                        //Auto scroll
                        System.Timers.Timer aTimer = new System.Timers.Timer(newsAutoScrollMilliseconds + 1000);
                        aTimer.Elapsed += scrollNews; //Call scrollNews() Method when time is finished
                        aTimer.Enabled = true;
                        _timerNews = aTimer;
                    }
                }

                // The banner needs a non-empty title; the link is optional.
                if (Globals.Settings.popup != null && !string.IsNullOrEmpty(Globals.Settings.popup.title))
                {
                    frPopup.IsVisible = true;

                    lbPopupBanner.Text = Globals.Settings.popup.title;

                    if (!string.IsNullOrEmpty(Globals.Settings.popup.slug))
                    {
                        // For example, slug "abc" gives ApiCalls.urldomain + "abc?app=1".
                        popupBannerLink = ApiCalls.urldomain + Globals.Settings.popup.slug + "?app=1";
                    }
                }

                // Runs after the colour fields above are set, because the pins use them.
                addPins();
            }
        }

        #region Method + Listener

        /// <summary>
        /// Builds the info pin, then for each side a tunnel pin (open with wait colours, or closed)
        /// and, for commercial users only, an area pin. It ends by handing the list to the map and
        /// centering it.
        /// </summary>
        private void addPins()
        {
            // When cached weather is present, it gives the area temperature.
            if (Application.Current.Properties.ContainsKey("WeatherItaArea"))
            {
                wItaArea = js.Deserialize<Models.Weather>((string)Application.Current.Properties["WeatherItaArea"]);
            }
            if (Application.Current.Properties.ContainsKey("WeatherFraArea"))
            {
                wFraArea = js.Deserialize<Models.Weather>((string)Application.Current.Properties["WeatherFraArea"]);
            }
            // First throws InvalidOperationException when no entry has that country, so the
            // settings need one temperature each for "ITALY" and "FRANCE".
            float temperatureItaTunnel = Globals.Settings.map.info.temperature.First(t => t.country == "ITALY").degrees;
            float temperatureFraTunnel = Globals.Settings.map.info.temperature.First(t => t.country == "FRANCE").degrees;
            // Without cached weather, the area falls back to the tunnel temperature.
            float temperatureItaArea = wItaArea != null ? wItaArea.degrees : Globals.Settings.map.info.temperature.First(t => t.country == "ITALY").degrees;
            float temperatureFraArea = wFraArea != null ? wFraArea.degrees : Globals.Settings.map.info.temperature.First(t => t.country == "FRANCE").degrees;

            #region Information pin
            // The info pin exists only when the informations text is non-empty.
            if (!String.IsNullOrEmpty(Globals.Settings.informations))
            {
                string locLang = "eng";
                // Only the exact culture names it-IT and fr-FR change the language; it-CH, for
                // example, gives "eng".
                if (CultureInfo.CurrentCulture.Name == "it-IT") locLang = "ita";
                else if (CultureInfo.CurrentCulture.Name == "fr-FR") locLang = "fra";

                CustomPin pinInformation = new CustomPin
                {
                    Type = PinType.Place,
                    Position = new Position(45.801504, 6.811406),
                    Layout = "SIMPLE",
                    PinImage = "pin_info.png",
                    Label = TrafficoInfoLabel != null ? TrafficoInfoLabel.Value : "Info",
                    Address = Globals.Settings.informations,
                    InfoWindowLeftImage = "info.png",
                    HasDetail = true,
                    DetailTitle = TrafficoInfoLabel != null ? TrafficoInfoLabel.Value : "Info",
                    DetailText = Globals.Settings.informations,
                    HasWebcam = false,
                    FlashShow = false,
                    IsDarkMode = Globals.IsDarkMode,
                    Lang = locLang
                };
                // Each pin goes both into customPins, later assigned to TunnelMap.CustomPins, and
                // into TunnelMap.Pins; every pin below repeats the same pairing.
                customPins.Add(pinInformation);
                TunnelMap.Pins.Add(pinInformation);
            }
            #endregion

            #region PINS FRANCIA
            //Passo direzione FRANCIA
            if (Globals.Settings.map.etat.troncon != null && Globals.Settings.map.etat.troncon.Count > 0)
            {
                // When there is no "fra" section, no French pins are added at all, the area pin
                // included.
                Tratto trattoFra = Globals.Settings.map.etat.troncon.FirstOrDefault(e => e.tratto == "fra");
                if (trattoFra != null)
                {
                    // stato true means open, and the pin uses the toll wait colour and message;
                    // false gives the closed pin with the "FRA --> ITA" text. The French label
                    // ends in " Francia" in it-IT and " France" otherwise.
                    if (trattoFra.stato)
                    {
                        CustomPin pinDirezioneFrancia = new CustomPin
                        {
                            Type = PinType.Place,
                            Position = new Position(Utils.CoordsFraTunnel.Lat, Utils.CoordsFraTunnel.Lon),
                            Layout = "FULL",
                            PinImage = trafficoCaselloFRPin,
                            Label = (TrafficoPedaggioLabel != null ? TrafficoPedaggioLabel.Value : "Pedaggio") + (CultureInfo.CurrentCulture.Name == "it-IT" ? " Francia" : " France"),
                            Address = GetMessage("P", "fra"),
                            InfoWindowLeftImage = "car_" + trafficoCaselloFR + ".png",
                            HasDetail = false,
                            Temperature = temperatureFraTunnel,
                            TemperatureLabel = (TrafficoTemperaturaLabel != null ? TrafficoTemperaturaLabel.Value : "Temperatura") + ": " + temperatureFraTunnel + "°",
                            HasWebcam = true,
                            WebcamBorder = "camfr",
                            IsArea = false,
                            FlashShow = false,
                            IsDarkMode = Globals.IsDarkMode
                        };
                        customPins.Add(pinDirezioneFrancia);
                        TunnelMap.Pins.Add(pinDirezioneFrancia);
                    }
                    else
                    {
                        CustomPin pinDirezioneFranciaClosed = new CustomPin
                        {
                            Type = PinType.Place,
                            Position = new Position(Utils.CoordsFraTunnel.Lat, Utils.CoordsFraTunnel.Lon),
                            Layout = "FULL",
                            PinImage = "pin_closed.png",
                            Label = TrafficoChiusuraLabel != null ? TrafficoChiusuraLabel.Value : "Chiusura",
                            Address = (TrafficoPassoDirezioneLabel != null ? TrafficoPassoDirezioneLabel.Value : "Passo direzione") + " FRA --> ITA",
                            InfoWindowLeftImage = "closed.png",
                            HasDetail = false,
                            Temperature = temperatureFraTunnel,
                            TemperatureLabel = (TrafficoTemperaturaLabel != null ? TrafficoTemperaturaLabel.Value : "Temperatura") + ": " + temperatureFraTunnel + "°",
                            HasWebcam = true,
                            WebcamBorder = "camfr",
                            IsArea = false,
                            FlashShow = false,
                            IsDarkMode = Globals.IsDarkMode
                        };
                        customPins.Add(pinDirezioneFranciaClosed);
                        TunnelMap.Pins.Add(pinDirezioneFranciaClosed);
                    }

                    // Built in both cases but added only for commercial users. Its temperature
                    // uses "0.0", so 7 shows as "7.0°", while the tunnel label uses the default
                    // float text, "7°".
                    CustomPin pinDirezioneAreaRegolazioneFrancia = new CustomPin
                    {
                        Type = PinType.Place,
                        Position = new Position(Utils.CoordsFraArea.Lat, Utils.CoordsFraArea.Lon),
                        Layout = "FULL",
                        PinImage = trafficoSmistamentoFRPin,
                        Label = (TrafficoSmistamentoLabel != null ? TrafficoSmistamentoLabel.Value : "Area di regolazione") + (CultureInfo.CurrentCulture.Name == "it-IT" ? " Francia" : " France"),
                        Address = GetMessage("A", "fra"),
                        InfoWindowLeftImage = "truck_" + trafficoSmistamentoFR + ".png",
                        HasDetail = false,
                        Temperature = temperatureFraArea,
                        TemperatureLabel = (TrafficoTemperaturaLabel != null ? TrafficoTemperaturaLabel.Value : "Temperatura") + ": " + temperatureFraArea.ToString("0.0") + "°",
                        HasWebcam = true,
                        WebcamBorder = "camfr",
                        IsArea = true,
                        FlashShow = false,
                        IsDarkMode = Globals.IsDarkMode
                    };
                    if (isCommerciale)
                    {
                        customPins.Add(pinDirezioneAreaRegolazioneFrancia);
                        TunnelMap.Pins.Add(pinDirezioneAreaRegolazioneFrancia);
                    }
                }
            }
            #endregion

            #region PINS ITALIA
            //Passo direzione ITALIA
            if (Globals.Settings.map.etat.troncon != null && Globals.Settings.map.etat.troncon.Count > 0)
            {
                // Mirrors the French block; the Italian labels pick " Italia", " Italie" or "
                // Italy" by culture.
                Tratto trattoIta = Globals.Settings.map.etat.troncon.FirstOrDefault(e => e.tratto == "ita");
                if (trattoIta != null)
                {
                    if (trattoIta.stato)
                    {
                        CustomPin pinDirezioneItalia = new CustomPin
                        {
                            Type = PinType.Place,
                            Position = new Position(Utils.CoordsItaTunnel.Lat, Utils.CoordsItaTunnel.Lon),
                            Layout = "FULL",
                            PinImage = trafficoCaselloITPin,
                            Label = (TrafficoPedaggioLabel != null ? TrafficoPedaggioLabel.Value : "Pedaggio") + (CultureInfo.CurrentCulture.Name == "it-IT" ? " Italia" : CultureInfo.CurrentCulture.Name == "fr-FR" ? " Italie" : " Italy"),
                            Address = GetMessage("P", "ita"),
                            InfoWindowLeftImage = "car_" + trafficoCaselloIT + ".png",
                            HasDetail = false,
                            Temperature = temperatureItaTunnel,
                            TemperatureLabel = (TrafficoTemperaturaLabel != null ? TrafficoTemperaturaLabel.Value : "Temperatura") + ": " + temperatureItaTunnel + "°",
                            HasWebcam = true,
                            WebcamBorder = "camit",
                            IsArea = false,
                            FlashShow = false,
                            IsDarkMode = Globals.IsDarkMode
                        };
                        customPins.Add(pinDirezioneItalia);
                        TunnelMap.Pins.Add(pinDirezioneItalia);
                    }
                    else
                    {
                        // Records that the Italian side is closed; nothing on the page reads it.
                        // It is set only in this closed branch.
                        itaClosed = true;
                        CustomPin pinDirezioneItaliaClosed = new CustomPin
                        {
                            Type = PinType.Place,
                            Position = new Position(Utils.CoordsItaTunnel.Lat, Utils.CoordsItaTunnel.Lon),
                            Layout = "FULL",
                            PinImage = "pin_closed.png",
                            Label = TrafficoChiusuraLabel != null ? TrafficoChiusuraLabel.Value : "Chiusura",
                            Address = (TrafficoPassoDirezioneLabel != null ? TrafficoPassoDirezioneLabel.Value : "Passo direzione") + " ITA --> FRA",
                            InfoWindowLeftImage = "closed.png",
                            HasDetail = false,
                            Temperature = temperatureItaTunnel,
                            TemperatureLabel = (TrafficoTemperaturaLabel != null ? TrafficoTemperaturaLabel.Value : "Temperatura") + ": " + temperatureItaTunnel + "°",
                            HasWebcam = true,
                            WebcamBorder = "camit",
                            IsArea = false,
                            FlashShow = false,
                            IsDarkMode = Globals.IsDarkMode
                        };
                        customPins.Add(pinDirezioneItaliaClosed);
                        TunnelMap.Pins.Add(pinDirezioneItaliaClosed);
                    }
                    // Added only for commercial users, like its French counterpart.
                    CustomPin pinDirezioneAreaRegolazioneItalia = new CustomPin
                    {
                        Type = PinType.Place,
                        Position = new Position(Utils.CoordsItaArea.Lat, Utils.CoordsItaArea.Lon),
                        Layout = "FULL",
                        PinImage = trafficoSmistamentoITPin,
                        Label = (TrafficoSmistamentoLabel != null ? TrafficoSmistamentoLabel.Value : "Area di regolazione") + (CultureInfo.CurrentCulture.Name == "it-IT" ? " Italia" : CultureInfo.CurrentCulture.Name == "fr-FR" ? " Italie" : " Italy"),
                        Address = GetMessage("A", "ita"),
                        InfoWindowLeftImage = "truck_" + trafficoSmistamentoIT + ".png",
                        HasDetail = false,
                        Temperature = temperatureItaArea,
                        TemperatureLabel = (TrafficoTemperaturaLabel != null ? TrafficoTemperaturaLabel.Value : "Temperatura") + ": " + temperatureItaArea.ToString("0.0") + "°",
                        HasWebcam = true,
                        WebcamBorder = "camit",
                        IsArea = true,
                        FlashShow = false,
                        IsDarkMode = Globals.IsDarkMode
                    };
                    if (isCommerciale)
                    {
                        customPins.Add(pinDirezioneAreaRegolazioneItalia);
                        TunnelMap.Pins.Add(pinDirezioneAreaRegolazioneItalia);
                    }
                }
            }
            #endregion

            // Assigned after every add, so the map gets the complete list; the same list object is
            // assigned on each call.
            TunnelMap.CustomPins = customPins;

            centerMap();
        }

        /// <summary>
        /// Commercial users get a 35 km radius around one center and others 15 km around another;
        /// the center button calls this too.
        /// </summary>
        void centerMap()
        {
            if (isCommerciale)
                TunnelMap.MoveToRegion(MapSpan.FromCenterAndRadius(new Position(45.849898, 6.994306), Distance.FromKilometers(35)));
            else
                TunnelMap.MoveToRegion(MapSpan.FromCenterAndRadius(new Position(45.846513, 6.921494), Distance.FromKilometers(15)));
        }

        #region Status refresh
        /// <summary>
        /// Clears first because addPins only appends, and re-runs checkUser because the login may
        /// have changed while the page was hidden.
        /// </summary>
        void UpdateData()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                customPins.Clear();
                TunnelMap.Pins.Clear();
                checkUser();
                LoadData();
            });
        }
        /// <summary>
        /// Sets isCommerciale only when a logged-in user's profile is found. If the user is not
        /// logged in, or the profile id matches nothing, it stays false.
        /// </summary>
        private void checkUser()
        {
            // A user who logged out, or has no commercial profile, sees the map as a private one.
            isCommerciale = false;
            // The cast throws if the stored value is not a bool; && keeps it from running when the
            // key is missing.
            if (Application.Current.Properties.ContainsKey("IsLoggedIn") && (bool)Application.Current.Properties["IsLoggedIn"])
            {
                if (Application.Current.Properties.ContainsKey("User"))
                {
                    u = js.Deserialize<User>((string)Application.Current.Properties["User"]);
                    if (u != null && Globals.Settings.profiles != null && Globals.Settings.profiles.Count > 0)
                    {
                        // The profile is matched by id, and its slug is compared case-sensitively
                        // with "COMMERCIALE".
                        Profile p = Globals.Settings.profiles.Find(pr => pr.id == u.Profile);
                        if (p != null)
                        {
                            if (p.slug == "COMMERCIALE")
                            {
                                isCommerciale = true;
                            }
                            else
                            {
                                isCommerciale = false;
                            }
                        }
                    }
                }
            }
        }
        #endregion

        #region Location Services
        /// <summary>
        /// Uses only the last known location, with no fresh fix, and any exception makes it return
        /// false.
        /// </summary>
        async Task<bool> detectUserPosition()
        {
            try
            {
                var location = await Geolocation.GetLastKnownLocationAsync();

                if (location != null)
                {
                    // The user's position is shown only once some location is known.
                    TunnelMap.IsShowingUser = true;
                    Console.WriteLine($"Latitude: {location.Latitude}, Longitude: {location.Longitude}, Altitude: {location.Altitude}");
                    return true;
                }
            }
            catch (FeatureNotSupportedException)
            {
            }
            catch (FeatureNotEnabledException)
            {
            }
            catch (PermissionException)
            {
            }
            catch (Exception)
            {
                // Unable to get location
            }

            return false;
        }
        #endregion

        #region News Method

        /// <summary>
        /// Runs on the timer's thread each tick and alternates legs. The first tick scrolls right
        /// to the label's end plus 20, the next back to its start minus 20, the same 20 as the
        /// scroll view's horizontal padding. If the position lookup throws, nextPoint stays at (0,
        /// 0) and the leg scrolls to the start.
        /// </summary>
        private void scrollNews(Object sender, ElapsedEventArgs e)
        {

            Point nextPoint = new Point();
            if (newsScrollViewIsLeft)
            {
                newsScrollViewIsLeft = false;
                try
                {
                    nextPoint = newsScrollView.GetScrollPositionForElement(newsLabel, ScrollToPosition.End);
                    nextPoint.X += 20;
                }
                catch
                {

                }
            }
            else
            {
                newsScrollViewIsLeft = true;
                try
                {
                    nextPoint = newsScrollView.GetScrollPositionForElement(newsLabel, ScrollToPosition.Start);
                    nextPoint.X -= 20;
                }
                catch
                {

                }
            }
            try
            {
                // Each animation step jumps with ScrollToAsync(..., false) without awaiting it;
                // the animation supplies the motion from the current ScrollX.
                Animation animation = new Animation(x => newsScrollView.ScrollToAsync(x, 0, false),
                newsScrollView.ScrollX, nextPoint.X);

                // Commit steps every 16 ms and uses newsAutoScrollMilliseconds as its length in
                // milliseconds. The name "ScrollNews" means a new commit replaces any running one
                // with that name on this page.
                animation.Commit(this,
                      "ScrollNews",
                      16, newsAutoScrollMilliseconds,
                      Easing.Linear, (v, c) =>
                      {
                          // Read when the leg finishes, before the next tick can flip it, so true
                          // here means a back-to-start leg has just ended. With 3 items, the label
                          // moves to item 1 after tick 2, to item 2 after tick 4 and back to item
                          // 0 after tick 6, so each item stays for two ticks.
                          if (newsScrollViewIsLeft)
                          {
                              newsIndex++;


                              if (newsIndex >= Globals.Settings.map.evt.evenementTrafic.evenement.Count)
                              {
                                  newsIndex = 0;
                              }
                              // The text and ClassId are changed together, so a tap opens the item
                              // currently on screen.
                              Device.BeginInvokeOnMainThread(() =>
                              {
                                  string line = "";
                                  if (Globals.Settings.map.evt.evenementTrafic.evenement[newsIndex].synthese != null)
                                  {
                                      line = Globals.Settings.map.evt.evenementTrafic.evenement[newsIndex].synthese.ligneString;
                                  }

                                  newsLabel.Text = Globals.Settings.map.evt.evenementTrafic.evenement[newsIndex].idLocalisant.ToUpper() + ": " + line;
                                  newsLabel.ClassId = newsIndex.ToString();
                              });
                          }
                      });
            }
            catch
            {

            }
        }

        /// <summary>
        /// Gives the single alerts text the same two-leg back-and-forth motion as scrollNews, with
        /// nothing to do when a leg ends.
        /// </summary>
        private void scrollAlert(Object sender, ElapsedEventArgs e)
        {
            Point nextPoint = new Point();
            if (alertScrollViewIsLeft)
            {
                alertScrollViewIsLeft = false;
                try
                {
                    nextPoint = alertsScrollView.GetScrollPositionForElement(alertsLabel, ScrollToPosition.End);
                    nextPoint.X += 20;
                }
                catch
                {

                }
            }
            else
            {
                alertScrollViewIsLeft = true;
                try
                {
                    nextPoint = alertsScrollView.GetScrollPositionForElement(alertsLabel, ScrollToPosition.Start);
                    nextPoint.X -= 20;
                }
                catch
                {

                }
            }
            try
            {
                Animation animation = new Animation(x => alertsScrollView.ScrollToAsync(x, 0, false),
                alertsScrollView.ScrollX, nextPoint.X);

                animation.Commit(this,
                      "ScrollAlert",
                      16, alertAutoScrollMilliseconds,
                      Easing.Linear, (v, c) =>
                      { });
            }
            catch
            {

            }
        }

        #endregion

        #region LEGEND

        /// <summary>
        /// Places four transparent 58×54 grids around the layout center, scaled from a 414×896
        /// reference size. It then fills one pair with a car or closed bubble for each side, the
        /// Tur pair for other users or the Comm pair for commercial ones, and starts the 3 s hide
        /// timer.
        /// </summary>
        private void showLegend()
        {
            double d = DeviceDisplay.MainDisplayInfo.Density;
            double dW = DeviceDisplay.MainDisplayInfo.Width;
            double dH = DeviceDisplay.MainDisplayInfo.Height;
            // Pixels divided by density give device-independent units; a 1080×2340 px screen at
            // density 2.625 gives W ≈ 411.4 and H ≈ 891.4.
            double W = dW / d;
            double H = dH / d;
            // Each offset keeps its share of the reference size: on that screen, xItaTur = 411.4 ×
            // 7 / 414 ≈ 6.96 and yItaTur = 891.4 × 57 / 896 ≈ 56.7.
            double xItaTur = ((W * 7) / 414);
            double yItaTur = ((H * 57) / 896);
            double xFraTur = ((W * 93) / 414);
            double yFraTur = ((H * 184) / 896);
            BubbleItaTur = new Grid
            {
                BackgroundColor = Xamarin.Forms.Color.Transparent,
                HeightRequest = 54,
                WidthRequest = 58,
                IsVisible = false
            };
            // The offsets are measured from the layout's center, and the constraints are evaluated
            // at layout time, so the bubbles follow the layout's size.
            relLayout.Children.Add(BubbleItaTur,
                            Constraint.RelativeToParent(parent => parent.Width / 2 + xItaTur),
                            Constraint.RelativeToParent(parent => parent.Height / 2 - yItaTur));
            BubbleFraTur = new Grid
            {
                BackgroundColor = Xamarin.Forms.Color.Transparent,
                HeightRequest = 54,
                WidthRequest = 58,
                IsVisible = false
            };
            relLayout.Children.Add(BubbleFraTur,
                            Constraint.RelativeToParent(parent => parent.Width / 2 - xFraTur),
                            Constraint.RelativeToParent(parent => parent.Height / 2 - yFraTur));


            double xItaComm = ((W * 48) / 414);
            double yItaComm = ((H * 79) / 896);

            double xFraComm = ((W * 88) / 414);
            double yFraComm = ((H * 134) / 896);
            BubbleItaComm = new Grid
            {
                BackgroundColor = Xamarin.Forms.Color.Transparent,
                HeightRequest = 54,
                WidthRequest = 58,
                IsVisible = false
            };
            relLayout.Children.Add(BubbleItaComm,
                            Constraint.RelativeToParent(parent => parent.Width / 2 - xItaComm),
                            Constraint.RelativeToParent(parent => parent.Height / 2 - yItaComm));
            BubbleFraComm = new Grid
            {
                BackgroundColor = Xamarin.Forms.Color.Transparent,
                HeightRequest = 54,
                WidthRequest = 58,
                IsVisible = false
            };
            relLayout.Children.Add(BubbleFraComm,
                            Constraint.RelativeToParent(parent => parent.Width / 2 - xFraComm),
                            Constraint.RelativeToParent(parent => parent.Height / 2 - yFraComm));

            // Without sections, the bubbles stay hidden and no hide timer starts.
            if (Globals.Settings.map.etat.troncon != null && Globals.Settings.map.etat.troncon.Count > 0)
            {
                Tratto trattoFra = Globals.Settings.map.etat.troncon.FirstOrDefault(e => e.tratto == "fra");
                if (trattoFra != null)
                {
                    if (trattoFra.stato)
                    {
                        // The image follows the toll colour, for example "bubble_car_yellow.png",
                        // or is "bubble_closed.png" for a closed side.
                        if (isCommerciale)
                        {
                            BubbleFraComm.IsVisible = true;
                            BubbleFraComm.Children.Add(new Image { Source = "bubble_car_" + trafficoCaselloFR + ".png" });
                        }
                        else
                        {
                            BubbleFraTur.IsVisible = true;
                            BubbleFraTur.Children.Add(new Image { Source = "bubble_car_" + trafficoCaselloFR + ".png" });
                        }

                    }
                    else
                    {

                        if (isCommerciale)
                        {
                            BubbleFraComm.IsVisible = true;
                            BubbleFraComm.Children.Add(new Image { Source = "bubble_closed.png" });
                        }
                        else
                        {
                            BubbleFraTur.IsVisible = true;
                            BubbleFraTur.Children.Add(new Image { Source = "bubble_closed.png" });
                        }
                    }
                }
                Tratto trattoIta = Globals.Settings.map.etat.troncon.FirstOrDefault(e => e.tratto == "ita");
                if (trattoIta != null)
                {
                    if (trattoIta.stato)
                    {
                        if (isCommerciale)
                        {
                            BubbleItaComm.IsVisible = true;
                            BubbleItaComm.Children.Add(new Image { Source = "bubble_car_" + trafficoCaselloIT + ".png" });
                        }
                        else
                        {
                            BubbleItaTur.IsVisible = true;
                            BubbleItaTur.Children.Add(new Image { Source = "bubble_car_" + trafficoCaselloIT + ".png" });
                        }

                    }
                    else
                    {
                        if (isCommerciale)
                        {
                            BubbleItaComm.IsVisible = true;
                            BubbleItaComm.Children.Add(new Image { Source = "bubble_closed.png" });
                        }
                        else
                        {
                            BubbleItaTur.IsVisible = true;
                            BubbleItaTur.Children.Add(new Image { Source = "bubble_closed.png" });
                        }
                    }
                }

                // Timer here is System.Timers.Timer. It repeats by default, so hideLegend stops it
                // on its first tick.
                Timer _t = new Timer(3000);
                _t.Elapsed += hideLegend;
                _t.Enabled = true;
                _timerLegend = _t;
            }
        }

        /// <summary>
        /// Fades one pair over 600 ms, taking opacity from 1 to 0 while lifting it 10 units, then
        /// hides both grids. A pair is faded only when both of its bubbles are visible.
        /// </summary>
        private void hideLegend(Object sender, ElapsedEventArgs e)
        {
            // Stopping the timer first makes the repeating timer fire this handler only once.
            if (_timerLegend != null)
            {
                _timerLegend.Stop();
                _timerLegend.Dispose();
                _timerLegend = null;
            }
            Animation anim = new Animation();
            Device.BeginInvokeOnMainThread(() =>
            {
                if (BubbleItaComm.IsVisible && BubbleFraComm.IsVisible)
                {
                    // Both children span the whole 0 to 1 range, so the fade and the lift run
                    // together.
                    anim.Add(0, 1, new Animation(o =>
                    {
                        BubbleItaComm.Opacity = o;
                        BubbleFraComm.Opacity = o;
                    }, 1, 0, Easing.SinInOut, () =>
                    {
                        BubbleItaComm.IsVisible = false;
                        BubbleFraComm.IsVisible = false;
                    }));
                    anim.Add(0, 1, new Animation(t =>
                    {
                        BubbleItaComm.TranslationY = t;
                        BubbleFraComm.TranslationY = t;
                    }, 0, -10, Easing.SinInOut));
                }
                else if (BubbleItaTur.IsVisible && BubbleFraTur.IsVisible)
                {
                    anim.Add(0, 1, new Animation(o =>
                    {
                        BubbleItaTur.Opacity = o;
                        BubbleFraTur.Opacity = o;
                    }, 1, 0, Easing.SinInOut, () =>
                    {
                        BubbleItaTur.IsVisible = false;
                        BubbleFraTur.IsVisible = false;
                    }));
                    anim.Add(0, 1, new Animation(t =>
                    {
                        BubbleItaTur.TranslationY = t;
                        BubbleFraTur.TranslationY = t;
                    }, 0, -10, Easing.SinInOut));
                }
            });
            anim.Commit(this, "HideBubbles", 16, 600, null);
        }

        #endregion

        /// <summary>
        /// As async void, it is not awaited by its callers. Only visible tickers jump back to 0,
        /// without animation.
        /// </summary>
        private async void resetScrolls()
        {
            if (alertsScrollView.IsVisible)
            {
                await alertsScrollView.ScrollToAsync(0, 0, false);
            }

            if (newsScrollView.IsVisible)
            {
                await newsScrollView.ScrollToAsync(0, 0, false);
            }
        }

        #endregion

        /// <summary>
        /// Toggles the banner between peeking and open. Its X is the full layout width, so a left
        /// margin of -64 leaves the 64-unit icon column in view, and -306 brings in the whole
        /// 286-unit frame plus 20 units of gap. The top margins, -124 on Android and -114
        /// elsewhere, match the ones set in InitializeComponent.
        /// </summary>
        private void setPopupBannerHp()
        {
            if (popupBannerOpen)
            {
                popupBannerOpen = false;
                if (Xamarin.Forms.Device.RuntimePlatform == "Android")
                    frPopup.Margin = new Thickness(-64, -124, 0, 0);
                else
                    frPopup.Margin = new Thickness(-64, -114, 0, 0);
            }
            else
            {
                popupBannerOpen = true;
                if (Xamarin.Forms.Device.RuntimePlatform == "Android")
                    frPopup.Margin = new Thickness(-306, -124, 0, 0);
                else
                    frPopup.Margin = new Thickness(-306, -114, 0, 0);
            }
        }

        /// <summary>
        /// Reads temps as one hour digit at index 1 and two minute digits at index 3, as in
        /// "01:15". Up to 0:30 gives green, 0:31 to 1:00 yellow, 1:01 to 2:00 red, and anything
        /// longer black; "01:15" gives h 1 and m 15, so red. A string too short or not numeric at
        /// those positions throws.
        /// </summary>
        string GetColorAttesa(string tempo)
        {
            string retVal = "green";
            
            int h = int.Parse(tempo.Substring(1, 1));
            int m = int.Parse(tempo.Substring(3, 2));

            if ((h == 0 && m <= 30)) retVal = "green";
            else if ((h == 0 && m > 30) || (h == 1 && m == 0)) retVal = "yellow";
            else if ((h == 1 && m > 0) || (h == 2 && m == 0)) retVal = "red";
            else retVal = "black";
            return retVal;
        }

        /// <summary>
        /// Uses the same thresholds as GetColorAttesa but returns pin file names. LoadData sets
        /// both fields from the same value, so the two methods must change together.
        /// </summary>
        string GetColorAttesaPin(string tempo)
        {
            string retVal = "pin_green.png";

            int h = int.Parse(tempo.Substring(1, 1));
            int m = int.Parse(tempo.Substring(3, 2));

            if ((h == 0 && m <= 30)) retVal = "pin_green.png";
            else if ((h == 0 && m > 30) || (h == 1 && m == 0)) retVal = "pin_yellow.png";
            else if ((h == 1 && m > 0) || (h == 2 && m == 0)) retVal = "pin_red.png";
            else retVal = "pin_black.png";
            return retVal;
        }

        /// <summary>
        /// Builds a wait message for each entry in turn and returns the one for the first entry
        /// matching both tipo and lato. If none matches, it returns the message built for the last
        /// entry, or an empty string for an empty list.
        /// </summary>
        string GetMessage(string tipo, string lato)
        {
            string messaggio = "";

            foreach (var waiting in Globals.Settings.map.temps.equipements.equipement)
            {
                int h = int.Parse(waiting.temps.Substring(1, 1));
                int m = int.Parse(waiting.temps.Substring(3, 2));

                // Restarted for each entry, so text from earlier entries does not build up.
                messaggio = (TrafficoTempoAttesaLabel != null ? TrafficoTempoAttesaLabel.Value : "Tempo di attesa stimato") + ": ";
                string tempo_h = "";
                if (h != 0)
                {
                    if (h == 1)
                    {
                        tempo_h = tempo_h + h + (CultureInfo.CurrentCulture.Name == "it-IT" ? " ora" : (CultureInfo.CurrentCulture.Name == "fr-FR" ? " heure" : " hour"));
                    }
                    else
                    {
                        tempo_h = tempo_h + h + (CultureInfo.CurrentCulture.Name == "it-IT" ? " ore" : (CultureInfo.CurrentCulture.Name == "fr-FR" ? " heures" : " hours"));
                    }


                }
                string tempo_m = "";
                if (m != 0)
                {
                    if (m == 1)
                    {
                        tempo_m = tempo_m + m + (CultureInfo.CurrentCulture.Name == "it-IT" ? " minuto" : " minute");
                    }
                    else
                    {
                        tempo_m = tempo_m + m + (CultureInfo.CurrentCulture.Name == "it-IT" ? " minuti" : " minutes");
                    }
                }

                // The joiner is used only when both hours and minutes are present. In it-IT,
                // "01:05" gives "1 ora e 5 minuti", "02:00" gives "2 ore", and "00:00" gives the
                // no-traffic text.
                string e = tempo_h == "" ? "" : " e ";

                if (tempo_h == "" && tempo_m == "")
                {
                    messaggio += TrafficoNoTrafficoLabel != null ? TrafficoNoTrafficoLabel.Value : "nessuno";
                }
                else if (tempo_h == "")
                {
                    messaggio += tempo_m;
                }
                else if (tempo_m == "")
                {
                    messaggio += tempo_h;
                }
                else
                {
                    messaggio += tempo_h + e + tempo_m;
                }

                // Each test reduces to type == tipo and id == lato for one of the four known
                // pairs, so a tipo or lato outside "A"/"P" and "fra"/"ita" never returns early.
                if (waiting.type == "A" && waiting.id == "fra" && waiting.type == tipo && waiting.id == lato)
                {
                    return messaggio;
                }
                if (waiting.type == "P" && waiting.id == "fra" && waiting.type == tipo && waiting.id == lato)
                {
                    return messaggio;
                }
                if (waiting.type == "A" && waiting.id == "ita" && waiting.type == tipo && waiting.id == lato)
                {
                    return messaggio;
                }
                if (waiting.type == "P" && waiting.id == "ita" && waiting.type == tipo && waiting.id == lato)
                {
                    return messaggio;
                }
            }

            return messaggio;
        }

        /// <summary>
        /// The indexer throws when "IsLoggedIn" was never stored, so the key must be set before
        /// this button can be pressed.
        /// </summary>
        async void ProfileClicked(object sender, EventArgs e)
        {
            if ((bool)Application.Current.Properties["IsLoggedIn"])
            {
                await this.Navigation.PushAsync(new ProfilePage());
            }
            else
            {
                await this.Navigation.PushModalAsync(new NavigationPage(new LoginPage()));
            }
        }

        /// <summary>
        /// Logged-in users get the reservation page and others the login page, both as modals
        /// wrapped in a NavigationPage.
        /// </summary>
        async void ReserveClicked(object sender, EventArgs e)
        {
            if ((bool)Application.Current.Properties["IsLoggedIn"])
            {
                await this.Navigation.PushModalAsync(new NavigationPage(new ReservationPage()));
            }
            else
            {
                await this.Navigation.PushModalAsync(new NavigationPage(new LoginPage()));
            }
        }

        void CenterButton_Clicked(object sender, EventArgs e)
        {
            centerMap();
        }

        /// <summary>
        /// When offline, shows the no-connection alert; otherwise the message depends on whether
        /// UpdateSettings reported new settings.
        /// </summary>
        async void ReloadButton_Clicked(object sender, EventArgs e)
        {
            if (Utils.AppIsOnline())
            {
                bool updated = await Utils.UpdateSettings();
                if (updated)
                {
                    await this.DisplayAlert("", AppAggiornataLabel != null ? AppAggiornataLabel.Value : "Aggiornamento riuscito.", "Ok");
                }
                else
                {
                    await this.DisplayAlert("", AppGiaAggiornataLabel != null ? AppGiaAggiornataLabel.Value : "L'app è già aggiornata.", "Ok");
                }
            }
            else
            {
                await this.DisplayAlert(AttenzioneLabel != null ? AttenzioneLabel.Value : "Attenzione", NoConnessioneLabel != null ? NoConnessioneLabel.Value : "Il dispositivo non è connesso ad internet. La richiesta non può essere inoltrata.", "Ok");
            }
        }

        /// <summary>
        /// btn.Id is NewsCustomButton's int, not Element.Id, and must be a valid index into
        /// evenement.
        /// </summary>
        async void NewsButton_Clicked(object sender, EventArgs e)
        {
            NewsCustomButton btn = sender as NewsCustomButton;
            string nome = Globals.Settings.map.evt.evenementTrafic.evenement[btn.Id].idLocalisant.ToUpper() + " - " + Globals.Settings.map.evt.evenementTrafic.evenement[btn.Id].type;
            await this.Navigation.PushAsync(new GenericAlertDetailPage(nome, Globals.Settings.map.evt.evenementTrafic.evenement[btn.Id].synthese.ligneString, false, false));
        }

        /// <summary>
        /// ClassId holds the index set by LoadData or scrollNews; if it fails to parse, TryParse
        /// leaves 0 and the first item opens.
        /// </summary>
        async void NewsLabel_Tapped(object sender, EventArgs e)
        {
            Label lbl = sender as Label;
            int situazione_id = 0;
            int.TryParse(lbl.ClassId, out situazione_id);
            string nome = Globals.Settings.map.evt.evenementTrafic.evenement[situazione_id].idLocalisant.ToUpper() + " - " + Globals.Settings.map.evt.evenementTrafic.evenement[situazione_id].type;
            await this.Navigation.PushAsync(new GenericAlertDetailPage(nome, Globals.Settings.map.evt.evenementTrafic.evenement[situazione_id].synthese.ligneString, false, false));
        }

        /// <summary>
        /// Opens the whole alerts string under the alert title.
        /// </summary>
        async void AlertsLabel_Tapped(object sender, EventArgs e)
        {
            string titolo = TrafficoAlertLabel != null ? TrafficoAlertLabel.Value : "Alert";
            await this.Navigation.PushAsync(new GenericAlertDetailPage(titolo, Globals.Settings.alerts, false, false));
        }

        void PopupBanner_Tapped(object sender, EventArgs e)
        {
            setPopupBannerHp();
        }

        void PopupBanner_Swiped(object sender, SwipedEventArgs e)
        {
            setPopupBannerHp();
        }

        /// <summary>
        /// Opens only when LoadData has built a link from the popup slug.
        /// </summary>
        async void PopupBannerLink_Tapped(object sender, EventArgs e)
        {
            if (!string.IsNullOrEmpty(popupBannerLink))
            {
                await this.Navigation.PushAsync(new WebViewPage("News", popupBannerLink));
            }
        }

        /// <summary>
        /// View fields, all created in InitializeComponent.
        /// </summary>
        private RelativeLayout relLayout;
        private CustomMap TunnelMap;
        private CustomLabelFontSize lastUpdateLabel, alertsLabel, newsLabel;
        private ScrollView alertsScrollView, newsScrollView;
        private CustomButtonFontSize ReloadButton, PlanButton, CenterButton;
        private Frame frPopup;
        private Label lbPopupBanner;

        /// <summary>
        /// Shared by the alert ticker and the banner's icon column.
        /// </summary>
        private static readonly Color AlertRed = Color.FromHex("#E63A46");

        private static T GetResource<T>(string key)
        {
            // Throws if the key is missing from the application resources. OnPlatform values
            // (the fonts) give the value for the running platform.
            return Application.Current.Resources[key] is OnPlatform<T> op ? (T)op : (T)Application.Current.Resources[key];
        }

        /// <summary>
        /// The OnPlatform is converted to a Thickness on return, so the caller gets the value for
        /// the running platform and not the OnPlatform itself.
        /// </summary>
        private static Thickness PlatformMargin(Thickness iOS, Thickness android)
        {
            var margin = new OnPlatform<Thickness>();
            margin.Platforms.Add(new On { Platform = new List<string> { Device.iOS }, Value = iOS });
            margin.Platforms.Add(new On { Platform = new List<string> { Device.Android }, Value = android });
            return margin;
        }

        /// <summary>
        /// Builds the page in code: a title logo, a profile toolbar item, then one RelativeLayout
        /// whose children draw in the order added. The map lies at the bottom, the update bar and
        /// the tickers sit over it at y 0 and 33, the three buttons at 90% of the height, and the
        /// banner on top. The legend bubbles are added later by showLegend, so they come after all
        /// of these. GetResource throws if "IconFont", "PrimaryColor", "HKBold" or "HKRegular" is
        /// missing from the application resources.
        /// </summary>
        private void InitializeComponent()
        {
            // Title view with the logo
            var titleView = new OnPlatform<View>
            {
                iOS = new Image
                {
                    Source = ImageSource.FromFile("logo_topbar.png"),
                    Margin = new Thickness(0, 5, 0, 5)
                },
                Android = new Image
                {
                    Source = ImageSource.FromFile("logo_topbar.png"),
                    Margin = new Thickness(-25, 5, 0, 5)
                }
            };
            NavigationPage.SetTitleView(this, titleView);

            // Profile toolbar item
            var profileItem = new ToolbarItem { Text = "Profile" };
            profileItem.Clicked += ProfileClicked;
            profileItem.IconImageSource = new FontImageSource
            {
                Glyph = "\uE804",
                FontFamily = GetResource<string>("IconFont"),
                Size = 24,
                Color = GetResource<Color>("PrimaryColor")
            };
            ToolbarItems.Add(profileItem);

            relLayout = new RelativeLayout();

            // Map
            TunnelMap = new CustomMap { MapType = MapType.Street };
            RelativeLayout.SetWidthConstraint(TunnelMap, Constraint.RelativeToParent(parent => parent.Width * 1 + 0));
            RelativeLayout.SetHeightConstraint(TunnelMap, Constraint.RelativeToParent(parent => parent.Height * 1 + 0));
            ((ICollection<View>)relLayout.Children).Add(TunnelMap);

            // Last update bar
            lastUpdateLabel = new CustomLabelFontSize
            {
                HeightRequest = 33,
                FontFamily = GetResource<string>("HKBold"),
                FontSize = 12,
                BackgroundColor = GetResource<Color>("PrimaryColor"),
                TextColor = Color.White,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center
            };
            RelativeLayout.SetWidthConstraint(lastUpdateLabel, Constraint.RelativeToParent(parent => parent.Width * 1 + 0));
            ((ICollection<View>)relLayout.Children).Add(lastUpdateLabel);

            // Alerts ticker
            alertsScrollView = new ScrollView
            {
                BackgroundColor = AlertRed,
                IsVisible = false,
                HeightRequest = 33,
                Orientation = ScrollOrientation.Horizontal,
                Padding = new Thickness(20, 0),
                HorizontalScrollBarVisibility = ScrollBarVisibility.Never
            };
            RelativeLayout.SetWidthConstraint(alertsScrollView, Constraint.RelativeToParent(parent => parent.Width * 1 + 0));
            RelativeLayout.SetYConstraint(alertsScrollView, Constraint.RelativeToParent(parent => parent.Height * 0 + 33));

            alertsLabel = new CustomLabelFontSize
            {
                FontFamily = GetResource<string>("HKBold"),
                FontSize = 12,
                TextColor = Color.White,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.FillAndExpand,
                LineBreakMode = LineBreakMode.NoWrap
            };
            var alertsTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            alertsTap.Tapped += AlertsLabel_Tapped;
            alertsLabel.GestureRecognizers.Add(alertsTap);
            alertsScrollView.Content = alertsLabel;
            ((ICollection<View>)relLayout.Children).Add(alertsScrollView);

            // News ticker
            newsScrollView = new ScrollView
            {
                BackgroundColor = Color.White,
                IsVisible = false,
                HeightRequest = 33,
                Orientation = ScrollOrientation.Horizontal,
                Padding = new Thickness(20, 0),
                HorizontalScrollBarVisibility = ScrollBarVisibility.Never
            };
            RelativeLayout.SetWidthConstraint(newsScrollView, Constraint.RelativeToParent(parent => parent.Width * 1 + 0));
            RelativeLayout.SetYConstraint(newsScrollView, Constraint.RelativeToParent(parent => parent.Height * 0 + 33));

            newsLabel = new CustomLabelFontSize
            {
                FontFamily = GetResource<string>("HKBold"),
                FontSize = 12,
                TextColor = GetResource<Color>("PrimaryColor"),
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.FillAndExpand,
                LineBreakMode = LineBreakMode.NoWrap
            };
            var newsTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            newsTap.Tapped += NewsLabel_Tapped;
            newsLabel.GestureRecognizers.Add(newsTap);
            newsScrollView.Content = newsLabel;
            ((ICollection<View>)relLayout.Children).Add(newsScrollView);

            // Reload button
            ReloadButton = new CustomButtonFontSize
            {
                BackgroundColor = Color.White,
                TextColor = Color.White,
                CornerRadius = 22,
                HeightRequest = 44,
                WidthRequest = 44,
                ImageSource = ImageSource.FromFile("reload_blue.png"),
                Margin = PlatformMargin(new Thickness(-20, 0, 0, 0), new Thickness(-20, -10, 0, 0))
            };
            ReloadButton.Clicked += ReloadButton_Clicked;
            RelativeLayout.SetYConstraint(ReloadButton, Constraint.RelativeToParent(parent => parent.Height * 0.9));
            RelativeLayout.SetXConstraint(ReloadButton, Constraint.RelativeToParent(parent => parent.Width * 0.1));
            ((ICollection<View>)relLayout.Children).Add(ReloadButton);

            // Plan button
            PlanButton = new CustomButtonFontSize
            {
                BackgroundColor = GetResource<Color>("PrimaryColor"),
                TextColor = Color.White,
                CornerRadius = 22,
                FontSize = 18,
                HeightRequest = 44,
                FontFamily = GetResource<string>("HKBold"),
                Text = "Pianifica",
                Margin = PlatformMargin(new Thickness(80, 0, 80, 0), new Thickness(80, -10, 80, 0))
            };
            PlanButton.Clicked += ReserveClicked;
            RelativeLayout.SetWidthConstraint(PlanButton, Constraint.RelativeToParent(parent => parent.Width * 1 + 0));
            RelativeLayout.SetYConstraint(PlanButton, Constraint.RelativeToParent(parent => parent.Height * 0.9));
            ((ICollection<View>)relLayout.Children).Add(PlanButton);

            // Center button
            CenterButton = new CustomButtonFontSize
            {
                BackgroundColor = GetResource<Color>("PrimaryColor"),
                TextColor = Color.White,
                CornerRadius = 22,
                HeightRequest = 44,
                WidthRequest = 44,
                FontFamily = GetResource<string>("IconFont"),
                FontSize = 20,
                Text = "\uE811",
                Margin = PlatformMargin(new Thickness(-60, 0, 0, 0), new Thickness(-60, -10, 0, 0))
            };
            CenterButton.Clicked += CenterButton_Clicked;
            RelativeLayout.SetYConstraint(CenterButton, Constraint.RelativeToParent(parent => parent.Height * 0.9));
            RelativeLayout.SetXConstraint(CenterButton, Constraint.RelativeToParent(parent => parent.Width * 1));
            ((ICollection<View>)relLayout.Children).Add(CenterButton);

            // Popup banner
            frPopup = new Frame
            {
                BackgroundColor = Color.White,
                WidthRequest = 286,
                HeightRequest = 88,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HasShadow = false,
                CornerRadius = 22,
                IsClippedToBounds = true,
                Padding = new Thickness(0),
                IsVisible = false,
                Margin = PlatformMargin(new Thickness(-64, -114, 0, 0), new Thickness(-64, -124, 0, 0))
            };
            RelativeLayout.SetXConstraint(frPopup, Constraint.RelativeToParent(parent => parent.Width * 1));
            RelativeLayout.SetYConstraint(frPopup, Constraint.RelativeToParent(parent => parent.Height * 0.9));
            var popupSwipe = new SwipeGestureRecognizer { Direction = SwipeDirection.Left | SwipeDirection.Right };
            popupSwipe.Swiped += PopupBanner_Swiped;
            frPopup.GestureRecognizers.Add(popupSwipe);

            var popupGrid = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                ColumnSpacing = 0,
                RowSpacing = 0
            };
            popupGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(64) });
            popupGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            var iconStack = new StackLayout
            {
                BackgroundColor = AlertRed,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            Grid.SetColumn(iconStack, 0);
            var iconTap = new TapGestureRecognizer();
            iconTap.Tapped += PopupBanner_Tapped;
            iconStack.GestureRecognizers.Add(iconTap);
            var iconSwipe = new SwipeGestureRecognizer { Direction = SwipeDirection.Left | SwipeDirection.Right };
            iconSwipe.Swiped += PopupBanner_Swiped;
            iconStack.GestureRecognizers.Add(iconSwipe);

            var iconInnerStack = new StackLayout
            {
                Spacing = 0,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            var iconFrame = new Frame
            {
                HasShadow = false,
                BorderColor = Color.White,
                BackgroundColor = Color.Transparent,
                WidthRequest = 33,
                HeightRequest = 33,
                CornerRadius = 16.5f,
                Padding = new Thickness(0),
                Content = new Label
                {
                    Text = "!",
                    TextColor = Color.White,
                    BackgroundColor = Color.Transparent,
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalTextAlignment = TextAlignment.Center
                }
            };
            iconInnerStack.Children.Add(iconFrame);
            iconStack.Children.Add(iconInnerStack);
            popupGrid.Children.Add(iconStack);

            var textStack = new StackLayout { BackgroundColor = Color.Transparent };
            Grid.SetColumn(textStack, 1);
            var linkTap = new TapGestureRecognizer();
            linkTap.Tapped += PopupBannerLink_Tapped;
            textStack.GestureRecognizers.Add(linkTap);

            lbPopupBanner = new Label
            {
                Text = "Lorem ipsum",
                FontFamily = GetResource<string>("HKRegular"),
                FontSize = 12,
                TextColor = Color.Black,
                Padding = new Thickness(10),
                LineBreakMode = LineBreakMode.TailTruncation,
                MaxLines = 4
            };
            textStack.Children.Add(lbPopupBanner);
            popupGrid.Children.Add(textStack);

            frPopup.Content = popupGrid;
            ((ICollection<View>)relLayout.Children).Add(frPopup);

            Content = relLayout;
        }
    }

    /// <summary>
    /// A Button whose int Id hides the inherited Guid Id; NewsButton_Clicked reads it as an index
    /// into evenement.
    /// </summary>
    public class NewsCustomButton : Button
    {
        public int Id { get; set; }
    }
}
