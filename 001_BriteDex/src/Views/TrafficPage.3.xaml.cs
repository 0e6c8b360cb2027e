using System;
using System.Globalization;
using Microsoft.AppCenter.Crashes;
using BriteDex.Classes;
using BriteDex.Controls;
using BriteDex.Models;
using BriteDex.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BriteDex.Views
{
	public partial class TrafficPage : ContentPage
	{
		/// <summary>
		/// Toggles the banner between its two positions. Only the left margin changes, from -64 to
		/// -306, to slide it in or out. The top margin differs per platform: -124 on Android, -114
		/// elsewhere.
		/// </summary>
		private void setPopupBannerHp()
		{
			if (popupBannerOpen)
			{
				popupBannerOpen = false;
				if (Xamarin.Forms.Device.RuntimePlatform == "Android")
					frPopup.Margin = new Thickness(-64, -124, 0, 0);
				else
					frPopup.Margin = new Thickness(-64, -114, 0, 0);
			}
			else
			{
				popupBannerOpen = true;
				if (Xamarin.Forms.Device.RuntimePlatform == "Android")
					frPopup.Margin = new Thickness(-306, -124, 0, 0);
				else
					frPopup.Margin = new Thickness(-306, -114, 0, 0);
			}
		}

		/// <summary>
		/// Expects the wait as "0H:MM": the hour is the single digit at index 1 and the minutes are
		/// at index 3–4. For example, "01:45" gives 1 h 45 min, which is red. Up to 30 min is
		/// green, 31–60 is yellow, 61–120 is red, and anything longer is black. A shorter or
		/// non-numeric string throws.
		/// </summary>
		string GetColorAttesa(string tempo)
		{
			string retVal = "green";
			
			int h = int.Parse(tempo.Substring(1, 1));
			int m = int.Parse(tempo.Substring(3, 2));

			if ((h == 0 && m <= 30)) retVal = "green";
			else if ((h == 0 && m > 30) || (h == 1 && m == 0)) retVal = "yellow";
			else if ((h == 1 && m > 0) || (h == 2 && m == 0)) retVal = "red";
			else retVal = "black";
			return retVal;
		}

		/// <summary>
		/// Uses the same parsing and thresholds as GetColorAttesa, so keep the two in step. It
		/// returns the pin image name instead of a colour.
		/// </summary>
		string GetColorAttesaPin(string tempo)
		{
			string retVal = "pin_green.png";

			int h = int.Parse(tempo.Substring(1, 1));
			int m = int.Parse(tempo.Substring(3, 2));

			if ((h == 0 && m <= 30)) retVal = "pin_green.png";
			else if ((h == 0 && m > 30) || (h == 1 && m == 0)) retVal = "pin_yellow.png";
			else if ((h == 1 && m > 0) || (h == 2 && m == 0)) retVal = "pin_red.png";
			else retVal = "pin_black.png";
			return retVal;
		}

		/// <summary>
		/// Builds the text for every entry but returns as soon as one matches tipo and lato. Only
		/// types "A"/"P" with ids "fra"/"ita" can match. With no match it returns the last entry's
		/// text, and with an empty list it returns "".
		/// </summary>
		string GetMessage(string tipo, string lato)
		{
			string messaggio = "";

			foreach (var waiting in Globals.Settings.map.temps.equipements.equipement)
			{
				int h = int.Parse(waiting.temps.Substring(1, 1));
				int m = int.Parse(waiting.temps.Substring(3, 2));

				messaggio = (TrafficoTempoAttesaLabel != null ? TrafficoTempoAttesaLabel.Value : "Tempo di attesa stimato") + ": ";
				string tempo_h = "";
				// A zero part is left out. For example, "02:05" gives "2 hours e 5 minutes" in
				// English, and "00:00" gives the no-traffic label.
				if (h != 0)
				{
					if (h == 1)
					{
						tempo_h = tempo_h + h + (CultureInfo.CurrentCulture.Name == "it-IT" ? " ora" : (CultureInfo.CurrentCulture.Name == "fr-FR" ? " heure" : " hour"));
					}
					else
					{
						tempo_h = tempo_h + h + (CultureInfo.CurrentCulture.Name == "it-IT" ? " ore" : (CultureInfo.CurrentCulture.Name == "fr-FR" ? " heures" : " hours"));
					}


				}
				string tempo_m = "";
				if (m != 0)
				{
					if (m == 1)
					{
						// Any culture other than it-IT, French included, gets the English
						// "minute"/"minutes".
						tempo_m = tempo_m + m + (CultureInfo.CurrentCulture.Name == "it-IT" ? " minuto" : " minute");
					}
					else
					{
						tempo_m = tempo_m + m + (CultureInfo.CurrentCulture.Name == "it-IT" ? " minuti" : " minutes");
					}
				}

				// The joiner is only needed when there is an hour part to join.
				string e = tempo_h == "" ? "" : " e ";

				if (tempo_h == "" && tempo_m == "")
				{
					messaggio += TrafficoNoTrafficoLabel != null ? TrafficoNoTrafficoLabel.Value : "nessuno";
				}
				else if (tempo_h == "")
				{
					messaggio += tempo_m;
				}
				else if (tempo_m == "")
				{
					messaggio += tempo_h;
				}
				else
				{
					messaggio += tempo_h + e + tempo_m;
				}

				if (waiting.type == "A" && waiting.id == "fra" && waiting.type == tipo && waiting.id == lato)
				{
					return messaggio;
				}
				if (waiting.type == "P" && waiting.id == "fra" && waiting.type == tipo && waiting.id == lato)
				{
					return messaggio;
				}
				if (waiting.type == "A" && waiting.id == "ita" && waiting.type == tipo && waiting.id == lato)
				{
					return messaggio;
				}
				if (waiting.type == "P" && waiting.id == "ita" && waiting.type == tipo && waiting.id == lato)
				{
					return messaggio;
				}
			}

			return messaggio;
		}

		async void ProfileClicked(object sender, EventArgs e)
		{
			// The cast throws if "IsLoggedIn" was never stored in Properties.
			if ((bool)Application.Current.Properties["IsLoggedIn"])
			{
				await this.Navigation.PushAsync(new ProfilePage());
			}
			else
			{
				await this.Navigation.PushModalAsync(new NavigationPage(new LoginPage()));
			}
		}

		async void ReserveClicked(object sender, EventArgs e)
		{
			if ((bool)Application.Current.Properties["IsLoggedIn"])
			{
				await this.Navigation.PushModalAsync(new NavigationPage(new ReservationPage()));
			}
			else
			{
				await this.Navigation.PushModalAsync(new NavigationPage(new LoginPage()));
			}
		}

		void CenterButton_Clicked(object sender, EventArgs e)
		{
			centerMap();
		}

		async void ReloadButton_Clicked(object sender, EventArgs e)
		{
			if (Utils.AppIsOnline())
			{
				bool updated = await Utils.UpdateSettings();
				// False is shown to the user as "already up to date".
				if (updated == true)
				{
					await this.DisplayAlert("", AppAggiornataLabel != null ? AppAggiornataLabel.Value : "Aggiornamento riuscito.", "Ok");
				}
				else
				{
					await this.DisplayAlert("", AppGiaAggiornataLabel != null ? AppGiaAggiornataLabel.Value : "L'app è già aggiornata.", "Ok");
				}
			}
			else
			{
				await this.DisplayAlert(AttenzioneLabel != null ? AttenzioneLabel.Value : "Attenzione", NoConnessioneLabel != null ? NoConnessioneLabel.Value : "Il dispositivo non è connesso ad internet. La richiesta non può essere inoltrata.", "Ok");
			}
		}

		async void NewsButton_Clicked(object sender, EventArgs e)
		{
			NewsCustomButton btn = sender as NewsCustomButton;
			// The button's Id is used directly as an index into the event list, so it must stay
			// within range.
			string nome = Globals.Settings.map.evt.evenementTrafic.evenement[btn.Id].idLocalisant.ToUpper() + " - " + Globals.Settings.map.evt.evenementTrafic.evenement[btn.Id].type;
			await this.Navigation.PushAsync(new GenericAlertDetailPage(nome, Globals.Settings.map.evt.evenementTrafic.evenement[btn.Id].synthese.ligneString, false, false));
		}

		async void NewsLabel_Tapped(object sender, EventArgs e)
		{
			Label lbl = sender as Label;
			int situazione_id = 0;
			// If ClassId does not parse, situazione_id stays 0 and the first event opens.
			int.TryParse(lbl.ClassId, out situazione_id);
			string nome = Globals.Settings.map.evt.evenementTrafic.evenement[situazione_id].idLocalisant.ToUpper() + " - " + Globals.Settings.map.evt.evenementTrafic.evenement[situazione_id].type;
			await this.Navigation.PushAsync(new GenericAlertDetailPage(nome, Globals.Settings.map.evt.evenementTrafic.evenement[situazione_id].synthese.ligneString, false, false));
		}

		async void AlertsLabel_Tapped(object sender, EventArgs e)
		{
			string titolo = TrafficoAlertLabel != null ? TrafficoAlertLabel.Value : "Alert";
			await this.Navigation.PushAsync(new GenericAlertDetailPage(titolo, Globals.Settings.alerts, false, false));
		}

		void PopupBanner_Tapped(object sender, EventArgs e)
		{
			setPopupBannerHp();
		}

		void PopupBanner_Swiped(object sender, SwipedEventArgs e)
		{
			setPopupBannerHp();
		}

		async void PopupBannerLink_Tapped(object sender, EventArgs e)
		{
			// A missing link makes the tap do nothing.
			if (!string.IsNullOrEmpty(popupBannerLink))
			{
				await this.Navigation.PushAsync(new WebViewPage("News", popupBannerLink));
			}
		}
	}
}
