/*
 * Presents the sign-in screen and turns a social-provider sign-in into a stored app session. The
 * Facebook button callback, the Google client event and the Apple service each build a User from
 * provider data and send it to ApiCalls.LoginAsync. On a successful reply they write IsLoggedIn,
 * LoggedWith and the serialized user JSON into Application.Current.Properties and save them. If
 * the stored user has no profile or vehicle id, the first entry of Globals.Settings.profiles or
 * vehicles is assigned and sent through ApiCalls.EditProfileAsync, and SaveUser replaces the
 * stored JSON when the server accepts it. A welcome alert follows, the page pops itself off the
 * modal stack, and settings labels supply display text with built-in fallbacks.
 */
using System;
using System.Globalization;
using System.Threading.Tasks;
using BriteDex.Classes;
using BriteDex.Interfaces;
using BriteDex.Models;
using Plugin.GoogleClient;
using Plugin.GoogleClient.Shared;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BriteDex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginPage : ContentPage
    {
        /// <summary>
        /// Set from CrossGoogleClient.Current in the constructor; its OnLogin event delivers the
        /// Google result to OnLoginCompleted rather than LoginAsync returning it.
        /// </summary>
        readonly IGoogleClientManager _googleClientManager;
        /// <summary>
        /// Assigned only when the runtime platform is iOS; LoginAppleClicked calls it directly
        /// without a null check.
        /// </summary>
        private IAppleSignInService appleSignInService;

        /// <summary>
        /// Shared by all three login paths to serialize the server's dati payload to JSON and
        /// deserialize the stored JSON back into a User.
        /// </summary>
        Nancy.Json.JavaScriptSerializer js = new Nancy.Json.JavaScriptSerializer();

        /// <summary>
        /// Looked up by key in the constructor; each stays null when settings hold no labels or
        /// lack that key, and every use falls back to a fixed string in that case.
        /// </summary>
        Labels LoginSkipLabel;
        Labels LoginNoAccountLabel;
        Labels LoginRegistratiLabel;
        Labels LoginBenvenutoLabel;
        Labels AttenzioneLabel;
        Labels NoConnessioneLabel;

        public LoginPage()
        {
            InitializeComponent();

            // The Apple button's visibility follows the service's IsAvailable only here; on other
            // platforms it keeps whatever the XAML sets.
            if (Device.RuntimePlatform == "iOS")
            {
                appleSignInService = DependencyService.Get<IAppleSignInService>();
                LoginAppleButton.IsVisible = appleSignInService.IsAvailable;
            }

            // Find returns null for a missing key, so each label field can be null on its own even
            // when the list is non-empty.
            if (Globals.Settings.labels != null && Globals.Settings.labels.Count > 0)
            {
                LoginSkipLabel = Globals.Settings.labels.Find(l => l.Key == "LoginSkip");
                LoginNoAccountLabel = Globals.Settings.labels.Find(l => l.Key == "LoginNoAccount");
                LoginRegistratiLabel = Globals.Settings.labels.Find(l => l.Key == "LoginRegistrati");
                LoginBenvenutoLabel = Globals.Settings.labels.Find(l => l.Key == "LoginBenvenuto");
                AttenzioneLabel = Globals.Settings.labels.Find(l => l.Key == "Attenzione");
                NoConnessioneLabel = Globals.Settings.labels.Find(l => l.Key == "NoConnessione");
            }

            // The navigation bar stays hidden while this page shows; the exits that leave it
            // (skip, regular login, successful social login) turn the bar back on first.
            NavigationPage.SetHasNavigationBar(this, false);

            _googleClientManager = CrossGoogleClient.Current;

            SkipButton.Text = LoginSkipLabel != null ? LoginSkipLabel.Value : "Skip";
            NoAccountLabel.Text = LoginNoAccountLabel != null ? LoginNoAccountLabel.Value : "Se non hai un account";
            // The server label is upper-cased so it matches the all-caps fallback.
            RegistratiButton.Text = LoginRegistratiLabel != null ? LoginRegistratiLabel.Value.ToUpper() : "REGISTRATI";

            fbButton.CustomText = "Login";
            fbButton.BindingContext = this;
            // Runs when the Facebook button reports success; s is handed to
            // GetFacebookProfileAsync, whose result is read by the keys first_name, last_name,
            // email and id.
            fbButton.OnSuccess = new Command<string>(async (s) =>
            {
                if (Utils.AppIsOnline())
                {
                    var me = await ApiCalls.GetFacebookProfileAsync(s);

                    User u = new User();
                    u.FirstName = me["first_name"];
                    u.LastName = me["last_name"];
                    u.Email = me["email"];
                    // Privacy and LoginSocial are set true for every social login; this object is
                    // only the request, and the server's reply becomes the stored user.
                    u.Privacy = true;
                    u.LoginSocial = true;
                    u.IdFacebook = me["id"];
                    u.Culture = CultureInfo.CurrentCulture.Name;
                    var msg = await ApiCalls.LoginAsync(u);
                    // A false status leaves the page open with no message and nothing stored.
                    if (msg.status)
                    {
                        Application.Current.Properties["IsLoggedIn"] = true;
                        Application.Current.Properties["LoggedWith"] = "fb";
                        // The reply is persisted before the defaults step and then read back, so u
                        // reflects the server's Profile and Vehicle ids rather than the request's.
                        string userJson = js.Serialize(msg.dati);
                        Application.Current.Properties["User"] = userJson;
                        await Application.Current.SavePropertiesAsync();
                        u = js.Deserialize<User>(Application.Current.Properties["User"].ToString());

                        bool first;
                        // A Profile of zero or less counts as unassigned. The first flag lets only
                        // the first iteration assign: with profile ids 4, 7, 9, u.Profile becomes
                        // 4. An empty list leaves it unchanged.
                        if (u.Profile <= 0)
                        {
                            #region Default Profilo
                            first = true;
                            foreach (var p in Globals.Settings.profiles)
                            {
                                if (first) u.Profile = p.id;
                                first = false;
                            }
                            // The edited user is sent only when online; offline, the no-connection
                            // alert shows and the login still continues with the unsaved default
                            // in u.
                            if (Utils.AppIsOnline())
                            {
                                Message m = await ApiCalls.EditProfileAsync(u);
                                // SaveUser stores the reply only when it succeeds with data, so u
                                // is re-read from storage only then; otherwise u keeps the locally
                                // assigned id.
                                if (await SaveUser(m))
                                {
                                    u = js.Deserialize<User>(Application.Current.Properties["User"].ToString());
                                }
                            }
                            else
                            {
                                await DisplayAlert(AttenzioneLabel != null ? AttenzioneLabel.Value : "Attenzione", NoConnessioneLabel != null ? NoConnessioneLabel.Value : "Il dispositivo non è connesso ad internet. La richiesta non può essere inoltrata.", "Ok");
                            }
                            #endregion
                        }
                        // Same first-entry default as for the profile, drawn from
                        // Globals.Settings.vehicles; it runs after the profile step, so this
                        // second EditProfileAsync call carries the profile id chosen above as
                        // well.
                        if (u.Vehicle <= 0)
                        {
                            #region Default Vehicle
                            first = true;
                            foreach (var v in Globals.Settings.vehicles)
                            {
                                if (first) u.Vehicle = v.id;
                                first = false;
                            }
                            if (Utils.AppIsOnline())
                            {
                                Message m = await ApiCalls.EditProfileAsync(u);
                                if (await SaveUser(m))
                                {
                                    u = js.Deserialize<User>(Application.Current.Properties["User"].ToString());
                                }
                            }
                            else
                            {
                                await DisplayAlert(AttenzioneLabel != null ? AttenzioneLabel.Value : "Attenzione", NoConnessioneLabel != null ? NoConnessioneLabel.Value : "Il dispositivo non è connesso ad internet. La richiesta non può essere inoltrata.", "Ok");
                            }
                            #endregion
                        }

                        // The greeting joins the label with first and last names from the latest
                        // copy of u, which is the server's copy when SaveUser succeeded.
                        await DisplayAlert(null, (LoginBenvenutoLabel != null ? LoginBenvenutoLabel.Value : "Benvenuto") + " " + u.FirstName + " " + u.LastName, "Ok");
                        NavigationPage.SetHasNavigationBar(this, true);
                        // A successful login ends by popping the modal stack, the same exit
                        // SkipClicked uses.
                        await Navigation.PopModalAsync();
                    }
                }
                else
                {
                    // The connection is checked before the profile request, so offline nothing is
                    // fetched or stored.
                    await DisplayAlert(AttenzioneLabel != null ? AttenzioneLabel.Value : "Attenzione", NoConnessioneLabel != null ? NoConnessioneLabel.Value : "Il dispositivo non è connesso ad internet. La richiesta non può essere inoltrata.", "Ok");
                }
            });
        }

        /// <summary>
        /// Hides the bar again whenever the page reappears, undoing LoginClicked, which turns it on
        /// before pushing LoginRegularPage.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();            
            NavigationPage.SetHasNavigationBar(this, false);
            // Removes any subscriptions this page holds for the "motiveReg" and "mezzoVehicleReg"
            // messages; Unsubscribe does nothing when none exist.
            MessagingCenter.Unsubscribe<ReservationPopup, string>(this, "motiveReg");            
            MessagingCenter.Unsubscribe<App, string>(this, "mezzoVehicleReg");
        }

        /// <summary>
        /// Persists a server reply as the stored user. Returns true only when m is non-null, its
        /// status is true and dati is present; callers use the result to decide whether to re-read
        /// the User property, and any other reply leaves storage untouched.
        /// </summary>
        async Task<bool> SaveUser(Message m)
        {
            if (m != null && m.status && m.dati != null)
            {
                Nancy.Json.JavaScriptSerializer js = new Nancy.Json.JavaScriptSerializer();
                string userJson = js.Serialize(m.dati);
                Application.Current.Properties["User"] = userJson;
                await Application.Current.SavePropertiesAsync();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Leaves the login screen without storing anything, restoring the navigation bar before
        /// popping the modal page.
        /// </summary>
        async void SkipClicked(object sender, EventArgs e)
        {
            NavigationPage.SetHasNavigationBar(this, true);
            await Navigation.PopModalAsync();
        }

        /// <summary>
        /// Registration is pushed on top of this page; the bar stays hidden, and OnAppearing hides
        /// it again on return.
        /// </summary>
        async void RegisterClicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new RegistrationPage());
        }

        /// <summary>
        /// The bar is turned on before the regular login page is pushed; OnAppearing hides it again
        /// when this page comes back.
        /// </summary>
        async void LoginClicked(object sender, EventArgs e)
        {
            NavigationPage.SetHasNavigationBar(this, true);
            await Navigation.PushAsync(new LoginRegularPage());
        }

        async void LoginGoogleClicked(object sender, EventArgs evt)
        {
            // Removing before adding keeps a single OnLogin subscription however many times the
            // button is pressed, so one result never triggers the login twice.
            _googleClientManager.OnLogin -= OnLoginCompleted;
            _googleClientManager.OnLogin += OnLoginCompleted;

            try
            {
                // Plugin failures arrive as exceptions. The specific types are caught before
                // GoogleClientBaseException, so the base handler takes any other exception of that
                // hierarchy; each shows its message in an alert.
                await _googleClientManager.LoginAsync();
            }
            catch (GoogleClientSignInNetworkErrorException googleEx)
            {
                await DisplayAlert("Error", googleEx.Message, "Ok");
            }
            catch (GoogleClientSignInCanceledErrorException googleEx)
            {
                await DisplayAlert("Error", googleEx.Message, "Ok");
            }
            catch (GoogleClientSignInInvalidAccountErrorException googleEx)
            {
                await DisplayAlert("Error", googleEx.Message, "Ok");
            }
            catch (GoogleClientSignInInternalErrorException googleEx)
            {
                await DisplayAlert("Error", googleEx.Message, "Ok");
            }
            catch (GoogleClientNotInitializedErrorException googleEx)
            {
                await DisplayAlert("Error", googleEx.Message, "Ok");
            }
            catch (GoogleClientBaseException googleEx)
            {
                await DisplayAlert("Error", googleEx.Message, "Ok");
            }
        }

        /// <summary>
        /// Handles the Google result. It unsubscribes on entry so the next button press registers
        /// afresh. The connection is checked once here; the default profile and vehicle updates
        /// below call EditProfileAsync without checking again.
        /// </summary>
        private async void OnLoginCompleted(object sender, GoogleClientResultEventArgs<GoogleUser> loginEventArgs)
        {
            _googleClientManager.OnLogin -= OnLoginCompleted;
            if (Utils.AppIsOnline())
            {
                // Null Data means no Google user came back; the event's Message is shown instead
                // and nothing is stored.
                if (loginEventArgs.Data != null)
                {
                    GoogleUser googleUser = loginEventArgs.Data;
                    
                    User u = new User();
                    u.FirstName = googleUser.GivenName;
                    u.LastName = googleUser.FamilyName;
                    u.Email = googleUser.Email;
                    u.Privacy = true;
                    u.LoginSocial = true;
                    u.IdGoogle = googleUser.Id;
                    u.Culture = CultureInfo.CurrentCulture.Name;
                    
                    var msg = await ApiCalls.LoginAsync(u);

                    if (msg.status)
                    {
                        Application.Current.Properties["IsLoggedIn"] = true;
                        // LoggedWith records "gg" on this path, while the Facebook and Apple paths
                        // write "fb" and "ap".
                        Application.Current.Properties["LoggedWith"] = "gg";
                        string userJson = js.Serialize(msg.dati);
                        Application.Current.Properties["User"] = userJson;
                        await Application.Current.SavePropertiesAsync();
                        u = js.Deserialize<User>(Application.Current.Properties["User"].ToString());

                        bool first;
                        // Same first-entry profile default as the Facebook path: with profile ids
                        // 2, 5, u.Profile becomes 2, and an empty list leaves it unchanged.
                        if (u.Profile <= 0)
                        {
                            #region Default Profilo
                            first = true;
                            foreach (var p in Globals.Settings.profiles)
                            {
                                if (first) u.Profile = p.id;
                                first = false;
                            }
                            Message m = await ApiCalls.EditProfileAsync(u);
                            if (await SaveUser(m))
                            {
                                u = js.Deserialize<User>(Application.Current.Properties["User"].ToString());
                            }
                            #endregion
                        }
                        // Vehicle default runs after the profile update, so its EditProfileAsync
                        // call carries both ids.
                        if (u.Vehicle <= 0)
                        {
                            #region Default Vehicle
                            first = true;
                            foreach (var v in Globals.Settings.vehicles)
                            {
                                if (first) u.Vehicle = v.id;
                                first = false;
                            }
                            Message m = await ApiCalls.EditProfileAsync(u);
                            if (await SaveUser(m))
                            {
                                u = js.Deserialize<User>(Application.Current.Properties["User"].ToString());
                            }
                            #endregion
                        }

                        // The greeting shows the names from the last stored copy of u, then the
                        // page leaves the modal stack.
                        await DisplayAlert(null, (LoginBenvenutoLabel != null ? LoginBenvenutoLabel.Value : "Benvenuto") + " " + u.FirstName + " " + u.LastName, "Ok");
                        NavigationPage.SetHasNavigationBar(this, true);
                        await Navigation.PopModalAsync();
                    }

                    _googleClientManager.OnLogin -= OnLoginCompleted;
                }
                else
                {
                    // The event's Message is shown as the error text.
                    await DisplayAlert("Error", loginEventArgs.Message, "Ok");
                }
            }
            else
            {
                // Offline, the Google result is dropped after the alert; signing in again means
                // pressing the button again.
                await DisplayAlert(AttenzioneLabel != null ? AttenzioneLabel.Value : "Attenzione", NoConnessioneLabel != null ? NoConnessioneLabel.Value : "Il dispositivo non è connesso ad internet. La richiesta non può essere inoltrata.", "Ok");
            }
        }

        /// <summary>
        /// Handles Apple sign-in. A null account ends the handler with no message; the connection
        /// is checked only after the account comes back, and only that once.
        /// </summary>
        private async void LoginAppleClicked(object sender, EventArgs evt)
        {
            var account = await appleSignInService.SignInAsync();
            if (account != null)
            {
                if (Utils.AppIsOnline())
                {
                    User u = new User();
                    // Only one name value comes from the account, so it goes into FirstName and
                    // LastName is empty; the welcome text then ends with the name followed by a
                    // space.
                    u.FirstName = account.Name;
                    u.LastName = "";
                    u.Email = account.Email;
                    u.Privacy = true;
                    u.LoginSocial = true;
                    u.IdApple = account.UserId;
                    u.Culture = CultureInfo.CurrentCulture.Name;
                     
                    var msg = await ApiCalls.LoginAsync(u);

                    // As on the other paths, a false status leaves the page open with no message.
                    if (msg.status)
                    {
                        Application.Current.Properties["IsLoggedIn"] = true;
                        Application.Current.Properties["LoggedWith"] = "ap";
                        string userJson = js.Serialize(msg.dati);
                        Application.Current.Properties["User"] = userJson;
                        await Application.Current.SavePropertiesAsync();
                        u = js.Deserialize<User>(Application.Current.Properties["User"].ToString());

                        bool first;
                        // First-entry default: with profile ids 3, 8, u.Profile becomes 3; an
                        // empty profiles list leaves it at its stored value.
                        if (u.Profile <= 0)
                        {
                            #region Default Profilo
                            first = true;
                            foreach (var p in Globals.Settings.profiles)
                            {
                                if (first) u.Profile = p.id;
                                first = false;
                            }
                            Message m = await ApiCalls.EditProfileAsync(u);
                            if (await SaveUser(m))
                            {
                                u = js.Deserialize<User>(Application.Current.Properties["User"].ToString());
                            }
                            #endregion
                        }
                        // Vehicle default follows the profile update, so the EditProfileAsync call
                        // here carries both chosen ids.
                        if (u.Vehicle <= 0)
                        {
                            #region Default Vehicle
                            first = true;
                            foreach (var v in Globals.Settings.vehicles)
                            {
                                if (first) u.Vehicle = v.id;
                                first = false;
                            }
                            Message m = await ApiCalls.EditProfileAsync(u);
                            if (await SaveUser(m))
                            {
                                u = js.Deserialize<User>(Application.Current.Properties["User"].ToString());
                            }
                            #endregion
                        }

                        await DisplayAlert(null, (LoginBenvenutoLabel != null ? LoginBenvenutoLabel.Value : "Benvenuto") + " " + u.FirstName + " " + u.LastName, "Ok");
                        NavigationPage.SetHasNavigationBar(this, true);
                        // Success ends, as on the other paths, by restoring the bar and popping
                        // the modal login.
                        await Navigation.PopModalAsync();
                    }
                }
                else
                {
                    // The alert text comes from the labels when present, otherwise from the
                    // built-in fallback.
                    await DisplayAlert(AttenzioneLabel != null ? AttenzioneLabel.Value : "Attenzione", NoConnessioneLabel != null ? NoConnessioneLabel.Value : "Il dispositivo non è connesso ad internet. La richiesta non può essere inoltrata.", "Ok");
                }
            }
        }
    }
}
