/*
 * Shows a journey's direction, dates, vehicle icon, price and per-day time bands, and saves or
 * deletes it through ApiCalls. The constructor reads the user from the JSON stored in application
 * properties and builds the band rows into Bands; both handlers send the journey, that user and
 * the current culture name, then show the reply's description.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using BriteDex.Classes;
using BriteDex.Controls;
using BriteDex.Models;
using Nancy.Json;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BriteDex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ReservationCompletePage : ContentPage
    {
        readonly Journey journey;
        readonly User u;
        /// <summary>
        /// Read once when the page is built; if Settings or labels is null, or no entry matches,
        /// alerts fall back to Attenzione.
        /// </summary>
        readonly Labels AttenzioneLabel = Globals.Settings?.labels?.Find(l => l.Key == "Attenzione");

        /// <summary>
        /// A planned journey (isSaved false) can be saved; a saved one (from SavedTripsPage, null if
        /// its detail could not be fetched) can be deleted.
        /// </summary>
        public ReservationCompletePage(Journey journey, bool isSaved)
        {
            InitializeComponent();
            this.journey = journey;
            if (Application.Current.Properties.ContainsKey("User"))
            {
                // Without a stored User, u stays null and is passed as null to both API calls.
                u = new JavaScriptSerializer().Deserialize<User>((string)Application.Current.Properties["User"]);
            }
            SaveButton.IsVisible = !isSaved && journey != null;
            DeleteButton.IsVisible = isSaved && journey != null;
            // A null journey hides both buttons and leaves every label and the band list empty.
            if (journey == null)
            {
                return;
            }

            // For example, ITA_FRA is shown as ITA - FRA.
            Direction.Text = journey.direzione?.Replace("_", " - ");
            // With ritorno null or empty only andata is shown; otherwise both, joined by a slash.
            Dates.Text = string.IsNullOrEmpty(journey.ritorno) ? journey.andata : journey.andata + " / " + journey.ritorno;
            // Globals.Settings must be set here; a missing vehicle list, match or icon just leaves
            // the icon empty.
            var vehicle = Globals.Settings.vehicles?.Find(m => m.id == journey.idVehicle);
            if (vehicle != null && !string.IsNullOrEmpty(vehicle.icon))
            {
                VehicleIcon.Source = Utils.CacheImage(vehicle.icon);
            }
            Price.Text = "€ " + journey.prezzo;

            // One group per day, then one row per time band with the forecast's colour.
            foreach (List<JourneyHour> day in journey.fasce ?? new List<List<JourneyHour>>())
            {
                // Each inner list needs at least one band, since the day heading reads day[0].
                Bands.Children.Add(new CustomLabelFontSize { Text = $"{day[0].nome} {day[0].giorno}/{day[0].mese}/{day[0].anno}", Margin = new Thickness(0, 10, 0, 0) });
                foreach (JourneyHour h in day)
                {
                    Color color = TrafficInfoPage.GetColorFromLetter(h.codice);
                    // A white band gets a black border so the swatch stays visible; other colours
                    // get a transparent one.
                    Bands.Children.Add(new StackLayout
                    {
                        Orientation = StackOrientation.Horizontal,
                        Children =
                        {
                            new Frame { CornerRadius = 6f, HasShadow = false, WidthRequest = 18, HeightRequest = 18, Padding = 0, BackgroundColor = color, BorderColor = color == Color.White ? Color.Black : Color.Transparent },
                            new CustomLabelFontSize { Text = string.IsNullOrEmpty(h.note) ? h.fascia : h.fascia + " " + h.note, FontSize = 15 }
                        }
                    });
                }
            }
        }

        async void InfoClicked(object sender, EventArgs e)
        {
            await PopupNavigation.Instance.PushAsync(new ReservationInfoPopup(), true);
        }

        async void SaveClicked(object sender, EventArgs e)
        {
            // Disabled through the request and the alert, so repeated taps cannot send the same
            // save twice.
            SaveButton.IsEnabled = false;
            Message m = await ApiCalls.InsertJourney(journey, u, CultureInfo.CurrentCulture.Name);
            // A failed reply is titled Attenzione or its label; a successful one shows no title.
            await DisplayAlert(m.status ? null : AttenzioneLabel?.Value ?? "Attenzione", m.description, "Ok");
            if (m.status)
            {
                // ReservationPage closes its modal on this message.
                MessagingCenter.Send<App, string>(Application.Current as App, "CloseReservationPage", "");
            }
            SaveButton.IsEnabled = true;
        }

        async void DeleteClicked(object sender, EventArgs e)
        {
            DeleteButton.IsEnabled = false;
            // Same flow as SaveClicked, except that success pops this page rather than sending a
            // message.
            Message m = await ApiCalls.DeleteJourney(journey, u, CultureInfo.CurrentCulture.Name);
            await DisplayAlert(m.status ? null : AttenzioneLabel?.Value ?? "Attenzione", m.description, "Ok");
            if (m.status)
            {
                // SavedTripsPage reloads its list when it appears again.
                await Navigation.PopAsync();
            }
            DeleteButton.IsEnabled = true;
        }

        void CloseView_Tapped(object sender, EventArgs e)
        {
            MessagingCenter.Send<App, string>(Application.Current as App, "ReloadViews", "");
        }
    }
}
