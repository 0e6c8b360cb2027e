/*
 * Handles email-and-password sign-in on a modal page. At construction it looks up localized texts
 * in the settings label list, falling back to built-in Italian strings. On the login tap it checks
 * the fields, the email format and connectivity, then calls the login API. On success the returned
 * user data is serialized to JSON and saved with login flags in the application properties, read
 * back to greet the user, and the modal is popped. A recovery button opens a web page, and closing
 * sends a reload message before popping.
 */
using BriteDex.Classes;
using BriteDex.Controls;
using BriteDex.Models;
using Nancy.Json;
using System;
using System.Globalization;
using System.Net.Mail;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BriteDex.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class LoginRegularPage : ContentPage
	{
		/// <summary>
		/// Writes the API's user data into the stored "User" property as JSON and later reads it
		/// back.
		/// </summary>
		readonly JavaScriptSerializer js = new JavaScriptSerializer();

		Labels LoginDimenticataPasswordLabel;
		Labels LoginBenvenutoLabel;
		Labels LoginEmailNoCorrettaLabel;
		Labels LoginCompilareCampiLabel;
		Labels AttenzioneLabel;
		Labels NoConnessioneLabel;

		public LoginRegularPage()
		{
			InitializeComponent();


			// The label fields stay null when the list is missing or empty, or when Find has no
			// match for a key; every use below then falls back to its hard-coded text.
			if (Globals.Settings.labels != null && Globals.Settings.labels.Count > 0)
			{
				LoginDimenticataPasswordLabel = Globals.Settings.labels.Find(l => l.Key == "LoginDimenticataPassword");
				LoginBenvenutoLabel = Globals.Settings.labels.Find(l => l.Key == "LoginBenvenuto");
				LoginEmailNoCorrettaLabel = Globals.Settings.labels.Find(l => l.Key == "LoginEmailNoCorretta");
				LoginCompilareCampiLabel = Globals.Settings.labels.Find(l => l.Key == "LoginCompilareCampi");
				AttenzioneLabel = Globals.Settings.labels.Find(l => l.Key == "Attenzione");
				NoConnessioneLabel = Globals.Settings.labels.Find(l => l.Key == "NoConnessione");
			}

			RecoverPswButton.Text = LoginDimenticataPasswordLabel != null ? LoginDimenticataPasswordLabel.Value : "Hai dimendicato la password?";

			if (Device.RuntimePlatform == Device.Android)
			{
				activityLoader.TranslationY = -57.5;
			}
		}

		async void LoginClicked(object sender, EventArgs e)
		{
			activityLoader.IsVisible = true;
			lblMessage.IsVisible = false;
			if (!string.IsNullOrEmpty(entryEmail.Text) && !string.IsNullOrEmpty(entryPassword.Text))
			{
				if (IsValidEmail(entryEmail.Text))
				{
					if (Utils.AppIsOnline())
					{
						User user = new User
						{
							Email = entryEmail.Text,
							Password = entryPassword.Text,
							LoginSocial = false
						};
						// Whatever the outcome, response.description is shown in lblMessage
						// afterwards, including after a successful login and pop.
						Message response = await ApiCalls.LoginAsync(user);
						if (response.status)
						{
							Xamarin.Forms.Application.Current.Properties["IsLoggedIn"] = true;
							Xamarin.Forms.Application.Current.Properties["LoggedWith"] = "il";
							var userJson = js.Serialize(response.dati);

							Xamarin.Forms.Application.Current.Properties["User"] = userJson;
							await Xamarin.Forms.Application.Current.SavePropertiesAsync();

							// The greeting takes FirstName and LastName from the JSON just saved,
							// not from the submitted credentials, so it reflects what was
							// persisted.
							user = js.Deserialize<User>((string)Xamarin.Forms.Application.Current.Properties["User"]);
							await DisplayAlert(null,
								(LoginBenvenutoLabel != null ? LoginBenvenutoLabel.Value : "Benvenuto") + " " +
								user.FirstName + " " + user.LastName,
								"Ok");

							NavigationPage.SetHasNavigationBar(this, true);

							await Navigation.PopModalAsync();
						}
						else
						{
							btnLogin.IsEnabled = true;
							activityLoader.IsVisible = false;
						}
						lblMessage.IsVisible = true;
						lblMessage.Text = response.description;
					}
					else
					{
						activityLoader.IsVisible = false;
						await DisplayAlert(AttenzioneLabel != null ? AttenzioneLabel.Value : "Attenzione",
							NoConnessioneLabel != null ? NoConnessioneLabel.Value : "Il dispositivo non è connesso ad internet. La richiesta non può essere inoltrata.",
							"Ok");
					}
				}
				else
				{
					btnLogin.IsEnabled = true;
					activityLoader.IsVisible = false;
					lblMessage.Text = LoginEmailNoCorrettaLabel != null ? LoginEmailNoCorrettaLabel.Value : "L'email non è corretta.";
					lblMessage.IsVisible = true;
				}
			}
			else
			{
				btnLogin.IsEnabled = true;
				activityLoader.IsVisible = false;
				lblMessage.Text = LoginCompilareCampiLabel != null ? LoginCompilareCampiLabel.Value : "Compilare tutti i campi.";
				lblMessage.IsVisible = true;
			}
		}

		private async void RecoverPswButton_Clicked(object sender, EventArgs e)
		{
			// The title depends on the exact culture name: "it-IT" gives Italian, "fr-FR" gives
			// French, and any other culture, including "it-CH", gives English.
			await Navigation.PushAsync(new WebViewPage(
				CultureInfo.CurrentCulture.Name == "it-IT" ? "Recupera password" : CultureInfo.CurrentCulture.Name == "fr-FR" ? "Récupérez votre mot de passe" : "Recover password",
				ApiCalls.UrlRecoveryPassword));
		}

		bool IsValidEmail(string email)
		{
			try
			{
				var addr = new MailAddress(email);
				return addr.Address == email;
			}
			catch
			{
				return false;
			}
		}

		protected override void OnDisappearing()
		{
			base.OnDisappearing();
		}

		// Chiude la pagina e torna indietro
		async void CloseView_Tapped(object sender, EventArgs e)
		{
			// Broadcasts "ReloadViews" with the App as sender and an empty argument before
			// leaving, so subscribers can refresh.
			MessagingCenter.Send((App)Application.Current, "ReloadViews", "");
			await Navigation.PopModalAsync();
		}
	}
}
