using System;
using System.Globalization;
using BriteDex.Classes;
using BriteDex.Controls;
using BriteDex.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BriteDex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RegistrationPage : ContentPage
    {
        /// <summary>
        /// Checks run in a fixed order, and only the first failing check shows its message. Every
        /// failing branch re-enables the button and hides the loader.
        /// </summary>
        async void btnSalva_Tapped(object sender, EventArgs e)
        {
            // The button stays disabled while the request is pending, so a second tap can't send a
            // duplicate registration.
            btnSalva.IsEnabled = false;
            activityLoader.IsVisible = true;
            lblMessage.IsVisible = false;

            // Nothing below runs unless both a travel profile and a vehicle have a positive id.
            if (profileId > 0 && vehicleId > 0)
            {
                // A field holding only spaces still passes this check, because IsNullOrEmpty does
                // not trim.
                if (!string.IsNullOrEmpty(entryName.Text) && !string.IsNullOrEmpty(entrySurname.Text) && !string.IsNullOrEmpty(entryEmail.Text) && !string.IsNullOrEmpty(entryPassword.Text) && !string.IsNullOrEmpty(entryConfirmPassword.Text))
                {
                    if (swPrivacy.IsToggled)
                    {
                        if (IsValidEmail(entryEmail.Text))
                        {
                            // The comparison is exact and case-sensitive, so a trailing space in
                            // one box makes the passwords differ.
                            if (entryPassword.Text == entryConfirmPassword.Text)
                            {
                                // The connection is checked only after every local check has
                                // passed, so offline users still see field errors first.
                                if (Utils.AppIsOnline())
                                {
                                    // This is a plain email account, so all social login ids are
                                    // left empty and LoginSocial is false.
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

                                    // The current culture is sent both inside the user and as a
                                    // separate argument.
                                    Message _message = await ApiCalls.RegisterAsync(_user, CultureInfo.CurrentCulture.Name);
                                    if (_message.status)
                                    {
                                        lblMessage.TextColor = Xamarin.Forms.Color.Green;
                                        // On success the button is hidden rather than re-enabled,
                                        // so the same account can't be submitted again from this
                                        // page.
                                        btnSalva.IsVisible = false;
                                        activityLoader.IsVisible = false;
                                    }
                                    else
                                    {
                                        btnSalva.IsEnabled = true;
                                        activityLoader.IsVisible = false;
                                    }

                                    // The service's description is shown whether the call
                                    // succeeded or failed. Only success turns the text green.
                                    lblMessage.IsVisible = true;
                                    lblMessage.Text = _message.description;
                                }
                                else
                                {
                                    btnSalva.IsEnabled = true;
                                    activityLoader.IsVisible = false;
                                    // Localized labels may be null, so each falls back to a
                                    // built-in Italian text.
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
        }
    }
}
