using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Net.Http;
using BriteDex.Models;
using System.Net.Http.Headers;

namespace BriteDex.Views
{	
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ContactPage : ContentPage
	{
        Dictionary<string, string> pickerOptions;
        public string fullText = "";
        string oggettoValue = "";
        string oggettoText = "";
        Labels ContattiMainTitleLabel;
        Labels ContattiNomeLabel;
        Labels ContattiCognomeLabel;
        Labels ContattiTelefonoLabel;
        Labels ContattiOrganizzazioneLabel;
        Labels ContattiOggettoLabel;
        Labels ContattiOggettoDefaultLabel;
        Labels ContattiOggettoVoceTariffeLabel;
        Labels ContattiOggettoVoceReclamiLabel;
        Labels ContattiOggettoVoceLavoraConNoiLabel;
        Labels ContattiOggettoVoceAltroLabel;
        Labels ContattiMessaggioLabel;
        Labels ContattiAccettoPrivacyLabel;
        Labels ContattiInviaLabel;
        Labels ContattiEmailNoCorrettaLabel;
        Labels ContattiCompilareCampiLabel;
        Labels ContattiCheckPrivacyLabel;
        Labels AttenzioneLabel;
        Labels NoConnessioneLabel;
        Labels ContattiTitleLabel;
        Labels ContattiSubtitleLabel;
        Labels ContattiFirstMiniTitleLabel;
        Labels ContattiFirstMiniTextLabel;
        Labels ContattiSecondMiniTitleLabel;
        Labels ContattiSecondMiniTextLabel;
        Labels ContattiThirdMiniTitleLabel;
        Labels ContattiThirdMiniTextLabel;

        public ContactPage ()
		{
			InitializeComponent ();
            // Each lookup leaves its field null when the label list is missing or empty, or when
            // the key is absent. Every use below checks for null and falls back to built-in
            // Italian text.
            if (Globals.Settings.labels != null && Globals.Settings.labels.Count > 0)
            {
                ContattiMainTitleLabel = Globals.Settings.labels.Find(l => l.Key == "MenuContact");
                ContattiNomeLabel = Globals.Settings.labels.Find(l => l.Key == "ContattiNome");
                ContattiCognomeLabel = Globals.Settings.labels.Find(l => l.Key == "ContattiCognome");
                ContattiTelefonoLabel = Globals.Settings.labels.Find(l => l.Key == "ContattiTelefono");
                ContattiOrganizzazioneLabel = Globals.Settings.labels.Find(l => l.Key == "ContattiOrganizzazione");
                ContattiOggettoLabel = Globals.Settings.labels.Find(l => l.Key == "ContattiOggetto");
                ContattiOggettoDefaultLabel = Globals.Settings.labels.Find(l => l.Key == "ContattiOggettoDefault");
                ContattiOggettoVoceTariffeLabel = Globals.Settings.labels.Find(l => l.Key == "ContattiOggettoVoceTariffe");
                ContattiOggettoVoceReclamiLabel = Globals.Settings.labels.Find(l => l.Key == "ContattiOggettoVoceReclami");
                ContattiOggettoVoceLavoraConNoiLabel = Globals.Settings.labels.Find(l => l.Key == "ContattiOggettoVoceLavoraConNoi");
                ContattiOggettoVoceAltroLabel = Globals.Settings.labels.Find(l => l.Key == "ContattiOggettoVoceAltro");
                ContattiMessaggioLabel = Globals.Settings.labels.Find(l => l.Key == "ContattiMessaggio");
                ContattiAccettoPrivacyLabel = Globals.Settings.labels.Find(l => l.Key == "ContattiAccettoPrivacy");
                ContattiInviaLabel = Globals.Settings.labels.Find(l => l.Key == "ContattiInvia");
                ContattiEmailNoCorrettaLabel = Globals.Settings.labels.Find(l => l.Key == "ContattiEmailNoCorretta");
                ContattiCompilareCampiLabel = Globals.Settings.labels.Find(l => l.Key == "ContattiCompilareCampi");
                ContattiCheckPrivacyLabel = Globals.Settings.labels.Find(l => l.Key == "ContattiCheckPrivacy");
                AttenzioneLabel = Globals.Settings.labels.Find(l => l.Key == "Attenzione");
                NoConnessioneLabel = Globals.Settings.labels.Find(l => l.Key == "NoConnessione");
                ContattiTitleLabel = Globals.Settings.labels.Find(l => l.Key == "ContattiTitle");
                ContattiSubtitleLabel = Globals.Settings.labels.Find(l => l.Key == "ContattiSubtitle");
                ContattiFirstMiniTitleLabel = Globals.Settings.labels.Find(l => l.Key == "ContattiFirstMiniTitle");
                ContattiFirstMiniTextLabel = Globals.Settings.labels.Find(l => l.Key == "ContattiFirstMiniText");
                ContattiSecondMiniTitleLabel = Globals.Settings.labels.Find(l => l.Key == "ContattiSecondMiniTitle");
                ContattiSecondMiniTextLabel = Globals.Settings.labels.Find(l => l.Key == "ContattiSecondMiniText");
                ContattiThirdMiniTitleLabel = Globals.Settings.labels.Find(l => l.Key == "ContattiThirdMiniTitle");
                ContattiThirdMiniTextLabel = Globals.Settings.labels.Find(l => l.Key == "ContattiThirdMiniText");
            }
            MainTitle.Text = ContattiMainTitleLabel != null ? ContattiMainTitleLabel.Value : "Contatti";
            // Upper-casing and a trailing " *" mark required fields. Organization gets no star
            // because it is optional.
            NomeLabel.Text = ContattiNomeLabel != null ? ContattiNomeLabel.Value.ToUpper() + " *" : "NOME *";
            CognomeLabel.Text = ContattiCognomeLabel != null ? ContattiCognomeLabel.Value.ToUpper() + " *" : "COGNOME *";
            TelefonoLabel.Text = ContattiTelefonoLabel != null ? ContattiTelefonoLabel.Value.ToUpper() + " *" : "TELEFONO *";
            OrganizzazioneLabel.Text = ContattiOrganizzazioneLabel != null ? ContattiOrganizzazioneLabel.Value.ToUpper() : "ORGANIZZAZIONE";
            OggettoLabel.Text = ContattiOggettoLabel != null ? ContattiOggettoLabel.Value.ToUpper() + " *" : "OGGETTO *";
            MessaggioLabel.Text = ContattiMessaggioLabel != null ? ContattiMessaggioLabel.Value.ToUpper() + " *" : "MESSAGGIO *";
            // Keyed by display text so the picker can show the keys and the handler can map the
            // selection back to a code. The display texts must be distinct, because the collection
            // initializer throws on a duplicate key. The placeholder maps to an empty code.
            pickerOptions = new Dictionary<string, string>
            {
                {
                    ContattiOggettoDefaultLabel != null ? ContattiOggettoDefaultLabel.Value.ToUpper() : "Seleziona una opzione",
                    ""
                },
                {
                    ContattiOggettoVoceTariffeLabel != null ? ContattiOggettoVoceTariffeLabel.Value.ToUpper() : "Tariffe, abbonamenti e pedaggio",
                    "contactsTariffe"
                },
                {
                    ContattiOggettoVoceReclamiLabel != null ? ContattiOggettoVoceReclamiLabel.Value.ToUpper() : "Reclami e suggerimenti",
                    "contactsReclami"
                },
                {
                    ContattiOggettoVoceLavoraConNoiLabel != null ? ContattiOggettoVoceLavoraConNoiLabel.Value.ToUpper() : "Lavora con noi",
                    "contactsLavoraConNoi"
                },
                {
                    ContattiOggettoVoceAltroLabel != null ? ContattiOggettoVoceAltroLabel.Value.ToUpper() : "Altre info",
                    "contactsAltro"
                }
            };
            foreach (string key in pickerOptions.Keys)
            {
                OggettoPicker.Items.Add(key);
            }
            // Starts on the placeholder, so a subject must be picked actively.
            OggettoPicker.SelectedIndex = 0;
            PrivacyLabel.Text = ContattiAccettoPrivacyLabel != null ? ContattiAccettoPrivacyLabel.Value : "Accetto la Privacy policy";
            btnInvia.Text = ContattiInviaLabel != null ? ContattiInviaLabel.Value : "Invia";
            // A missing or empty title hides the element rather than showing blank space. The
            // subtitle follows the same rule.
            if (ContattiTitleLabel != null)
            {
                if (!string.IsNullOrEmpty(ContattiTitleLabel.Value))
                {
                    Title.Text = ContattiTitleLabel.Value;
                }
                else
                {
                    Title.IsVisible = false;
                }
            }
            else
            {
                Title.IsVisible = false;
            }
            if (ContattiSubtitleLabel != null)
            {
                if (!string.IsNullOrEmpty(ContattiSubtitleLabel.Value))
                {
                    Subtitle.Text = ContattiSubtitleLabel.Value;
                }
                else
                {
                    Subtitle.IsVisible = false;
                }
            }
            else
            {
                Subtitle.IsVisible = false;
            }
            // Unlike the title and subtitle, a missing label leaves the mini title and text as
            // defined in the XAML. Only an empty value hides them.
            if (ContattiFirstMiniTitleLabel != null)
            {
                if (!string.IsNullOrEmpty(ContattiFirstMiniTitleLabel.Value))
                {
                    FirstMiniTitle.Text = ContattiFirstMiniTitleLabel.Value;
                }
                else
                {
                    FirstMiniTitle.IsVisible = false;
                }
            }
            if (ContattiFirstMiniTextLabel != null)
            {
                if (!string.IsNullOrEmpty(ContattiFirstMiniTextLabel.Value))
                {
                    FirstMiniText.Text = ContattiFirstMiniTextLabel.Value;
                }
                else
                {
                    FirstMiniText.IsVisible = false;
                }
            }
            if (ContattiSecondMiniTitleLabel != null)
            {
                if (!string.IsNullOrEmpty(ContattiSecondMiniTitleLabel.Value))
                {
                    SecondMiniTitle.Text = ContattiSecondMiniTitleLabel.Value;
                }
                else
                {
                    SecondMiniTitle.IsVisible = false;
                }
            }
            if (ContattiSecondMiniTextLabel != null)
            {
                if (!string.IsNullOrEmpty(ContattiSecondMiniTextLabel.Value))
                {
                    SecondMiniText.Text = ContattiSecondMiniTextLabel.Value;
                }
                else
                {
                    SecondMiniText.IsVisible = false;
                }
            }
            if (ContattiThirdMiniTitleLabel != null)
            {
                if (!string.IsNullOrEmpty(ContattiThirdMiniTitleLabel.Value))
                {
                    ThirdMiniTitle.Text = ContattiThirdMiniTitleLabel.Value;
                }
                else
                {
                    ThirdMiniTitle.IsVisible = false;
                }
            }
            if (ContattiThirdMiniTextLabel != null)
            {
                if (!string.IsNullOrEmpty(ContattiThirdMiniTextLabel.Value))
                {
                    ThirdMiniText.Text = ContattiThirdMiniTextLabel.Value;
                }
                else
                {
                    ThirdMiniText.IsVisible = false;
                }
            }
        }

        async void SendClicked(object sender, EventArgs e)
        {
            // Checks run in a fixed order: required fields, then e-mail format, then privacy
            // consent. Only the first failure is shown. Organization is optional and is not
            // checked here. The subject is checked through oggettoText, which stays empty while
            // the placeholder is selected.
            if (string.IsNullOrWhiteSpace(entryName.Text) ||
                string.IsNullOrWhiteSpace(entrySurname.Text) ||
                string.IsNullOrWhiteSpace(entryEmail.Text) ||
                string.IsNullOrWhiteSpace(entryTelephone.Text) ||
                string.IsNullOrWhiteSpace(oggettoText) ||
                string.IsNullOrWhiteSpace(editorMessaggio.Text))
            {
                lblMessage.IsVisible = true;
                lblMessage.TextColor = Color.Red;
                lblMessage.Text = ContattiCompilareCampiLabel != null ? ContattiCompilareCampiLabel.Value : "Compila tutti i campi obbligatori (*).";
            }
            else if (!IsValidEmail(entryEmail.Text))
            {
                lblMessage.IsVisible = true;
                lblMessage.TextColor = Color.Red;
                lblMessage.Text = ContattiEmailNoCorrettaLabel != null ? ContattiEmailNoCorrettaLabel.Value : "Email non corretta.";
            }
            else if (swPrivacy.IsToggled == false)
            {
                lblMessage.IsVisible = true;
                lblMessage.TextColor = Color.Red;
                lblMessage.Text = ContattiCheckPrivacyLabel != null ? ContattiCheckPrivacyLabel.Value : "Check privacy obbligatorio.";
            }
            else
            {
                lblMessage.IsVisible = false;
                lblMessage.Text = "";
                // The send button stays hidden while the request runs, so the form cannot be
                // submitted twice. Every path below shows it again.
                btnInvia.IsVisible = false;
                if (Globals.IsConnected)
                {
                    // The loader is scaled in over 500 ms before it starts spinning. On completion
                    // it is scaled out the same way.
                    await activityLoader.ScaleTo(1, 500, Easing.SinOut);
                    activityLoader.IsRunning = true;
                    activityLoader.IsVisible = true;
                    string lang = Globals.Settings.appLanguage;
                    Api instance = Api.Instance;
                    // Fields are trimmed before sending. Nulls cannot reach this point because the
                    // blank check above already stopped them.
                    var values2 = new List<KeyValuePair<string, string>>()
                        {
                            new KeyValuePair<string, string>("name", (entryName.Text == null ? entryName.Text : entryName.Text.Trim())),
                            new KeyValuePair<string, string>("surname", (entrySurname.Text == null ? entrySurname.Text : entrySurname.Text.Trim())),
                            new KeyValuePair<string, string>("email",  (entryEmail.Text == null ? entryEmail.Text : entryEmail.Text.Trim())),
                            new KeyValuePair<string, string>("tel",  (entryTelephone.Text == null ? entryTelephone.Text : entryTelephone.Text.Trim()))
                        };
                    // The organization key is added only when the user typed something, so an
                    // empty value is never posted.
                    if (!string.IsNullOrWhiteSpace(entryOrganizzazione.Text))
                    {
                        values2.Add(new KeyValuePair<string, string>("organization", (entryOrganizzazione.Text == null ? entryOrganizzazione.Text : entryOrganizzazione.Text.Trim())));
                    }
                    values2.Add(new KeyValuePair<string, string>("subject", oggettoValue));
                    values2.Add(new KeyValuePair<string, string>("message", (editorMessaggio.Text == null ? editorMessaggio.Text : editorMessaggio.Text.Trim())));
                    // bool.ToString yields "True" here, since this branch runs only when the
                    // switch is on.
                    values2.Add(new KeyValuePair<string, string>("privacy", swPrivacy.IsToggled.ToString()));
                    // Builds a relative path such as
                    // "contacts?lang=it&cat=<channel>&key=<apiKey>". The body is form-url-encoded,
                    // not JSON.
                    var retVal = await instance.POSTJsonObject(string.Concat(new string[]
                    {
                            "contacts?lang=",
                            lang,
                            "&cat=",
                            Globals.Settings.channelId,
                            "&key=",
                            Globals.Settings.apiKey
                    }), new FormUrlEncodedContent(values2));
                    await activityLoader.ScaleTo(0, 500, Easing.SinOut);
                    activityLoader.IsRunning = false;
                    activityLoader.IsVisible = false;
                    btnInvia.IsVisible = true;
                    lblMessage.IsVisible = true;
                    lblMessage.TextColor = Color.Black;
                    // A reply whose status is anything other than "KO" counts as success, and the
                    // server's own message is shown. Result text uses black; validation errors use
                    // red.
                    if (retVal != null && retVal["status"].ToString() != "KO")
                    {
                        lblMessage.Text = retVal["message"].ToString();
                    }
                    else if (retVal == null)
                    {
                        lblMessage.Text = ContattiCompilareCampiLabel != null ? ContattiCompilareCampiLabel.Value : "Compila tutti i campi obbligatori (*).";
                    }
                    else if (retVal["message"] != null)
                    {
                        lblMessage.Text = retVal["message"].ToString();
                    }
                    else
                    {
                        lblMessage.Text = ContattiCompilareCampiLabel != null ? ContattiCompilareCampiLabel.Value : "Compila tutti i campi obbligatori (*).";
                    }
                }
                else
                {
                    lblMessage.IsVisible = true;
                    lblMessage.TextColor = Color.Red;
                    lblMessage.Text = NoConnessioneLabel != null ? NoConnessioneLabel.Value : "Nessuna connessione a Internet rilevata";
                    btnInvia.IsVisible = true;
                }
            }
        }

        /// <summary>
        /// Index 0 is the placeholder entry. It clears both subject fields, so the required-field
        /// check in SendClicked treats "no subject" as missing.
        /// </summary>
        void OggettoPicker_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (OggettoPicker.SelectedIndex == 0)
            {
                oggettoText = "";
                oggettoValue = "";
                return;
            }
            oggettoText = OggettoPicker.Items[OggettoPicker.SelectedIndex];
            // Maps the shown (upper-cased, localized) text back to the fixed code the service
            // receives, e.g. the Tariffe item gives "contactsTariffe".
            oggettoValue = pickerOptions.First(x => x.Key == oggettoText).Value;
        }

