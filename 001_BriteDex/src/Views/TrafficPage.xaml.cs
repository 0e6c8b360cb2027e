using System;
using System.Collections.Generic;
using Nancy.Json;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using BriteDex.Classes;
using BriteDex.Controls;
using BriteDex.Models;
using BriteDex.Resources;
using System.Net.Http;
using Xamarin.Forms.Maps;
using static Xamarin.Essentials.Permissions;
using System.Globalization;
using System.Timers;

namespace BriteDex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TrafficPage : ContentPage
    {
        /// <summary>
        /// Built by checkUser(); this part of the page does not read it.
        /// </summary>
        private User u;

        JavaScriptSerializer js = new JavaScriptSerializer();

        /// <summary>
        /// Declared here, but nothing in this part reads or assigns these weather models.
        /// </summary>
        Models.Weather wItaArea, wFraArea;

        /// <summary>
        /// Colour names and pin images start green, so a side with no matching equipement entry
        /// keeps the green pin.
        /// </summary>
        private string trafficoCaselloIT = "green";
        private string trafficoCaselloITPin = "pin_green.png";
        private string trafficoCaselloFR = "green";
        private string trafficoCaselloFRPin = "pin_green.png";

        private string trafficoSmistamentoIT = "green";
        private string trafficoSmistamentoITPin = "pin_green.png";
        private string trafficoSmistamentoFR = "green";
        private string trafficoSmistamentoFRPin = "pin_green.png";

        private bool isCommerciale;
        private Grid BubbleFraTur, BubbleItaTur, BubbleFraComm, BubbleItaComm;
        private bool itaClosed;

        private bool newsScrollViewIsLeft = true;
        /// <summary>
        /// Used as milliseconds despite the name: 4000 plus the 1000 added when the timer is
        /// created gives a 5000 ms tick.
        /// </summary>
        private uint newsAutoScrollSeconds = 4000;
        private bool alertScrollViewIsLeft = true;
        private uint alertAutoScrollSeconds = 4000;
        private int newsIndex;

        private List<CustomPin> customPins = new List<CustomPin>();

        /// <summary>
        /// isFirstTime lets OnAppearing skip its first call, since the constructor has already
        /// loaded the data and shown the legend.
        /// </summary>
        private bool popupBannerOpen, isFirstTime = true;
        private string popupBannerLink = "";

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
        /// Ticker timers raise Elapsed on a thread-pool thread, so the handlers must move UI work
        /// onto the main thread.
        /// </summary>
        System.Timers.Timer _timerNews;

        System.Timers.Timer _timerAutoScrollAlert;

        System.Timers.Timer _timerLegend;

        /// <summary>
        /// Labels are resolved before anything that reads them, because showPopups, LoadData and
        /// the button text fall back to built-in Italian text only when a label is null.
        /// </summary>
        public TrafficPage()
        {
            InitializeComponent();

            //Load Custom Labels
            if (Globals.Settings.labels != null && Globals.Settings.labels.Count > 0)
            {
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

            PlanButton.Text = TrafficoPianificaLabel != null ? TrafficoPianificaLabel.Value : "Pianifica";

            // Android only: adds 2 of bottom padding to the plan button text.
            if (Device.RuntimePlatform == Device.Android)
            {
                PlanButton.Padding = new Thickness(0, 0, 0, 2);
            }

            //Show popups at app startup
            showPopups();

            //Check user permissions to get reservation status
            checkUser();

            LoadData();

            // Always true here, because only OnAppearing clears it.
            if (isFirstTime)
            {
                showLegend();
            }

            // Unsubscribing before subscribing keeps a recreated page from registering the same
            // handler twice. Those keyed on Application.Current are matched by that source and
            // key, so this page replaces the handler any earlier instance left there.
            MessagingCenter.Unsubscribe<App, string>(Application.Current, "OpenGenericAlertDetailPage");
            MessagingCenter.Subscribe<App, string>(Application.Current, "OpenGenericAlertDetailPage", (snd, arg) =>
            {
                string detailTitleGenericAlert = "";
                string detailDescGenericAlert = "";

                // The argument is expected as "title|description". With no '|', indexing [1]
                // throws, the catch swallows it, and the description stays empty, so nothing
                // opens.
                try
                {
                    detailTitleGenericAlert = arg.Split('|')[0];
                    detailDescGenericAlert = arg.Split('|')[1];
                }
                catch
                {

                }

                if (!string.IsNullOrEmpty(detailTitleGenericAlert) && !string.IsNullOrEmpty(detailDescGenericAlert))
                {
                    Device.BeginInvokeOnMainThread(() => {
                        Navigation.PushAsync(new GenericAlertDetailPage(detailTitleGenericAlert, detailDescGenericAlert, true, true));
                    });
                }
            });

            MessagingCenter.Unsubscribe<App, string>(Application.Current, "OpenWebcamListPage");
            MessagingCenter.Subscribe<App, string>(Application.Current, "OpenWebcamListPage", (snd, arg) =>
            {
                if (!string.IsNullOrEmpty(arg))
                {
                    // Defaults used when the argument has no '|' or its second part is not
                    // "true"/"false". A border read before the failure is kept.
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

            MessagingCenter.Unsubscribe<App, string>(Application.Current, "ReloadViews");
            MessagingCenter.Subscribe<App, string>(Application.Current, "ReloadViews", async (snd, arg) =>
            {
                // Closes any modal first, then returns to the root page. Failures are ignored so
                // the refresh below still runs.
                Device.BeginInvokeOnMainThread(async () => {

                    try
                    {
                        if (Navigation.ModalStack.Count > 0)
                        {
                            await Navigation.PopModalAsync();
                        }

                        if (Navigation.NavigationStack.Count > 1)
                        {
                            await Navigation.PopToRootAsync();
                        }
                    }
                    catch
                    {

                    }
                });

                // Runs right after the UI work is queued, not after it finishes. refreshView
                // queues its own update on the main thread behind the pops.
                refreshView();
            });

            // Keyed on this page rather than Application.Current, unlike the handlers above.
            MessagingCenter.Unsubscribe<App, bool>(this, "PushLoader");
            MessagingCenter.Subscribe<App, bool>(this, "PushLoader", async (snd, arg) =>
                {
                    try
                    {
                        Device.BeginInvokeOnMainThread(async () => {
                            // Only true pushes the loader. False does nothing here, so closing the
                            // loader is handled somewhere else.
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

            // The first appearance follows the constructor's LoadData, so refreshing again here
            // would repeat the work.
            if (isFirstTime)
            {
                isFirstTime = false;
                return;
            }

            UpdateData();

            // Removes reservation handlers that may still be registered when the page shows again.
            MessagingCenter.Unsubscribe<ReservationPopup, string>(this, "motivePro");
            MessagingCenter.Unsubscribe<App, string>(this, "mezzoVehiclePro");
            
            MessagingCenter.Unsubscribe<ReservationPopup, string>(this, "motive");
            MessagingCenter.Unsubscribe<App, string>(this, "mezzoVehicle");
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            resetScrolls();
        }

        private async void showPopups() {

            // Completes before the calendar check, so any permission prompt from
            // detectUserPosition appears first.
            await detectUserPosition();

            //Popup Calendario Lavori

            if (PopupCalendarioLavoriVisibileLabel != null && PopupCalendarioLavoriVisibileLabel.Value == "true")
            {
                bool needPopup = false;
                // With no "PopupClosure" key at all, needPopup stays false, so the popup never
                // shows until a value exists under that key.
                if (Application.Current.Properties.ContainsKey("PopupClosure"))
                {
                    string dataChiusuraPopup = Application.Current.Properties["PopupClosure"].ToString();

                    if (!string.IsNullOrEmpty(dataChiusuraPopup))
                    {
                        DateTime dateTimeClosed = DateTime.MinValue;

                        try
                        {
                            // If parsing fails, dateTimeClosed stays MinValue, the gap in days is
                            // huge, and the popup shows and a new timestamp is written.
                            dateTimeClosed = DateTime.ParseExact(dataChiusuraPopup, "yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture);
                        }
                        catch
                        {

                        }

                        // Compares local times, so a stored "2024-05-01T09:00:00" lets the popup
                        // show again from 09:00 the next day, 1.0 days later.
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
                        Application.Current.Properties["PopupClosure"] = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture);
                        await Application.Current.SavePropertiesAsync();
                        needPopup = true;
                    }
                }

                if (needPopup)
                {
                    if (await DisplayAlert("", TrafficoPopupCalendarioLavoriLabel != null ? TrafficoPopupCalendarioLavoriLabel.Value : "Vuoi visionare il calendario lavori previsti sul tunnel?", "Ok", AnnullaLabel != null ? AnnullaLabel.Value : "Annulla"))
                    {
                        await Navigation.PushAsync(new WebViewPage(TrafficoTitleCalendarioLavoriLabel != null ? TrafficoTitleCalendarioLavoriLabel.Value : "Calendario lavori", ApiCalls.UrlCalendarioLavori));
                    }
                }
            }
        }

        private void refreshView()
        {
            Device.BeginInvokeOnMainThread(() => {
                UpdateData();
            });
        }

        /// <summary>
        /// Also has to run on reload: it clears tickers, banner and timers first, so data that is
        /// now empty leaves them hidden and stopped.
        /// </summary>
        private void LoadData()
        {
            newsIndex = 0;

            newsScrollView.IsVisible = false;
            alertsScrollView.IsVisible = false;
            frPopup.IsVisible = false;
            popupBannerLink = "";

            // Stopping and disposing the old timers keeps a reload from leaving two timers
            // scrolling the same ticker.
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

            if (Globals.Settings != null)
            {
                // A missing or bad lastUpdate leaves DateTime's default, shown as "01-01-0001
                // 00:00:00".
                DateTime lastDate = new DateTime();
                try
                {
                    lastDate = DateTime.ParseExact(Globals.Settings.map.lastUpdate, "yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture);
                }
                catch
                {

                }
                lastUpdateLabel.Text = (TrafficoAggiornamentoLabel != null ? TrafficoAggiornamentoLabel.Value + " " : "Ultimo aggiornamento ") + lastDate.ToString("dd-MM-yyyy HH:mm:ss");

                // Only null for the list itself is checked. A null map, temps or equipements
                // throws here.
                if (Globals.Settings.map.temps.equipements.equipement != null && Globals.Settings.map.temps.equipements.equipement.Count > 0)
                {
                    // Entries are matched by type and side: "A" sets the sorting area, "P" sets
                    // the toll. If a pair appears twice, the last entry wins.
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

                if (Globals.Settings.alerts != null && !string.IsNullOrEmpty(Globals.Settings.alerts))
                {
                    alertsScrollView.IsVisible = true;

                    alertsLabel.Text = Globals.Settings.alerts;

                    // A 5000 ms interval for the default 4000. AutoReset is left true, so it keeps
                    // firing until LoadData disposes it.
                    System.Timers.Timer aTimer = new System.Timers.Timer(alertAutoScrollSeconds + 1000);
                    aTimer.Elapsed += scrollAlert; //Call scrollAlert() Method when time is finished
                    aTimer.Enabled = true;
                    _timerAutoScrollAlert = aTimer;
                }
                
                if (Globals.Settings.map.evt.evenementTrafic.evenement != null && Globals.Settings.map.evt.evenementTrafic.evenement.Count > 0)
                {
                    newsScrollView.IsVisible = true;

                    // When both tickers show, the news ticker is added to the layout 66 below the
                    // top at full width so it sits below the alerts. The constraint is 0 * height
                    // + 66.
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

                    if (Globals.Settings.map.evt.evenementTrafic.evenement[0].synthese != null)
                    {
                        alertDescription = Globals.Settings.map.evt.evenementTrafic.evenement[0].synthese.ligneString;
                    }

                    // Only the first event is shown at first. idLocalisant must not be null, or
                    // ToUpper throws.
                    newsLabel.Text = Globals.Settings.map.evt.evenementTrafic.evenement[0].idLocalisant.ToUpper() + ": "+ alertDescription;
                    // ClassId is set while newsIndex is still 0, from the reset at the start of
                    // this method, so the ticker starts at index 0.
                    newsLabel.ClassId = newsIndex.ToString();
                    newsIndex = 0;

                    // With one event there is nothing to rotate, so no news timer is created.
                    if (Globals.Settings.map.evt.evenementTrafic.evenement.Count > 1)
                    {
                        //Auto scroll
                        System.Timers.Timer aTimer = new System.Timers.Timer(newsAutoScrollSeconds + 1000);
                        aTimer.Elapsed += scrollNews; //Call scrollNews() Method when time is finished
                        aTimer.Enabled = true;
                        _timerNews = aTimer;
                    }
                }

                if (Globals.Settings.popup != null && !string.IsNullOrEmpty(Globals.Settings.popup.title))
                {
                    frPopup.IsVisible = true;

                    lbPopupBanner.Text = Globals.Settings.popup.title;

                    if (!string.IsNullOrEmpty(Globals.Settings.popup.slug))
                    {
                        // With no slug the link stays empty, as cleared at the top. Otherwise it
                        // is the domain plus the slug plus "?app=1".
                        popupBannerLink = ApiCalls.urldomain + Globals.Settings.popup.slug + "?app=1";
                    }
                }

                // Runs after every colour and pin field above has been set, so the pins use the
                // values just read.
                addPins();
            }
        }
    }
}
