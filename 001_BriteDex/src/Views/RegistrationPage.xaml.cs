/*
 * Builds a user-registration form in code, fills its captions from localized label entries with
 * Italian fallback text, and submits the result to the server. The constructor builds the controls
 * through InitializeComponent, picks the first profile and vehicle as defaults, and subscribes to
 * MessagingCenter messages that replace those choices when the vehicle list page or the motive
 * popup reports a selection. btnSalva_Tapped checks the form in a fixed order: selections,
 * required fields, privacy switch, email format, password match, then connectivity. It shows the
 * first failure and only then calls ApiCalls.RegisterAsync. The helpers at the end read styling
 * from application resources, so those keys must exist before the page is created.
 */
using System;
using System.Net;
using System.Net.Mail;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Collections.Generic;
using System.Globalization;
using BriteDex.Classes;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using BriteDex.Controls;
using BriteDex.Models;
using Microsoft.AppCenter.Analytics;
namespace BriteDex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RegistrationPage : ContentPage
    {
        /// <summary>
        /// Selected vehicle id; it stays 0 when Globals.Settings.vehicles is null or empty, and 0
        /// makes btnSalva_Tapped report the form as incomplete.
        /// </summary>
        int vehicleId;
        /// <summary>
        /// Selected travel-profile id, with the same 0-means-incomplete rule as vehicleId.
        /// </summary>
        int profileId;
        /// <summary>
        /// Latest popup pushed by tapMotive_Tapped; the motiveReg handler ignores messages whose
        /// sender is not this instance.
        /// </summary>
        ReservationPopup motivePopup;


        /// <summary>
        /// Localized entries looked up by key; each stays null when the label list is missing or
        /// lacks the key, and every use then falls back to built-in Italian text.
        /// </summary>
        Labels RegistrazioneTitleLabel;
        Labels RegistrazioneNomeLabel;
        Labels RegistrazioneCognomeLabel;
        Labels RegistrazioneRipetiPasswordLabel;
        Labels RegistrazioneMezzoLabel;
        Labels RegistrazioneTipologiaViaggioLabel;
        Labels RegistrazioneAccettoPrivacyLabel;
        Labels RegistrazioneSalvaLabel;
        Labels RegistrazionePasswordNonCoincidonoLabel;
        Labels RegistrazioneEmailNoCorrettaLabel;
        Labels RegistrazioneCompilareCampiLabel;
        Labels RegistrazioneCheckPrivacyLabel;
        Labels AttenzioneLabel;
        Labels NoConnessioneLabel;

        /// <summary>
        /// Controls created by InitializeComponent, which must run before the constructor assigns
        /// their Text.
        /// </summary>
        CustomLabelFontSize MainTitle, NomeLabel, CognomeLabel, RipetiPswLabel, MezzoPreferitoLabel, TipologiaViaggioLabel, PrivacyLabel, labelMezzo, labelMotive, lblMessage;
        Entry entryName, entrySurname, entryEmail, entryPassword, entryConfirmPassword;
        TapGestureRecognizer tapMezzo, tapMotive;
        Switch swPrivacy;
        CustomButtonFontSize btnSalva;
        ActivityIndicator activityLoader;
        public RegistrationPage()
        {
            // Must come first: the caption assignments below dereference controls that only exist
            // after this call.
            InitializeComponent();
            if (Globals.Settings.labels != null && Globals.Settings.labels.Count > 0)
            {
                // List.Find returns null when no entry has the key, and the first match when
                // several do.
                RegistrazioneTitleLabel = Globals.Settings.labels.Find(l => l.Key == "RegistrazioneTitle");
                RegistrazioneNomeLabel = Globals.Settings.labels.Find(l => l.Key == "RegistrazioneNome");
                RegistrazioneCognomeLabel = Globals.Settings.labels.Find(l => l.Key == "RegistrazioneCognome");
                RegistrazioneRipetiPasswordLabel = Globals.Settings.labels.Find(l => l.Key == "RegistrazioneRipetiPassword");
                RegistrazioneMezzoLabel = Globals.Settings.labels.Find(l => l.Key == "RegistrazioneMezzo");
                RegistrazioneTipologiaViaggioLabel = Globals.Settings.labels.Find(l => l.Key == "RegistrazioneTipologiaViaggio");
                RegistrazioneAccettoPrivacyLabel = Globals.Settings.labels.Find(l => l.Key == "RegistrazioneAccettoPrivacy");
                RegistrazioneSalvaLabel = Globals.Settings.labels.Find(l => l.Key == "RegistrazioneSalva");
                RegistrazionePasswordNonCoincidonoLabel = Globals.Settings.labels.Find(l => l.Key == "RegistrazionePasswordNonCoincidono");
                RegistrazioneEmailNoCorrettaLabel = Globals.Settings.labels.Find(l => l.Key == "RegistrazioneEmailNoCorretta");
                RegistrazioneCompilareCampiLabel = Globals.Settings.labels.Find(l => l.Key == "RegistrazioneCompilareCampi");
                RegistrazioneCheckPrivacyLabel = Globals.Settings.labels.Find(l => l.Key == "RegistrazioneCheckPrivacy");
                AttenzioneLabel = Globals.Settings.labels.Find(l => l.Key == "Attenzione");
                NoConnessioneLabel = Globals.Settings.labels.Find(l => l.Key == "NoConnessione");
            }

            MainTitle.Text = RegistrazioneTitleLabel != null ? RegistrazioneTitleLabel.Value : "Registrazione";
            NomeLabel.Text = RegistrazioneNomeLabel != null ? RegistrazioneNomeLabel.Value.ToUpper() : "NOME";
            CognomeLabel.Text = RegistrazioneCognomeLabel != null ? RegistrazioneCognomeLabel.Value.ToUpper() : "COGNOME";
            RipetiPswLabel.Text = RegistrazioneRipetiPasswordLabel != null ? RegistrazioneRipetiPasswordLabel.Value.ToUpper() : "RIPETI PASSWORD";
            MezzoPreferitoLabel.Text = RegistrazioneMezzoLabel != null ? RegistrazioneMezzoLabel.Value.ToUpper() : "MEZZO PREFERITO";
            TipologiaViaggioLabel.Text = RegistrazioneTipologiaViaggioLabel != null ? RegistrazioneTipologiaViaggioLabel.Value.ToUpper() : "TIPOLOGIA DI VIAGGIO";
            PrivacyLabel.Text = RegistrazioneAccettoPrivacyLabel != null ? RegistrazioneAccettoPrivacyLabel.Value : "Accetto la Privacy policy";
            btnSalva.Text = RegistrazioneSalvaLabel != null ? RegistrazioneSalvaLabel.Value : "Salva";

            if(Globals.Settings.profiles != null && Globals.Settings.profiles.Count > 0){
                // Only the first profile is used as the default; with profiles of ids 4 and 7,
                // profileId becomes 4 and the label shows that profile's title. Later iterations
                // have no effect.
                bool isFirst=true;
                foreach(Profile p in Globals.Settings.profiles){
                    if(isFirst){
                        labelMotive.Text = p.title;
                        profileId = p.id;
                    }
                    isFirst=false;
                }
            }

            if(Globals.Settings.vehicles != null && Globals.Settings.vehicles.Count > 0){
                bool isFirst=true;
                foreach(Vehicle v in Globals.Settings.vehicles){
                    if(isFirst){
                        vehicleId = v.id;
                        labelMezzo.Text = v.title;
                    }
                    isFirst=false;
                }
            }

            // The subscriber is Application.Current rather than this page, so unsubscribing first
            // removes a handler left by an earlier RegistrationPage instance that would otherwise
            // also receive the message.
            MessagingCenter.Unsubscribe<App, string>(Application.Current, "mezzoVehicleReg");
            MessagingCenter.Subscribe<App, string>(Application.Current, "mezzoVehicleReg", (snd, arg) =>
            {
                int _id = 0;
                // Only the text before the first '|' is parsed: "12|Bike" gives 12. Non-numeric
                // text leaves _id at 0, which clears the selection for validation purposes.
                int.TryParse(arg.Split('|')[0], out _id);
                vehicleId = _id;
                // If no vehicle has that id, vehicleId still changes but the label keeps its
                // previous title.
                var vehicle = Globals.Settings.vehicles.FirstOrDefault(m => m.id == _id);
                if (vehicle != null)
                {
                    labelMezzo.Text = vehicle.title;
                }
            });

            // Here the subscriber is this page, so each instance keeps its own subscription.
            MessagingCenter.Unsubscribe<ReservationPopup, string>(this, "motiveReg");
            MessagingCenter.Subscribe<ReservationPopup, string>(this, "motiveReg", (sender, arg) =>
            {
                // Only the popup opened by this page may change the profile.
                if (sender != motivePopup) return;
                int _id = 0;
                int.TryParse(arg.Split('|')[0], out _id);
                // The payload is "id|title"; "3|Business" sets profileId to 3 and shows
                // "Business".
                labelMotive.Text = arg.Split('|')[1];
                profileId = _id;
            });
        }

        async void btnSalva_Tapped(object sender, EventArgs e)
        {
            // Locks the button and shows the loader before validating; every failure branch below
            // re-enables the button and hides the loader.
            btnSalva.IsEnabled = false;
            activityLoader.IsVisible = true;
            lblMessage.IsVisible = false;

            // Without a travel profile and a vehicle of positive id, the form counts as incomplete.
            if (profileId > 0 && vehicleId > 0)
            {
                // IsNullOrEmpty lets whitespace-only text through as filled.
                if (!string.IsNullOrEmpty(entryName.Text) && !string.IsNullOrEmpty(entrySurname.Text) && !string.IsNullOrEmpty(entryEmail.Text) && !string.IsNullOrEmpty(entryPassword.Text) && !string.IsNullOrEmpty(entryConfirmPassword.Text))
                {
                    if (swPrivacy.IsToggled)
                    {
                        if (IsValidEmail(entryEmail.Text))
                        {
                            // Exact, case-sensitive comparison of the two password entries.
                            if (entryPassword.Text == entryConfirmPassword.Text)
                            {
                                // Connectivity is checked only after all local validation has
                                // passed.
                                if (Utils.AppIsOnline())
                                {
                                    // Email registration: LoginSocial is false and the social ids
                                    // are empty. The current culture name is sent both in the user
                                    // and as a call argument.
                                    User _user = new User
                                    {
                                        FirstName = entryName.Text,
                                        LastName = entrySurname.Text,
                                        Email = entryEmail.Text,
                                        Password = entryPassword.Text,
                                        Privacy = swPrivacy.IsToggled,
                                        Profile = profileId,
                                        Vehicle = vehicleId,
                                        LoginSocial = false,
                                        IdFacebook = string.Empty,
                                        IdGoogle = string.Empty,
                                        IdApple = string.Empty,
                                        Culture = CultureInfo.CurrentCulture.Name
                                    };

                                    Message _message = await ApiCalls.RegisterAsync(_user, CultureInfo.CurrentCulture.Name);
                                    // On success the button is hidden, so the form cannot be
                                    // submitted twice. On failure the message keeps the red colour
                                    // set in InitializeComponent.
                                    if (_message.status)
                                    {
                                        lblMessage.TextColor = Xamarin.Forms.Color.Green;
                                        btnSalva.IsVisible = false;
                                        activityLoader.IsVisible = false;
                                    }
                                    else
                                    {
                                        btnSalva.IsEnabled = true;
                                        activityLoader.IsVisible = false;
                                    }

                                    // The server's description is shown whether the registration
                                    // succeeded or failed.
                                    lblMessage.IsVisible = true;
                                    lblMessage.Text = _message.description;
                                }
                                else
                                {
                                    btnSalva.IsEnabled = true;
                                    activityLoader.IsVisible = false;
                                    // Being offline is reported in an alert rather than in
                                    // lblMessage.
                                    await DisplayAlert(AttenzioneLabel != null ? AttenzioneLabel.Value : "Attenzione", NoConnessioneLabel != null ? NoConnessioneLabel.Value : "Il dispositivo non è connesso ad internet. La richiesta non può essere inoltrata.", "Ok");
                                }
                            }
                            else
                            {
                                btnSalva.IsEnabled = true;
                                activityLoader.IsVisible = false;
                                lblMessage.Text = RegistrazionePasswordNonCoincidonoLabel != null ? RegistrazionePasswordNonCoincidonoLabel.Value : "Le password non coincidono.";
                                lblMessage.IsVisible = true;

                            }
                        }
                        else
                        {
                            btnSalva.IsEnabled = true;
                            activityLoader.IsVisible = false;
                            lblMessage.Text = RegistrazioneEmailNoCorrettaLabel != null ? RegistrazioneEmailNoCorrettaLabel.Value : "L'email non è corretta.";
                            lblMessage.IsVisible = true;
                        }
                    }
                    else
                    {
                        btnSalva.IsEnabled = true;
                        activityLoader.IsVisible = false;
                        lblMessage.Text = RegistrazioneCheckPrivacyLabel != null ? RegistrazioneCheckPrivacyLabel.Value : "Accettare la privacy.";
                        lblMessage.IsVisible = true;
                    }

                }
                else
                {
                    btnSalva.IsEnabled = true;
                    activityLoader.IsVisible = false;
                    lblMessage.Text = RegistrazioneCompilareCampiLabel != null ? RegistrazioneCompilareCampiLabel.Value : "Compilare tutti i campi.";
                    lblMessage.IsVisible = true;
                }
            }
            else
            {
                // A missing profile or vehicle shows the same "fill all fields" message as an
                // empty text field.
                btnSalva.IsEnabled = true;
                activityLoader.IsVisible = false;
                lblMessage.Text = RegistrazioneCompilareCampiLabel != null ? RegistrazioneCompilareCampiLabel.Value : "Compilare tutti i campi.";
                lblMessage.IsVisible = true;
            }
        }

        async void tapMotive_Tapped(object sender, EventArgs e)
        {
            // Assigns motivePopup before pushing it, so the popup's motiveReg messages pass the
            // sender check; each tap makes a new popup and stops messages from older ones being
            // accepted.
            await PopupNavigation.Instance.PushAsync(motivePopup = new ReservationPopup("motivePopUp"), true);   
        }

        async void tapMezzo_Tapped(object sender, EventArgs e)
        {
            // The second argument matches the mezzoVehicleReg message this page subscribed to in
            // the constructor.
            await Navigation.PushAsync(new ListVehicleTypesAlertPage("mezzoTypesVehiclesReg", "mezzoVehicleReg"));   
        }

        async void CloseView_Tapped(object sender, EventArgs e)
        {
            // ReloadViews is sent before the modal is popped.
            MessagingCenter.Send<App, string>(Application.Current as App, "ReloadViews", "");
            await Navigation.PopModalAsync();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Keeps the navigation bar visible, since it hosts the tappable logo title view.
            Xamarin.Forms.NavigationPage.SetHasNavigationBar(this, true);
            
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }

        private bool IsValidEmail(string email)
        {
            try
            {
                System.Net.Mail.MailAddress m = new System.Net.Mail.MailAddress(email);
                return m.Address == email;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Builds the whole control tree in code. Captions get Italian defaults that the
        /// constructor may overwrite, and the order of formLayout's children is the on-screen
        /// order.
        /// </summary>
        private void InitializeComponent()
        {
            var titleView = new OnPlatform<View>
            {
                iOS = CreateTitleLogo(new Thickness(-48, 5, 0, 5)),
                Android = CreateTitleLogo(new Thickness(-73, 5, 0, 5))
            };
            NavigationPage.SetTitleView(this, titleView);

            MainTitle = new CustomLabelFontSize
            {
                TextColor = (Color)GetResource("PrimaryColor"),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalTextAlignment = TextAlignment.Start,
                Margin = new Thickness(0, 20, 0, 20),
                FontFamily = (string)GetResource("HKBold"),
                FontSize = 35
            };

            NomeLabel = CreateFieldLabel("NOME", new Thickness(0));
            entryName = CreateEntry();

            CognomeLabel = CreateFieldLabel("COGNOME", new Thickness(0, 20, 0, 0));
            entrySurname = CreateEntry();

            var emailLabel = CreateFieldLabel("EMAIL", new Thickness(0, 20, 0, 0));
            entryEmail = CreateEntry();
            entryEmail.Keyboard = Keyboard.Email;

            var passwordLabel = CreateFieldLabel("PASSWORD", new Thickness(0, 20, 0, 0));
            entryPassword = CreateEntry();
            entryPassword.IsPassword = true;

            RipetiPswLabel = CreateFieldLabel("RIPETI PASSWORD", new Thickness(0, 20, 0, 0));
            entryConfirmPassword = CreateEntry();
            entryConfirmPassword.IsPassword = true;

            MezzoPreferitoLabel = CreateFieldLabel("MEZZO PREFERITO", new Thickness(0, 20, 0, 0));
            labelMezzo = CreateSelectorLabel();
            tapMezzo = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            tapMezzo.Tapped += tapMezzo_Tapped;
            labelMezzo.GestureRecognizers.Add(tapMezzo);

            TipologiaViaggioLabel = CreateFieldLabel("TIPOLOGIA DI VIAGGIO", new Thickness(0, 20, 0, 0));
            labelMotive = CreateSelectorLabel();
            tapMotive = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            tapMotive.Tapped += tapMotive_Tapped;
            labelMotive.GestureRecognizers.Add(tapMotive);

            var privacyLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Margin = new Thickness(0, 20, 0, 0)
            };
            swPrivacy = new Switch
            {
                IsToggled = false,
                OnColor = (Color)GetResource("PrimaryColor")
            };
            privacyLayout.Children.Add(swPrivacy);
            PrivacyLabel = CreateFieldLabel("Accetto la Privacy policy", new Thickness(10, 5, 0, 0));
            privacyLayout.Children.Add(PrivacyLabel);

            lblMessage = new CustomLabelFontSize
            {
                FontFamily = (string)GetResource("HKRegular"),
                TextColor = Color.Red,
                FontSize = 15,
                Margin = new Thickness(0, 20, 0, 0),
                IsVisible = false,
                HorizontalTextAlignment = TextAlignment.Center
            };

            var buttonLayout = new StackLayout();
            btnSalva = new CustomButtonFontSize
            {
                Text = "Salva",
                BackgroundColor = (Color)GetResource("PrimaryColor"),
                HeightRequest = 56,
                CornerRadius = 30,
                BorderWidth = 0,
                BorderColor = (Color)GetResource("PrimaryColor"),
                TextColor = Color.White,
                FontFamily = (string)GetResource("HKBold"),
                FontSize = 20,
                Margin = new Thickness(0, 20)
            };
            btnSalva.Clicked += btnSalva_Tapped;
            buttonLayout.Children.Add(btnSalva);

            var loaderLayout = new AbsoluteLayout();
            activityLoader = new ActivityIndicator
            {
                TranslationY = -62.5,
                WidthRequest = 30,
                IsRunning = true,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                IsVisible = false,
                Color = Color.White
            };
            AbsoluteLayout.SetLayoutFlags(activityLoader, AbsoluteLayoutFlags.PositionProportional);
            AbsoluteLayout.SetLayoutBounds(activityLoader, new Rectangle(0.7, 0.5, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
            loaderLayout.Children.Add(activityLoader);

            var formLayout = new StackLayout { Margin = new Thickness(30, 0, 30, 0) };
            formLayout.Children.Add(MainTitle);
            formLayout.Children.Add(NomeLabel);
            formLayout.Children.Add(entryName);
            formLayout.Children.Add(CognomeLabel);
            formLayout.Children.Add(entrySurname);
            formLayout.Children.Add(emailLabel);
            formLayout.Children.Add(entryEmail);
            formLayout.Children.Add(passwordLabel);
            formLayout.Children.Add(entryPassword);
            formLayout.Children.Add(RipetiPswLabel);
            formLayout.Children.Add(entryConfirmPassword);
            formLayout.Children.Add(MezzoPreferitoLabel);
            formLayout.Children.Add(labelMezzo);
            formLayout.Children.Add(TipologiaViaggioLabel);
            formLayout.Children.Add(labelMotive);
            formLayout.Children.Add(privacyLayout);
            formLayout.Children.Add(lblMessage);
            formLayout.Children.Add(buttonLayout);
            formLayout.Children.Add(loaderLayout);

            Content = new ScrollView
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                Content = formLayout
            };
        }

        /// <summary>
        /// Indexing throws KeyNotFoundException when the key is absent from the application
        /// resources, and the callers' casts throw if the stored type differs. The fonts are
        /// OnPlatform values, so they are read for this platform.
        /// </summary>
        private static object GetResource(string key)
        {
            // The ResourceDictionary indexer throws KeyNotFoundException for a missing key.
            var value = Application.Current.Resources[key];
            // The implicit OnPlatform conversion picks the string for the running platform; any
            // other value, such as a Color, is returned unchanged.
            return value is OnPlatform<string> onPlatform ? (string)onPlatform : value;
        }

        /// <summary>
        /// Each platform variant gets its own logo image and tap recognizer.
        /// </summary>
        private Image CreateTitleLogo(Thickness margin)
        {
            var logo = new Image
            {
                Source = ImageSource.FromFile("logo_topbar.png"),
                Margin = margin
            };
            var tap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            // Tapping the title-bar logo reloads the views and closes the login modal.
            tap.Tapped += CloseView_Tapped;
            logo.GestureRecognizers.Add(tap);
            return logo;
        }

        /// <summary>
        /// Shared caption style: faded primary colour, bold font, size 15.
        /// </summary>
        private static CustomLabelFontSize CreateFieldLabel(string text, Thickness margin)
        {
            return new CustomLabelFontSize
            {
                Text = text,
                TextColor = (Color)GetResource("PrimaryColor"),
                Opacity = 0.4,
                FontSize = 15,
                FontFamily = (string)GetResource("HKBold"),
                Margin = margin
            };
        }

        /// <summary>
        /// Shared input style for all five text entries; email and password settings are added by
        /// the caller.
        /// </summary>
        private static Entry CreateEntry()
        {
            return new Entry
            {
                FontFamily = (string)GetResource("HKBold"),
                TextColor = (Color)GetResource("PrimaryColor"),
                BackgroundColor = Color.FromRgb(238, 238, 238),
                FontSize = 23
            };
        }

        /// <summary>
        /// Tappable label showing the current vehicle or profile choice; the caller attaches the
        /// tap recognizer.
        /// </summary>
        private static CustomLabelFontSize CreateSelectorLabel()
        {
            return new CustomLabelFontSize
            {
                FontFamily = (string)GetResource("HKBold"),
                TextColor = (Color)GetResource("PrimaryColor"),
                FontSize = 23
            };
        }
    }
}