        async void CloseView_Tapped(object sender, EventArgs e)
        {
            // Views are reloaded before navigating to the main page, so the main page is reached
            // with refreshed views.
            MessagingCenter.Send<App, string>(Application.Current as App, "ReloadViews", "");
            MessagingCenter.Send<App, string>(Application.Current as App, "GoToMainPage", "");
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Re-applied on every appearance, so the navigation bar is shown whenever this page
            // comes to the front.
            NavigationPage.SetHasNavigationBar(this, true);
        }

        /// <summary>
        /// The whole form is cleared on leaving, so the page starts fresh the next time it is
        /// shown. The subject fields are reset explicitly as well as the picker index, so no stale
        /// subject survives even if the picker handler does not run. The message colour goes back
        /// to red, the colour validation errors use.
        /// </summary>
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            entryName.Text = "";
            entrySurname.Text = "";
            entryEmail.Text = "";
            entryTelephone.Text = "";
            entryOrganizzazione.Text = "";
            OggettoPicker.SelectedIndex = 0;
            oggettoText = "";
            oggettoValue = "";
            editorMessaggio.Text = "";
            swPrivacy.IsToggled = false;
            lblMessage.IsVisible = false;
            lblMessage.TextColor = Color.Red;
            lblMessage.Text = "";
            if (!btnInvia.IsVisible)
                btnInvia.IsVisible = true;
        }

        bool IsValidEmail(string email)
        {
            try
            {
                var addr = new System.Net.Mail.MailAddress(email);
                return addr.Address == email;
            }
            catch
            {
                return false;
            }
        }
	}
}
