/*
 * Builds a contact form whose captions come from the shared label list in Globals.Settings.labels,
 * with Italian fallbacks when a key is absent. It sends the filled form through
 * ApiCalls.ContactAsync. The constructor resolves every label once into fields that are later
 * reused for messages in Invia_Clicked. The subject picker handler keeps oggettoText and
 * oggettoValue in step with the selection, and the send handler reads them. OnDisappearing clears
 * the form and these two fields, so each visit starts empty. Sending runs a fixed chain of checks:
 * required fields, then the privacy switch, then the email format, then connectivity.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BriteDex.Classes;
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
        /// <summary>
        /// Maps the picker's display text to the subject id sent to the server. The text is the key
        /// because the picker only hands back the selected text, and the id is found from it. Keys
        /// must be unique, since two equal label values would make the collection initializer
        /// throw.
        /// </summary>
        Dictionary<string, string> pickerOptions;
        public string fullText = "";
        /// <summary>
        /// Subject id and its display text for the current selection. Both are written together by
        /// OggettoPicker_SelectedIndexChanged, both are empty while the placeholder is selected,
        /// and both are reset in OnDisappearing.
        /// </summary>
        string oggettoValue = "";
        string oggettoText = "";
        /// <summary>
        /// Each Labels field is resolved once in the constructor. It stays null when the settings
        /// hold no labels or no entry has its key, so every use below either tests for null or uses
        /// ?. with a fallback.
        /// </summary>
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
            // With no label list at all, every field stays null and the whole page falls back to
            // the hard-coded Italian captions.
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
            // A trailing " *" marks the fields that Invia_Clicked requires. Organizzazione has
            // none because it is sent but never checked.
            NomeLabel.Text = ContattiNomeLabel != null ? ContattiNomeLabel.Value.ToUpper() + " *" : "NOME *";
            CognomeLabel.Text = ContattiCognomeLabel != null ? ContattiCognomeLabel.Value.ToUpper() + " *" : "COGNOME *";
            TelefonoLabel.Text = ContattiTelefonoLabel != null ? ContattiTelefonoLabel.Value.ToUpper() + " *" : "TELEFONO *";
            OrganizzazioneLabel.Text = ContattiOrganizzazioneLabel != null ? ContattiOrganizzazioneLabel.Value.ToUpper() : "ORGANIZZAZIONE";
            OggettoLabel.Text = ContattiOggettoLabel != null ? ContattiOggettoLabel.Value.ToUpper() + " *" : "OGGETTO *";
            MessaggioLabel.Text = ContattiMessaggioLabel != null ? ContattiMessaggioLabel.Value.ToUpper() + " *" : "MESSAGGIO *";
            // Localized option texts are upper-cased, but the fallback texts are not. The first
            // entry carries an empty id, which makes it act as the "nothing chosen" placeholder.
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
            // Items are added in key order, and OggettoPicker_SelectedIndexChanged assumes index 0
            // is the placeholder added first.
            foreach (string key in pickerOptions.Keys)
            {
                OggettoPicker.Items.Add(key);
            }
            // Starts on the placeholder, so no subject counts as chosen until the user picks one.
            OggettoPicker.SelectedIndex = 0;
            PrivacyLabel.Text = ContattiAccettoPrivacyLabel != null ? ContattiAccettoPrivacyLabel.Value : "Accetto la Privacy policy";
            btnInvia.Text = ContattiInviaLabel != null ? ContattiInviaLabel.Value : "Invia";
            // Title and Subtitle are hidden both when the label is missing and when its value is
            // empty.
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
            // The three mini title/text pairs are hidden only when the label exists with an empty
            // value. A missing label leaves the element as declared in the XAML.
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

        /// <summary>
        /// Checks the form and sends it. The button is disabled and the loader shown before any
        /// awaiting, so a second tap cannot start a parallel request. Every branch that does not
        /// end in success turns both back.
        /// </summary>
        async void Invia_Clicked(System.Object sender, System.EventArgs e)
        {
            btnInvia.IsEnabled = false;
            activityLoader.IsVisible = true;
            lblMessage.IsVisible = false;

            // Email and subject take part in the required check even though their captions are not
            // built with " *" here. The subject counts through oggettoValue, so the placeholder
            // option fails this test.
            if (!string.IsNullOrEmpty(entryName.Text) && !string.IsNullOrEmpty(entrySurname.Text) && !string.IsNullOrEmpty(entryEmail.Text)
                && !string.IsNullOrEmpty(entryTelephone.Text) && !string.IsNullOrEmpty(oggettoValue) && !string.IsNullOrEmpty(editorMessaggio.Text))
            {
                // The privacy switch is checked only after all required fields are present. As a
                // result, an incomplete form always shows the "compile all fields" message first.
                if (swPrivacy.IsToggled)
                {
                    // Format is checked before connectivity, so a malformed address is reported
                    // even when offline.
                    if (IsValidEmail(entryEmail.Text))
                    {
                        //Composizione oggetto mail
                        string _mailObject = $"Richiesta contatti APP";
                        // For example, picking the Reclami option gives "Richiesta contatti APP -
                        // " followed by that option's displayed text, upper-cased if it came from
                        // the labels. Whenever oggettoValue passed the check above, oggettoText
                        // was set alongside it.
                        if (!string.IsNullOrEmpty(oggettoText))
                            _mailObject = $"Richiesta contatti APP - {oggettoText}";

                        if (Utils.AppIsOnline())
                        {
                            // The current culture name, for example "it-IT", is passed alongside
                            // the contact data. Organizzazione may be null or empty here.
                            Message message = await ApiCalls.ContactAsync(new Contact
                            {
                                Company = entryOrganizzazione.Text,
                                Email = entryEmail.Text,
                                Firstname = entryName.Text,
                                Lastname = entrySurname.Text,
                                Message = editorMessaggio.Text,
                                Phone = entryTelephone.Text,
                                Privacy = swPrivacy.IsToggled,
                                Subject = _mailObject,
                                SubjectId = oggettoValue
                            }, System.Globalization.CultureInfo.CurrentCulture.Name);

                            // On success the button is hidden rather than re-enabled, so the same
                            // form cannot be sent twice. OnDisappearing makes it visible again.
                            if (message.status)
                            {
                                // The success color is green. OnDisappearing sets it back to red,
                                // the color used for the error texts on the next visit.
                                lblMessage.TextColor = Color.Green;
                                btnInvia.IsVisible = false;
                                activityLoader.IsVisible = false;
                            }
                            else
                            {
                                btnInvia.IsEnabled = true;
                                activityLoader.IsVisible = false;
                            }
                            // The server's description is shown in both outcomes, so the text the
                            // user sees comes from the response.
                            lblMessage.IsVisible = true;
                            lblMessage.Text = message.description;

                        } 
                        else 
                        {
                            btnInvia.IsEnabled = true;
                            activityLoader.IsVisible = false;
                            // The offline case uses an alert instead of lblMessage, with both
                            // texts falling back to Italian defaults.
                            await DisplayAlert(AttenzioneLabel?.Value ?? "Attenzione", NoConnessioneLabel?.Value ?? "Il dispositivo non è connesso ad internet. La richiesta non può essere inoltrata.", "Ok");
                        }
                    }
                    else
                    {
                        btnInvia.IsEnabled = true;
                        activityLoader.IsVisible = false;
                        // The fallback texts in these branches are used only when the matching
                        // label was not found in the constructor.
                        lblMessage.Text = ContattiEmailNoCorrettaLabel?.Value ?? "L'email non è corretta.";
                        lblMessage.IsVisible = true;
                    }
                }
                else
                {
                    btnInvia.IsEnabled = true;
                    activityLoader.IsVisible = false;
                    lblMessage.Text = ContattiCheckPrivacyLabel?.Value ?? "Accettare la privacy.";
                    lblMessage.IsVisible = true;
                }
            }
            else
            {
                btnInvia.IsEnabled = true;
                activityLoader.IsVisible = false;
                lblMessage.Text = ContattiCompilareCampiLabel?.Value ?? "Compilare tutti i campi.";
                lblMessage.IsVisible = true;
            }
        }

        /// <summary>
        /// Index 0 is the placeholder entry. It clears both subject fields, so the required-field
        /// check in Invia_Clicked treats "no subject" as missing.
        /// </summary>
        void OggettoPicker_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The handler also fires on the programmatic resets to 0 in the constructor and in
            // OnDisappearing.
            if (OggettoPicker.SelectedIndex == 0)
            {
                oggettoText = "";
                oggettoValue = "";
                return;
            }
            oggettoText = OggettoPicker.Items[OggettoPicker.SelectedIndex];
            // Finds the id by matching the displayed text against the dictionary keys. This works
            // because the picker items were filled from exactly those keys.
            oggettoValue = pickerOptions.First(x => x.Key == oggettoText).Value;
        }

        /// <summary>
        /// Sends two App-level messages in order: one asks for views to reload, then one asks for
        /// the main page. Whatever navigation happens is up to the subscribers of these messages.
        /// </summary>
        async void CloseView_Tapped(object sender, EventArgs e)
        {
            MessagingCenter.Send<App, string>(Application.Current as App, "ReloadViews", "");
            MessagingCenter.Send<App, string>(Application.Current as App, "GoToMainPage", "");
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Re-enables the navigation bar each time the page shows, in case another page turned
            // it off.
            NavigationPage.SetHasNavigationBar(this, true);
        }

        /// <summary>
        /// Clears every input, both subject fields and the message area, so a later visit does not
        /// show the previous data or result. It also restores the red message color and the send
        /// button that a successful send had hidden or disabled.
        /// </summary>
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            entryName.Text = "";
            entrySurname.Text = "";
            entryEmail.Text = "";
            entryTelephone.Text = "";
            entryOrganizzazione.Text = "";
            // The fields are cleared explicitly even if the picker handler runs for this reset, so
            // they stay empty either way.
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
            btnInvia.IsEnabled = true;
        }

        /// <summary>
        /// Parses the input as a mail address. A malformed string makes MailAddress throw, and the
        /// catch turns that into false.
        /// </summary>
        bool IsValidEmail(string email)
        {
            try
            {
                var addr = new System.Net.Mail.MailAddress(email);
                // Requiring the parsed Address to equal the input rejects strings that parse but
                // carry more than the bare address, such as a display name with the address in
                // angle brackets. Only a plain address passes.
                return addr.Address == email;
            }
            catch
            {
                return false;
            }
        }
	}
}
