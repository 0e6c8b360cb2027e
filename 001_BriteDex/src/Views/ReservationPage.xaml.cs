/*
 * Builds a modal reservation form in which a signed-in user chooses one-way or return travel,
 * dates, a direction between Italy and France, a reason and a vehicle, then submits them as a
 * Journey. The constructor fills texts from the shared label list with hardcoded fallbacks and
 * reads the user stored as JSON in the application properties. It then preselects a profile and a
 * vehicle and subscribes to MessagingCenter messages through which popups and the vehicle list
 * page report choices. Those handlers, plus the toggle and date handlers, write the shared fields
 * direction, profileId, vehicleId, vehicleClassId, dateDa and dateA. ContinueClicked reads these
 * fields, calls the API only when the device is online, and pushes the result page when a result
 * comes back.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

using BriteDex.Classes;
using BriteDex.Models;
using Nancy.Json;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BriteDex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ReservationPage : ContentPage
    {
        #region Labels

        /// <summary>
        /// Each entry is looked up by key in the constructor and stays null when settings hold no
        /// labels or no entry with that key; every use then falls back to a hardcoded text.
        /// </summary>
        private Labels PrenotazioneCiaoLabel;
        private Labels PrenotazioneSolaAndataLabel;
        private Labels PrenotazioneAndataRitornoLabel;
        private Labels PrenotazionePartiroLabel;
        private Labels PrenotazioneDaLabel;
        private Labels PrenotazioneInLabel;
        private Labels PrenotazionePerLabel;
        private Labels PrenotazioneContinuaLabel;
        private Labels PrenotazioneTorneroLabel;
        private Labels PrenotazioneAndataLabel;
        private Labels PrenotazioneRitornoLabel;
        private Labels AttenzioneLabel;
        private Labels NoConnessioneLabel;
        #endregion

        /// <summary>
        /// Sent as idProfilo. It is set from the user's own profile, otherwise from the first
        /// configured profile, and later from the "motive" message.
        /// </summary>
        private int profileId;
        /// <summary>
        /// Holds the last reason popup opened by Motive_Tapped; the "motive" handler ignores
        /// messages from any other ReservationPopup instance, such as the direction popup.
        /// </summary>
        private ReservationPopup motivePopup;
        /// <summary>
        /// Derived from the settings entry whose id equals vehicleId; ContinueClicked looks it up
        /// again before building the Journey.
        /// </summary>
        private int vehicleClassId;
        private int vehicleId;
        private User u = null;
        /// <summary>
        /// Either "ITA_FRA" or "FRA_ITA". The initial value matches the Italy-first button texts
        /// set in the constructor.
        /// </summary>
        private string direction = "ITA_FRA";
        private readonly JavaScriptSerializer js = new JavaScriptSerializer();
        /// <summary>
        /// Both dates start at construction time; dateA is the return date and is sent only when
        /// return travel is toggled on.
        /// </summary>
        private DateTime dateDa = DateTime.Now;
        private DateTime dateA = DateTime.Now;

        public ReservationPage()
        {
            InitializeComponent();

            #region Labels init

            // Find returns null for a missing key, so a partial label list leaves only those
            // entries on their fallbacks.
            if (Globals.Settings.labels != null && Globals.Settings.labels.Count > 0)
            {
                PrenotazioneCiaoLabel = Globals.Settings.labels.Find(l => l.Key == "PrenotazioneCiao");
                PrenotazioneSolaAndataLabel = Globals.Settings.labels.Find(l => l.Key == "PrenotazioneSolaAndata");
                PrenotazioneAndataRitornoLabel = Globals.Settings.labels.Find(l => l.Key == "PrenotazioneAndataRitorno");
                PrenotazionePartiroLabel = Globals.Settings.labels.Find(l => l.Key == "PrenotazionePartiro");
                PrenotazioneDaLabel = Globals.Settings.labels.Find(l => l.Key == "PrenotazioneDa");
                PrenotazioneInLabel = Globals.Settings.labels.Find(l => l.Key == "PrenotazioneIn");
                PrenotazionePerLabel = Globals.Settings.labels.Find(l => l.Key == "PrenotazionePer");
                PrenotazioneContinuaLabel = Globals.Settings.labels.Find(l => l.Key == "PrenotazioneContinua");
                PrenotazioneTorneroLabel = Globals.Settings.labels.Find(l => l.Key == "PrenotazioneTornero");
                PrenotazioneAndataLabel = Globals.Settings.labels.Find(l => l.Key == "PrenotazioneAndata");
                PrenotazioneRitornoLabel = Globals.Settings.labels.Find(l => l.Key == "PrenotazioneRitorno");
                AttenzioneLabel = Globals.Settings.labels.Find(l => l.Key == "Attenzione");
                NoConnessioneLabel = Globals.Settings.labels.Find(l => l.Key == "NoConnessione");
            }

            // Translated values are uppercased, while the fallback strings are shown as written.
            SolaAndata.Text = (PrenotazioneSolaAndataLabel != null) ? PrenotazioneSolaAndataLabel.Value.ToUpper() : "SOLA ANDATA";
            AndataRitorno.Text = (PrenotazioneAndataRitornoLabel != null) ? PrenotazioneAndataRitornoLabel.Value.ToUpper() : "ANDATA E RITORNO";
            // The chained assignment gives the one-way and the return section the same text.
            AndataPartiroIlLabel.Text = AndataRitornoPartiroIlLabel.Text = (PrenotazionePartiroLabel != null) ? PrenotazionePartiroLabel.Value.ToUpper() : "Partirò il";
            AndataDaLabel.Text = (PrenotazioneDaLabel != null) ? PrenotazioneDaLabel.Value.ToUpper() : "Da";
            AndataInLabel.Text = AndataRitornoInLabel.Text = (PrenotazioneInLabel != null) ? PrenotazioneInLabel.Value.ToUpper() : "in";
            AndataPerLabel.Text = AndataRitornoPerLabel.Text = (PrenotazionePerLabel != null) ? PrenotazionePerLabel.Value.ToUpper() : "motivo";
            AndataRitornoTorneroIlLabel.Text = (PrenotazioneTorneroLabel != null) ? PrenotazioneTorneroLabel.Value.ToUpper() : "tornerò il";
            AndataRitornoAndataLabel.Text = (PrenotazioneAndataLabel != null) ? PrenotazioneAndataLabel.Value.ToUpper() : "andata";
            AndataRitornoRitornoLabel.Text = (PrenotazioneRitornoLabel != null) ? PrenotazioneRitornoLabel.Value.ToUpper() : "ritorno";
            ContinuaButton.Text = (PrenotazioneContinuaLabel != null) ? PrenotazioneContinuaLabel.Value : "Continua";

            #endregion

            if (Xamarin.Forms.Application.Current.Properties.ContainsKey("User"))
            {
                // The "User" property holds a JSON string, which is turned back into a User object
                // here.
                u = js.Deserialize<User>((string)Xamarin.Forms.Application.Current.Properties["User"]);
            }   

            // Without a user the page closes itself, once shown, and skips the rest of its setup.
            if (u == null)
            {
                Device.BeginInvokeOnMainThread(() => Navigation.PopModalAsync());
                // Returning here leaves the selection fields at their defaults and registers no
                // MessagingCenter handlers for this page.
                return;
            }

            #region Labels

            Hello.Text = (PrenotazioneCiaoLabel != null) ? PrenotazioneCiaoLabel.Value : "Ciao";

            // The greeting uses the first name, then the email; with neither, the name label is
            // hidden.
            if (!string.IsNullOrEmpty(u.FirstName))
            {
                Name.Text = $"{u.FirstName}!";
            }
            else if (!string.IsNullOrEmpty(u.Email))
            {
                Name.Text = $"{u.Email}!";
            }
            else
            {
                Name.IsVisible = false;
            }

            // The "d MMM yy" format gives the day without padding, the current culture's
            // abbreviated month and a two-digit year.
            ButtonDataAndataA.Text = dateDa.ToString("d MMM yy");
            ButtonDataAndataAR.Text = dateA.ToString("d MMM yy");
            ButtonDataRitornoAR.Text = dateA.ToString("d MMM yy");

            // Both pickers start with today as their minimum, so no past day can be chosen.
            StartDatePicker.MinimumDate = dateDa;
            ReturnDatePicker.MinimumDate = dateA;

            // A three-way culture check: it-IT gives the Italian name, fr-FR the French name, and
            // any other culture the English name. The return place needs only two cases because
            // "France" is the same in French and English.
            ButtonDirectionA.Text = CultureInfo.CurrentCulture.Name == "it-IT" ? "Italia" : CultureInfo.CurrentCulture.Name == "fr-FR" ? "Italie" : "Italy";
            ButtonDirectionAR.Text = CultureInfo.CurrentCulture.Name == "it-IT" ? "Italia" : CultureInfo.CurrentCulture.Name == "fr-FR" ? "Italie" : "Italy";
            LabelRitornoPlace.Text = CultureInfo.CurrentCulture.Name == "it-IT" ? "Francia" : "France";

            // The page opens in one-way mode.
            SolaAndata.IsToggled = true;
            AndataRitorno.IsToggled = false;

            if (Globals.Settings.profiles != null && Globals.Settings.profiles.Count > 0)
            {
                Profile profile = null;
                try
                {
                    // First throws when no profile has the user's profile id; the empty catch
                    // turns that into null, which sends control to the fallback branch.
                    profile = Globals.Settings.profiles.First(p => p.id == u.Profile);
                }
                catch { }
                if (profile != null)
                {
                    ButtonMotiveA.Text = ButtonMotiveAR.Text = profile.title;

                    profileId = profile.id;
                }
                else
                {
                    // Only the first iteration assigns, so the first configured profile becomes
                    // the default. For example, if that profile has id 3, profileId becomes 3 and
                    // its title is shown.
                    var isFirst = true;
                    foreach (var prf in Globals.Settings.profiles)
                    {
                        if (isFirst)
                        {
                            ButtonMotiveA.Text = ButtonMotiveAR.Text = prf.title;
                            profileId = prf.id;

                        }
                        isFirst = false;
                    }
                }
            }


            if (Globals.Settings.vehicles != null && Globals.Settings.vehicles.Count > 0)
            {
                Vehicle selectedVehicle = null;
                try
                {
                    // This uses the same lookup as for profiles: no vehicle matching u.Vehicle
                    // leaves null and selects the first configured vehicle.
                    selectedVehicle = Globals.Settings.vehicles.First(m => m.id == u.Vehicle);
                }
                catch { }

                if (selectedVehicle != null)
                {
                    // The icon is replaced only when the entry has one; otherwise the buttons keep
                    // their current image.
                    if (!string.IsNullOrEmpty(selectedVehicle.icon))
                        ButtonMezzoA.Source = ButtonMezzoAR.Source = Utils.CacheImage(selectedVehicle.icon);

                    vehicleId = selectedVehicle.id;
                    vehicleClassId = selectedVehicle.classeVeicoloId;
                }
                else
                {
                    var isFirst = true;
                    foreach (var vec in Globals.Settings.vehicles)
                    {
                        if (isFirst)
                        {
                            if (!string.IsNullOrEmpty(vec.icon))
                                ButtonMezzoA.Source = ButtonMezzoAR.Source = Utils.CacheImage(vec.icon);

                            vehicleId = vec.id;
                            vehicleClassId = vec.classeVeicoloId;

                        }
                        isFirst = false;
                    }
                }
            }

            #endregion

            // Unsubscribing first keeps this page to a single handler for the message.
            MessagingCenter.Unsubscribe<ReservationPopup, Dictionary<string, bool>>(this, "direction");
            MessagingCenter.Subscribe<ReservationPopup, Dictionary<string, bool>>(this, "direction", (sender, arg) =>
            {
                // The popup's dictionary must contain the "italy" key. True means travel from
                // Italy to France; false swaps the button and return-place texts.
                if (arg["italy"])
                {
                    ButtonDirectionA.Text = ButtonDirectionAR.Text = CultureInfo.CurrentCulture.Name == "it-IT" ? "Italia" : CultureInfo.CurrentCulture.Name == "fr-FR" ? "Italie" : "Italy";
                    LabelRitornoPlace.Text = CultureInfo.CurrentCulture.Name == "it-IT" ? "Francia" : "France";
                    direction = "ITA_FRA";
                }
                else
                {
                    ButtonDirectionA.Text = ButtonDirectionAR.Text = CultureInfo.CurrentCulture.Name == "it-IT" ? "Francia" : "France";
                    LabelRitornoPlace.Text = CultureInfo.CurrentCulture.Name == "it-IT" ? "Italia" : CultureInfo.CurrentCulture.Name == "fr-FR" ? "Italie" : "Italy";
                    direction = "FRA_ITA";
                }
            });

            MessagingCenter.Unsubscribe<ReservationPopup, string>(this, "motive");
            MessagingCenter.Subscribe<ReservationPopup, string>(this, "motive", (sender, arg) =>
            {
                if (sender != motivePopup) return;
                // The payload has the form "id|title". A non-numeric id fails TryParse and leaves
                // profileId at 0.
                var id = 0; int.TryParse(arg.Split('|')[0], out id);
                var title = arg.Split('|')[1];

                profileId = id;

                ButtonMotiveA.Text = ButtonMotiveAR.Text = title;
            });

            // The subscriber here is the application object, not this page, so this Unsubscribe
            // also removes a handler registered by any earlier ReservationPage, and only the
            // newest page reacts.
            MessagingCenter.Unsubscribe<App, String>(Xamarin.Forms.Application.Current, "mezzoVehicle");
            MessagingCenter.Subscribe<App, String>(Xamarin.Forms.Application.Current, "mezzoVehicle", (App snd, String arg) =>
            {
                // Only the part before '|' is read. An id missing from settings still updates
                // vehicleId but leaves the class id and icon as they were.
                var _id = 0; int.TryParse(arg.Split('|')[0], out _id);
                vehicleId = _id;

                var vec = Globals.Settings.vehicles.FirstOrDefault(m => m.id == _id); 
                if(vec != null)
                {
                    vehicleClassId = vec.classeVeicoloId;
                    if (!string.IsNullOrEmpty(vec.icon))
                        ButtonMezzoA.Source = ButtonMezzoAR.Source = Utils.CacheImage(vec.icon);
                }  
            });


            MessagingCenter.Unsubscribe<App, String>(Xamarin.Forms.Application.Current, "CloseReservationPage");
            // Lets other screens close this modal by sending "CloseReservationPage" from the
            // application object.
            MessagingCenter.Subscribe<App, String>(Xamarin.Forms.Application.Current, "CloseReservationPage", async (App snd, String arg) =>
            {
                await this.Navigation.PopModalAsync();
            });
        }

        /// <summary>
        /// On iOS the layout code runs at once. Elsewhere it waits for SolaAndata's SizeChanged,
        /// because Width stays -1 until the control has been laid out.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Fix LayoutCalculation on iOS
            if (Xamarin.Forms.Device.RuntimePlatform == DevicePlatform.iOS.ToString())
            {
                LayoutCalculation(null, null);
                AndataToggled(null, new ToggledEventArgs(true));
            }
            else
            {
                SolaAndata.SizeChanged += LayoutCalculation;
            }
        }

        #region Button click methods

        /// <summary>
        /// Sizes the underline to the one-way switch and forces one-way mode. It runs on every size
        /// change of SolaAndata, not just the first one.
        /// </summary>
        private void LayoutCalculation(object sender, EventArgs e)
        {
            Underline.WidthRequest = SolaAndata.Width;
            SolaAndata.IsToggled = true;
            AndataRitorno.IsToggled = false;

            AndataToggled(null, new ToggledEventArgs(true));
        }

        // Chiudi View
        async void CloseView_Tapped(object sender, EventArgs e)
        {
            // Sends "ReloadViews" to the application before closing, whereas
            // ReservationCloseClicked only pops the page.
            MessagingCenter.Send(Xamarin.Forms.Application.Current as App, "ReloadViews", "");
            await this.Navigation.PopModalAsync();
        }

        // Close button
        async void ReservationCloseClicked(object sender, EventArgs e)
        {
            await this.Navigation.PopModalAsync();
        }

        // Continuary button
        async void ContinueClicked(object sender, EventArgs e)
        {
            // Stays empty for a one-way trip, which sends an empty return date.
            string ritorno = "";

            if (AndataRitorno.IsToggled)
            {
                // The "d-MM-yyyy" format gives an unpadded day, a two-digit month and a four-digit
                // year; for example, day 5 of month 3 becomes "5-03-" followed by the year.
                ritorno = dateA.ToString("d-MM-yyyy");
            }

            if (Globals.Settings.vehicles != null && Globals.Settings.vehicles.Count > 0)
            {
                // Looks up the class again so it matches vehicleId, which may have been set by the
                // "mezzoVehicle" message.
                var vehicle = Globals.Settings.vehicles.Find(vcl => vcl.id == vehicleId);
                if(vehicle != null)
                {
                    vehicleClassId = vehicle.classeVeicoloId;
                }
            }

            var journey = new Journey()
            {
                userId = u.UserId,
                andata = dateDa.ToString("d-MM-yyyy"),
                ritorno = ritorno,
                direzione = direction,
                idClasse = vehicleClassId,
                idVehicle = vehicleId,
                idProfilo = profileId
            };

            if (Utils.AppIsOnline())
            {
                // A null result leaves the user on this page with no message shown.
                var journeyRes = await ApiCalls.PlanJourney(journey, u, CultureInfo.CurrentCulture.Name);
                if (journeyRes != null)
                {
                    await this.Navigation.PushAsync(new ReservationCompletePage(journeyRes, false));
                }
            }
            else
            {
                await DisplayAlert((AttenzioneLabel != null) ? AttenzioneLabel.Value : "Attenzione", (NoConnessioneLabel != null) ? NoConnessioneLabel.Value : "Il dispositivo non è connesso ad internet. La richiesta non può essere inoltrata.", "Ok");
            }
        }

        // Andata
        async void AndataToggled(object sender, ToggledEventArgs e)
        {
            // Only the switch being turned on acts. The off event that follows when ARToggled
            // clears this switch is ignored. Disabling the active switch stops the user from
            // turning it off directly, so exactly one mode stays selected.
            if (e.Value)
            {
                SolaAndata.IsEnabled = false;
                AndataRitorno.IsEnabled = true;
                AndataRitorno.IsToggled = false;

                Underline.WidthRequest = SolaAndata.Width;
                // The 250 ms slide is not awaited, so the layout swap below happens while it runs.
                _ = Underline.TranslateTo(SolaAndata.X, 0, 250);

                LayoutAR.IsVisible = false;
                LayoutAndata.IsEnabled = true;
                LayoutAR.IsEnabled = false;
                LayoutAndata.IsVisible = true;
            }
        }

        // Andata e Ritorno
        async void ARToggled(object sender, ToggledEventArgs e)
        {
            // This mirrors AndataToggled: it turns the other switch off, slides the underline
            // under the return switch and shows the return layout.
            if (e.Value)
            {
                SolaAndata.IsEnabled = true;
                AndataRitorno.IsEnabled = false;
                SolaAndata.IsToggled = false;

                Underline.WidthRequest = AndataRitorno.Width;
                _ = Underline.TranslateTo(AndataRitorno.X, 0, 250);

                LayoutAndata.IsVisible = false;
                LayoutAndata.IsEnabled = false;
                LayoutAR.IsEnabled = true;
                LayoutAR.IsVisible = true;
            }
        }

        // Select date
        private void DatePick_Tapped(object sender, EventArgs e)
        {
            // A tapped label with ClassId "andata" opens the start picker; any other ClassId opens
            // the return picker.
            if((sender as Label).ClassId == "andata")
            {
                StartDatePicker.Focus();
            }
            else
            {
                ReturnDatePicker.Focus();
            }
        }

        // Select direction
        async void Direction_Tapped(object sender, EventArgs e)
        {
            // A new popup is created on each tap; its choice comes back through the "direction"
            // message.
            await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(new ReservationPopup("directionPopUp"), true);
        }

        // Scegli mezzo
        async void Mezzo_Tapped(object sender, EventArgs e)
        {
            // The two strings name the message keys the list page uses; the chosen vehicle comes
            // back through "mezzoVehicle".
            await this.Navigation.PushAsync(new ListVehicleTypesAlertPage("mezzoTypesVehicles", "mezzoVehicle"));
        }

        // Select motive
        async void Motive_Tapped(object sender, EventArgs e)
        {
            // Stores the popup instance so the "motive" handler can match the sender.
            await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(motivePopup = new ReservationPopup("motivePopUp"), true);
        }

        // Date selected
        private async void OnDateSelected(object sender, DateChangedEventArgs e)
        {
            // This compares against "Andata" with a capital A, unlike the "andata" check in
            // DatePick_Tapped. A new start date resets the return date to the same day and raises
            // the return minimum, so the return can never come before the departure.
            if((sender as DatePicker).ClassId == "Andata")
            {
                dateDa = e.NewDate;
                dateA = e.NewDate;
                ButtonDataAndataA.Text = dateDa.ToString("d MMM yy");
                ButtonDataAndataAR.Text = dateA.ToString("d MMM yy");
                ButtonDataRitornoAR.Text = dateA.ToString("d MMM yy");
                ReturnDatePicker.MinimumDate = dateDa;
                ReturnDatePicker.Date = dateA;
            }
            else
            {
                // A new return date changes only its own label and leaves dateDa untouched.
                dateA = e.NewDate;
                ButtonDataRitornoAR.Text = dateA.ToString("d MMM yy");
            }
        }

        #endregion

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }
    }
}
