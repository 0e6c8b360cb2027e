using System;
using System.Net;
using System.Net.Mail;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Collections.Generic;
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
        int vehicleId;
        int profileId;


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
        public RegistrationPage()
        {
            InitializeComponent();
            if (Globals.Settings.labels != null && Globals.Settings.labels.Count > 0)
            {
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

            MessagingCenter.Unsubscribe<App, string>(Application.Current, "mezzoVehicleReg");
            MessagingCenter.Subscribe<App, string>(Application.Current, "mezzoVehicleReg", (snd, arg) =>
            {
                int _id = 0;
                int.TryParse(arg.Split('|')[0], out _id);
                vehicleId = _id;
                var vehicle = Globals.Settings.vehicles.First(m => m.id == _id);
                if (vehicle != null)
                {
                    labelMezzo.Text = vehicle.title;
                }
            });

            MessagingCenter.Unsubscribe<ReservationPopup, string>(this, "motiveReg");
            MessagingCenter.Subscribe<ReservationPopup, string>(this, "motiveReg", (sender, arg) =>
            {
                int _id = 0;
                int.TryParse(arg.Split('|')[0], out _id);
                labelMotive.Text = arg.Split('|')[1];
                profileId = _id;
            });
        }

        async void SaveClicked(object sender, EventArgs e)
        {
            activityLoader.IsVisible = true;
            activityLoader.IsRunning = true;
            string messageText = "";
            bool bMessage = false;
            bool hasErrorEmail = false;
            lblMessage.Text = "";

            if(string.IsNullOrEmpty(entryName.Text))
            {                
                messageText += (RegistrazioneNomeLabel != null ? RegistrazioneNomeLabel.Value.ToUpper() : "NOME") + ", ";
            }

            if(string.IsNullOrEmpty(entrySurname.Text))
            {                
                messageText += (RegistrazioneCognomeLabel != null ? RegistrazioneCognomeLabel.Value.ToUpper() : "COGNOME") + ", ";
            }
            
            if(string.IsNullOrEmpty(entryEmail.Text))
            {
               messageText += "EMAIL, ";
            }

            if(string.IsNullOrEmpty(entryPassword.Text))
            {
                messageText += "PASSWORD, ";
            }

            if(string.IsNullOrEmpty(entryConfirmPassword.Text))
            {
                bMessage = true;
                messageText += (RegistrazioneRipetiPasswordLabel != null ? RegistrazioneRipetiPasswordLabel.Value.ToUpper() : "RIPETI PASSWORD") + ", ";
            }

            if(!swPrivacy.IsToggled)
            {
                bMessage = true;
                messageText += (RegistrazioneCheckPrivacyLabel != null ? RegistrazioneCheckPrivacyLabel.Value : "ACCETTERE LA POLICY");
            }
            if (string.IsNullOrEmpty(entryEmail.Text?.Trim()) || !IsValidEmail(entryEmail.Text))
            {
                messageText += RegistrazioneEmailNoCorrettaLabel != null ? "\n" + RegistrazioneEmailNoCorrettaLabel.Value : "\nEMAIL NON CORRETTA";
                hasErrorEmail = true;
                mainFrame.BorderColor = Color.Red;
            }

            if(bMessage)
            {
                messageText += RegistrazionePasswordNonCoincidonoLabel != null ? "\n" + RegistrazionePasswordNonCoincidonoLabel.Value : "\nLE PASSWORD NON COINCIDONO";
            }

            if(entryEmail.Text != null && !hasErrorEmail)
            {
                mainFrame.BorderColor = Color.FromHex("E6E1E1");
            }
            if(entryConfirmPassword.Text != null && entryConfirmPassword.Text != entryPassword.Text)
            {
                confirmPasswordFrame.BorderColor = Color.FromHex("E6E1E1");
                passwordFrame.BorderColor = Color.FromHex("E6E1E1");
                lblMessage.Text = RegistrazionePasswordNonCoincidonoLabel != null ? RegistrazionePasswordNonCoincidonoLabel.Value : "LE PASSWORD NON COINCIDONO";
            }
            if(entryConfirmPassword.Text == entryPassword.Text && !string.IsNullOrEmpty(entryPassword.Text) && !string.IsNullOrEmpty(entryConfirmPassword.Text)){
                confirmPasswordFrame.BorderColor = Color.FromHex("E6E1E1");
                passwordFrame.BorderColor = Color.FromHex("E6E1E1");
                
            }
            if(swPrivacy.IsToggled){
                privacyFrame.BorderColor = Color.FromHex("E6E1E1");
            }

            if(!string.IsNullOrEmpty(messageText))
            {
                lblMessage.Text = (RegistrazioneCompilareCampiLabel != null ? RegistrazioneCompilareCampiLabel.Value : "INSERIRE I SEGUENTI DATI: ") + "\n" + messageText;
                activityLoader.IsVisible = false;
                activityLoader.IsRunning = false;
            }

            if(string.IsNullOrEmpty(lblMessage.Text) && !hasErrorEmail)
            {
                var network = Xamarin.Essentials.Connectivity.NetworkAccess;
                if (network != Xamarin.Essentials.NetworkAccess.Internet)
                {
                    await this.DisplayAlert(AttenzioneLabel != null ? AttenzioneLabel.Value : "Attenzione!",
                    NoConnessioneLabel != null ? NoConnessioneLabel.Value : "Connessione di rete non disponibile!", "Ok");
                    activityLoader.IsVisible = false;
                    activityLoader.IsRunning = false;
                    return;
                }

                Xamarin.Essentials.Preferences.Set("cin", entryEmail.Text);
                Xamarin.Essentials.Preferences.Set("password", entryPassword.Text);
                Xamarin.Essentials.Preferences.Set("name", entryName.Text);
                Xamarin.Essentials.Preferences.Set("surname", entrySurname.Text);
                
                Member member = new Member{
                    username = entryEmail.Text,
                    first_name = entryName.Text,
                    last_name = entrySurname.Text,
                    password = entryPassword.Text,
                    preferred_vehicle_id = vehicleId
                };
                if(profileId != 0)
                {
                    member.profile_ids = new List<int>();
                    member.profile_ids.Add(profileId);
                }
                var memberRequest = await APIProvider.LoadGenericCallback(Globals.Settings.BaseUrl + "api/v2/members/create?", member, new MemberResponse());
                if(memberRequest != null && memberRequest is MemberResponse)
                {
                    var memberResponse = memberRequest as MemberResponse;
                    Analytics.TrackEvent("#Registrazione degli utenti", new Dictionary<string, string> {
                        { "Registrazione utenti dal", DateTime.Now.ToShortDateString() }
                    });

                APIProvider.CachedRequestLogin(Globals.Settings.LoginToken, Globals.Settings.LoginMarketName);

                    MessagingCenter.Send<App, object>(Application.Current as App, "SaveMemberResponse", memberResponse);
                }
                else
                {
                    await this.DisplayAlert(AttenzioneLabel != null ? AttenzioneLabel.Value : "Attenzione!", "C'e' stato un problema creando il tuo account. prova piu' tardi.", "Ok");
                }              

                activityLoader.IsVisible = false;
                activityLoader.IsRunning = false;
                MessagingCenter.Send<App, string>(Application.Current as App, "ReloadViews", "");
                await Navigation.PopModalAsync();
            }
        }

        async void tapMotive_Tapped(object sender, EventArgs e)
        {
            await PopupNavigation.Instance.PushAsync(new ReservationPopup("motivePopUp"), true);   
        }

        async void tapMezzo_Tapped(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new ListVehicleTypesAlertPage("mezzoTypesVehiclesReg", "mezzoVehicleReg"));   
        }

        async void CloseView_Tapped(object sender, EventArgs e)
        {
            MessagingCenter.Send<App, string>(Application.Current as App, "ReloadViews", "");
            await Navigation.PopModalAsync();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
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
    }
}
