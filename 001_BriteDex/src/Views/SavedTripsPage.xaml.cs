/*
 * Lists the signed-in user's saved trips and lets them open one. The constructor resolves
 * localized labels and restores the stored user. Each time the page appears while online, it
 * fetches the user's journey list and maps each journey into a Trip row bound to TripsList. The
 * trips list and the isFirstTime flag carry over between appearances, so later loads replace the
 * rows instead of appending to them. Tapping a row fetches that journey's details and opens the
 * reservation page. Closing the page broadcasts a reload message to the app.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using BriteDex.Classes;
using BriteDex.Models;
using Nancy.Json;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BriteDex.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class SavedTripsPage : ContentPage
	{
		/// <summary>
		/// Deserialized from the "User" application property; stays null when none is stored.
		/// </summary>
		User u;
		List<Trip> trips = new List<Trip>();

		Labels ViaggiSalvatiTitoloLabel;
		Labels ViaggiSalvatiNoViaggiLabel;
		Labels AttenzioneLabel;
		Labels NoConnessioneLabel;

		JavaScriptSerializer js = new JavaScriptSerializer();

		/// <summary>
		/// Cleared after the first successful load, so each later appearance asks LoadData to clear
		/// the rows before refilling.
		/// </summary>
		bool isFirstTime = true;

		public SavedTripsPage()
		{
			InitializeComponent();

			if (Globals.Settings.labels != null && Globals.Settings.labels.Count > 0)
			{
				ViaggiSalvatiTitoloLabel = Globals.Settings.labels.Find(l => l.Key == "ViaggiSalvatiTitolo");
				ViaggiSalvatiNoViaggiLabel = Globals.Settings.labels.Find(l => l.Key == "ViaggiSalvatiNoViaggi");
				AttenzioneLabel = Globals.Settings.labels.Find(l => l.Key == "Attenzione");
				NoConnessioneLabel = Globals.Settings.labels.Find(l => l.Key == "NoConnessione");
			}
			// Any missing label falls back to the Italian literal shown beside it, here and in
			// every alert.
			Title.Text = ViaggiSalvatiTitoloLabel != null ? ViaggiSalvatiTitoloLabel.Value : "Viaggi Salvati";

			if (Application.Current.Properties.ContainsKey("User"))
			{
				u = js.Deserialize<User>((string)Application.Current.Properties["User"]);
			}
			// With no stored user there is nothing to fetch for, so the page backs out as soon as
			// it is shown.
			if (u == null)
			{
				Device.BeginInvokeOnMainThread(() => Navigation.PopAsync());
			}
		}

		protected override async void OnAppearing()
		{
			base.OnAppearing();

			activityLoader.IsVisible = true;

			if (Utils.AppIsOnline())
			{
				JourneyList jl = await ApiCalls.JourneyList(u);
				if (jl != null && jl.journeys != null)
				{
					if (jl.journeys.Count <= 0)
					{
						await DisplayAlert(AttenzioneLabel != null ? AttenzioneLabel.Value : "Attenzione", ViaggiSalvatiNoViaggiLabel != null ? ViaggiSalvatiNoViaggiLabel.Value : "Nessun viaggio disponibile.", "Ok");
						await Navigation.PopAsync();
					}
					LoadData(jl.journeys, !isFirstTime);
					isFirstTime = false;
				}
			}
			else
			{
				await DisplayAlert(AttenzioneLabel != null ? AttenzioneLabel.Value : "Attenzione", NoConnessioneLabel != null ? NoConnessioneLabel.Value : "Il dispositivo non è connesso ad internet. La richiesta non può essere inoltrata.", "Ok");
			}
			// Offline or without a list LoadData does not run, so the loader is hidden here too.
			activityLoader.IsVisible = false;
		}

		void LoadData(List<Journey> journeys, bool clear)
		{
			// Besides emptying the old list, trips is replaced with a new instance, so ItemsSource
			// receives a different object than the one bound before.
			if (clear)
			{
				trips.Clear();
				trips = new List<Trip>();
			}
			foreach (Journey j in journeys)
			{
				// These defaults survive only partly. For direzione "A_B", From is "A" and To is
				// "B". Without an underscore, index 1 throws after From is already set to the
				// whole string, so To stays "FRA". A null direzione keeps both defaults.
				string from = "ITA";
				string to = "FRA";
				try
				{
					from = j.direzione.Split('_')[0];
					to = j.direzione.Split('_')[1];
				}
				catch { }

				Trip newTrip = new Trip();
				newTrip.Id = j.id;
				newTrip.From = from;
				newTrip.To = to;

				// On a parse failure aDate stays DateTime.MinValue. Input uses day-month-year with
				// dashes, and display uses the current culture's abbreviated month.
				DateTime aDate = new DateTime();
				try
				{
					aDate = DateTime.ParseExact(j.andata, "d-MM-yyyy", CultureInfo.InvariantCulture);
				}
				catch { }
				// A non-empty return date marks a round trip, which gets its own glyph, rotation,
				// size and a date range. One-way trips show a single date.
				if (!String.IsNullOrEmpty(j.ritorno))
				{
					newTrip.Direction = "\uE80E";
					newTrip.Rotation = 0;
					newTrip.Size = 26;
					DateTime rDate = new DateTime();
					try
					{
						rDate = DateTime.ParseExact(j.ritorno, "d-MM-yyyy", CultureInfo.InvariantCulture);
					}
					catch { }
					newTrip.Date = aDate.ToString("d MMM yy") + " - " + rDate.ToString("d MMM yy");
				}
				else
				{
					newTrip.Direction = "\uE80F";
					newTrip.Rotation = -180;
					newTrip.Size = 13;
					newTrip.Date = aDate.ToString("d MMM yy");
				}

				if (Globals.Settings.vehicles != null && Globals.Settings.vehicles.Count > 0)
				{
					Vehicle v = null;
					try
					{
						// First throws when no vehicle id matches; the catch leaves v null, so the
						// row gets no transport.
						v = Globals.Settings.vehicles.First(m => m.id == j.idVehicle);
					}
					catch { }

					if (v != null)
					{
						// An icon is preferred; the vehicle title is used only when the icon is
						// empty.
						if (!String.IsNullOrEmpty(v.icon))
						{
							newTrip.Transport = Utils.CacheImage(v.icon);
						}
						else
						{
							newTrip.TransportLabel = v.title;
						}
					}
				}

				trips.Add(newTrip);
			}

			TripsList.ItemsSource = trips;
			activityLoader.IsVisible = false;
		}

		async void TripsList_ItemTapped(object sender, ItemTappedEventArgs e)
		{
			Trip t = (Trip)e.Item;

			if (Utils.AppIsOnline())
			{
				// The current culture name is sent with the id, so the details come back for the
				// device's language.
				Journey journey = await ApiCalls.JourneyDetailAsync(t.Id, CultureInfo.CurrentCulture.Name);
				await Navigation.PushAsync(new ReservationCompletePage(journey, true));
			}
			else
			{
				await DisplayAlert(AttenzioneLabel != null ? AttenzioneLabel.Value : "Attenzione", NoConnessioneLabel != null ? NoConnessioneLabel.Value : "Il dispositivo non è connesso ad internet. La richiesta non può essere inoltrata.", "Ok");
			}
		}

		async void CloseView_Tapped(object sender, EventArgs e)
		{
			// The page does not pop itself; it sends "ReloadViews" from the App instance and
			// leaves the rest to whatever handles that message.
			MessagingCenter.Send((App)Application.Current, "ReloadViews", "");
		}
	}

	/// <summary>
	/// One saved trip row: places, direction glyph, dates and vehicle.
	/// </summary>
	public class Trip
	{
		public int Id { get; set; }
		public string From { get; set; }
		public string To { get; set; }
		public string Direction { get; set; }
		public double Rotation { get; set; }
		public double Size { get; set; }
		public string Date { get; set; }
		public ImageSource Transport { get; set; }
		public string TransportLabel { get; set; }
	}
}
