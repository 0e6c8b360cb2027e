/*
 * Shows the signed-in user's profile and lets them change their travel profile and preferred
 * vehicle, or log out. The constructor reads the user JSON stored in the application properties,
 * fills the page from it and from the cached settings lists, and registers two message handlers.
 * Those handlers receive the choices made on the vehicle page and the popup, send the edited user
 * to the API, and on success let SaveUser replace the stored user JSON. Logout clears the stored
 * session values and closes the page.
 */
using BriteDex.Classes;
using Rg.Plugins.Popup.Services;
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using GG = Plugin.GoogleClient;
using Nancy.Json;
using BriteDex.Models;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace BriteDex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProfilePage : ContentPage
    {
        int vehicleId;
        int profileId;
        ReservationPopup motivePopup;
        JavaScriptSerializer js = new JavaScriptSerializer();
        User u;
        Labels ProfiloTitoloLabel;
        Labels ProfiloNomeCognomeLabel;
        Labels ProfiloMezzoPreferitoLabel;
        Labels ProfiloTipologiaViaggioLabel;
        Labels ProfiloViaggiSalvatiLabel;
        Labels ProfiloAggiornatoLabel;
        Labels ProfiloLogoutLabel;
        Labels AttenzioneLabel;
        Labels NoConnessioneLabel;

        public ProfilePage()
        {
            InitializeComponent();

            // If the label list is null or empty, every label field stays null and each text below
            // falls back to its built-in Italian string.
            if (Globals.Settings.labels != null && Globals.Settings.labels.Count > 0)
            {
                ProfiloTitoloLabel = Globals.Settings.labels.Find(l => l.Key == "ProfiloTitolo");
                ProfiloNomeCognomeLabel = Globals.Settings.labels.Find(l => l.Key == "ProfiloNomeCognome");
                ProfiloMezzoPreferitoLabel = Globals.Settings.labels.Find(l => l.Key == "ProfiloMezzoPreferito");
                ProfiloTipologiaViaggioLabel = Globals.Settings.labels.Find(l => l.Key == "ProfiloTipologiaViaggio");
                ProfiloViaggiSalvatiLabel = Globals.Settings.labels.Find(l => l.Key == "ProfiloViaggiSalvati");
                ProfiloAggiornatoLabel = Globals.Settings.labels.Find(l => l.Key == "ProfiloAggiornato");
                ProfiloLogoutLabel = Globals.Settings.labels.Find(l => l.Key == "ProfiloLogout");
                AttenzioneLabel = Globals.Settings.labels.Find(l => l.Key == "Attenzione");
                NoConnessioneLabel = Globals.Settings.labels.Find(l => l.Key == "NoConnessione");
            }

            Title.Text = ProfiloTitoloLabel != null ? ProfiloTitoloLabel.Value : "Profilo";
            // Localized values are upper-cased to match the capitalized fallbacks, so a value of
            // "Name" shows as "NAME".
            NomeCognomeLabel.Text = ProfiloNomeCognomeLabel != null ? ProfiloNomeCognomeLabel.Value.ToUpper() : "NOME E COGNOME";
            EmailLabel.Text = "EMAIL";
            MezzoLabel.Text = ProfiloMezzoPreferitoLabel != null ? ProfiloMezzoPreferitoLabel.Value.ToUpper() : "MEZZO PREFERITO";
            MotiveLabel.Text = ProfiloTipologiaViaggioLabel != null ? ProfiloTipologiaViaggioLabel.Value.ToUpper() : "TIPOLOGIA DI VIAGGIO";
            ViaggiSalvatiLabel.Text = ProfiloViaggiSalvatiLabel != null ? ProfiloViaggiSalvatiLabel.Value : "Viaggi salvati";
            LogoutButton.Text = FBButtonLogout.CustomText = "Logout";

            if (Application.Current.Properties.ContainsKey("User"))
            {
                // The stored value is the JSON that SaveUser writes after a successful edit.
                u = js.Deserialize<User>((string)Application.Current.Properties["User"]);
            }

            // With no stored user the page is closed once shown, and the rest of the setup,
            // including both subscriptions, is skipped.
            if (u == null)
            {
                Device.BeginInvokeOnMainThread(() => Navigation.PopAsync());
                return;
            }

            //User data
            NomeCognome.Text = u.FirstName + " " + u.LastName;
            if (String.IsNullOrEmpty(u.FirstName) && String.IsNullOrEmpty(u.LastName))
            {
                slNomeCognome.IsVisible = false;
            }

            Email.Text = u.Email;
            if (String.IsNullOrEmpty(u.Email))
            {
                slEmail.IsVisible = false;
            }
            
            if (Globals.Settings.profiles != null && Globals.Settings.profiles.Count > 0)
            {
                Profile pUser = null;
                try
                {
                    // First throws when no profile id matches; the empty catch turns that into a
                    // null so the fallback branch runs.
                    pUser = Globals.Settings.profiles.First(p => p.id == u.Profile);
                }
                catch { }

                if (pUser != null)
                {
                    Motive.Text = pUser.title;
                }
                else
                {
                    // The loop only assigns on its first pass, so the unmatched case shows the
                    // first profile's title.
                    bool first = true;
                    foreach (Profile p in Globals.Settings.profiles)
                    {
                        if (first)
                        {
                            Motive.Text = p.title;
                        }
                        first = false;
                    }
                }
            }

            if (Globals.Settings.vehicles != null && Globals.Settings.vehicles.Count > 0)
            {
                Models.Vehicle v = null;
                try
                {
                    v = Globals.Settings.vehicles.First(m => m.id == u.Vehicle);
                }
                catch { }

                if (v != null)
                {
                    if (!String.IsNullOrEmpty(v.icon))
                    {
                        Mezzo.Source = Utils.CacheImage(v.icon);
                    }
                }
                else
                {
                    bool first = true;
                    foreach(Models.Vehicle vs in Globals.Settings.vehicles)
                    {
                        // Only the first vehicle is considered: if its icon is empty, no icon is
                        // set even when later vehicles have one.
                        if (first && !String.IsNullOrEmpty(vs.icon))
                        {
                            Mezzo.Source = Utils.CacheImage(vs.icon);
                        }
                        first = false;
                    }
                }
            }

            // The subscriber is the shared Application object, so removing the old handler first
            // keeps each new page from adding a second one to it.
            MessagingCenter.Unsubscribe<App, string>(Application.Current, "mezzoVehiclePro");
            MessagingCenter.Subscribe<App, string>(Application.Current, "mezzoVehiclePro", async (App snd, string arg) =>
            {
                if (Utils.AppIsOnline())
                {
                    int _id = 0;
                    // The argument starts with the id before the first '|'; unparsable text leaves
                    // the id at 0.
                    int.TryParse(arg.Split('|')[0], out _id);

                    if (u != null)
                    {
                        // The id is written to the in-memory user before the call, so it stays
                        // there even when SaveUser returns false.
                        u.Vehicle = _id;
                        Message m = await ApiCalls.EditProfileAsync(u);

                        if (await SaveUser(m))
                        {
                            vehicleId = _id;
                            // FirstOrDefault gives null for an unknown id, and in that case the
                            // icon is left unchanged.
                            Models.Vehicle v = Globals.Settings.vehicles.FirstOrDefault(lm => lm.id == _id);
                            if (v != null)
                            {
                                if (!String.IsNullOrEmpty(v.icon))
                                {
                                    Mezzo.Source = Utils.CacheImage(v.icon);
                                }
                            }

                        }
                    }
                }
                else
                {
                    // Offline, nothing is sent and the user is not modified.
                    await DisplayAlert(AttenzioneLabel != null ? AttenzioneLabel.Value : "Attenzione"
                        , NoConnessioneLabel != null ? NoConnessioneLabel.Value : "Il dispositivo non è connesso ad internet. La richiesta non può essere inoltrata.", "Ok");
                }
            });

            // This subscriber is the page itself, so the handler is keyed to this instance and
            // only the popup this page opened reaches it.
            MessagingCenter.Unsubscribe<ReservationPopup, string>(this, "motivePro");
            MessagingCenter.Subscribe<ReservationPopup, string>(this, "motivePro", async (ReservationPopup sender, string arg) =>
            {
                // Any ReservationPopup can publish "motivePro"; only the instance stored by
                // Motive_Tapped is accepted.
                if (sender != motivePopup) return;
                if (Utils.AppIsOnline())
                {
                    int _id = 0;
                    int.TryParse(arg.Split('|')[0], out _id);

                    if (u != null)
                    {
                        u.Profile = _id;
                        Message m = await ApiCalls.EditProfileAsync(u);
                        if (await SaveUser(m))
                        {
                            // The popup sends "id|title", so "3|Work" stores profile 3 and shows
                            // "Work"; a message without a '|' would throw at this index.
                            Motive.Text = arg.Split('|')[1];
                            profileId = _id;
                        }
                    }
                }
                else
                {
                    await DisplayAlert(AttenzioneLabel != null ? AttenzioneLabel.Value : "Attenzione"
                        , NoConnessioneLabel != null ? NoConnessioneLabel.Value : "Il dispositivo non è connesso ad internet. La richiesta non può essere inoltrata.", "Ok");
                }
            });
        }

        /// <summary>
        /// Returns true only when the API reply has a true status and a non-null payload. The
        /// payload, not the local user object, is serialized as the new stored user, and the stored
        /// properties are saved before the confirmation alert. A null or failed reply returns false
        /// without an alert.
        /// </summary>
        async Task<bool> SaveUser(Message m)
        {
            if (m != null && m.status && m.dati != null)
            {
                //Salvo utente con modifiche
                string userJson = new JavaScriptSerializer().Serialize(m.dati);
                Application.Current.Properties["User"] = userJson;
                await Application.Current.SavePropertiesAsync();
                await DisplayAlert(null, ProfiloAggiornatoLabel != null ? ProfiloAggiornatoLabel.Value : "Profilo utente aggiornato.", "Ok");
                return true;
            }
            return false;
        }

        /// <summary>
        /// Marks the session as logged out, signs out of the provider recorded under "LoggedWith",
        /// clears the stored user, settings, news and FAQ strings, saves them, confirms, and closes
        /// the page.
        /// </summary>
        async void LogoutClicked(object sender, EventArgs e)
        {
            //Setto le proprietà dell'applicazione
            Application.Current.Properties["IsLoggedIn"] = false;

            //Logout from Facebook
            if ((string)Application.Current.Properties["LoggedWith"] == "fb")
            {
                // Provider sign-out errors are swallowed so that the stored session is still
                // cleared.
                try
                {
                    FBButtonLogout.Logout?.Invoke();
                }
                catch { }
            }

            //Logout from Google
            if ((string)Application.Current.Properties["LoggedWith"] == "gg")
            {
                try
                {
                    GG.CrossGoogleClient.Current.Logout();
                }
                catch { }
            }

            // Values are set to empty strings rather than removed, so later ContainsKey checks
            // still find these keys.
            Application.Current.Properties["LoggedWith"] = "";
            Application.Current.Properties["User"] = "";
            Application.Current.Properties["Settings"] = "";
            Application.Current.Properties["News"] = "";
            Application.Current.Properties["Faqs"] = "";
            // Saving before the alert and navigation means the cleared values are persisted even
            // if the page is left early.
            await Application.Current.SavePropertiesAsync();
            await DisplayAlert(null, ProfiloLogoutLabel != null ? ProfiloLogoutLabel.Value : "Logout eseguito con successo.", "Ok");
            await Navigation.PopAsync();
        }

        async void TripsClicked(object sender, EventArgs e)
        {
            // Opens the saved-trips list on top of this page.
            await Navigation.PushAsync(new SavedTripsPage());
        }

        async void Motive_Tapped(object sender, EventArgs e)
        {
            // The field is assigned before the push so that the sender check in the "motivePro"
            // handler matches this popup.
            await PopupNavigation.Instance.PushAsync(motivePopup = new ReservationPopup("motivePopUp"));
        }

        async void Mezzo_Tapped(object sender, EventArgs e)
        {
            // The second message name is the one the constructor subscribes to for the chosen
            // vehicle.
            await Navigation.PushAsync(new ListVehicleTypesAlertPage("mezzoTypesVehiclesPro", "mezzoVehiclePro"));
        }

        async void CloseView_Tapped(object sender, EventArgs e)
        {
            // Only broadcasts "ReloadViews" with the application as sender; this method does not
            // pop the page.
            MessagingCenter.Send((App)Application.Current, "ReloadViews", "");
        }

        protected override void OnDisappearing()
        {
            // No unsubscription happens here, so both handlers stay registered until a later
            // constructor replaces them.
            base.OnDisappearing();
        }
    }
}
