using BriteDex.Classes;
using BriteDex.Models;
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BriteDex.Views
{
    public partial class ContactPage : ContentPage
    {
        /// <summary>
        /// Handles the send tap by checking required fields, then privacy consent, then e-mail
        /// format, then connectivity, in that order. Each failing branch re-enables the button and
        /// hides the loader, so the form can be submitted again.
        /// </summary>
        async void Invia_Clicked(System.Object sender, System.EventArgs e)
        {
            // The button is disabled before the await so a second tap can't send a duplicate
            // request while one is in flight.
            btnInvia.IsEnabled = false;
            activityLoader.IsVisible = true;
            lblMessage.IsVisible = false;

            // The organisation field isn't checked, so it's optional and may be sent as null. The
            // subject counts as chosen only when oggettoValue is non-empty.
            if (!string.IsNullOrEmpty(entryName.Text) && !string.IsNullOrEmpty(entrySurname.Text) && !string.IsNullOrEmpty(entryEmail.Text)
                && !string.IsNullOrEmpty(entryTelephone.Text) && !string.IsNullOrEmpty(oggettoValue) && !string.IsNullOrEmpty(editorMessaggio.Text))
            {
                if (swPrivacy.IsToggled)
                {
                    if (IsValidEmail(entryEmail.Text))
                    {
                        //Composizione oggetto mail
                        string _mailObject = $"Richiesta contatti APP";
                        // The selected subject's text is appended to the fixed prefix, for example
                        // "Richiesta contatti APP - Preventivo". Without one, only the prefix is
                        // sent.
                        if (!string.IsNullOrEmpty(oggettoText))
                            _mailObject = $"Richiesta contatti APP - {oggettoText}";

                        if (Utils.AppIsOnline())
                        {
                            // The current culture name, such as "it-IT", is passed along with the
                            // request.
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

                            // On success the button stays hidden, so the same form can't be sent
                            // twice. On failure it's re-enabled for a retry.
                            if (message.status == true)
                            {
                                lblMessage.TextColor = Color.Green;
                                btnInvia.IsVisible = false;
                                activityLoader.IsVisible = false;
                            }
                            else
                            {
                                btnInvia.IsEnabled = true;
                                activityLoader.IsVisible = false;
                            }
                            lblMessage.IsVisible = true;
                            // The text shown in both cases comes from the server's response
                            // description.
                            lblMessage.Text = message.description;

                        } 
                        else 
                        {
                            btnInvia.IsEnabled = true;
                            activityLoader.IsVisible = false;
                            // Each label falls back to Italian text when its localized value is
                            // missing.
                            await DisplayAlert(AttenzioneLabel?.Value ?? "Attenzione", NoConnessioneLabel?.Value ?? "Il dispositivo non è connesso ad internet. La richiesta non può essere inoltrata.", "Ok");
                        }
                    }
                    else
                    {
                        btnInvia.IsEnabled = true;
                        activityLoader.IsVisible = false;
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
    }
}
