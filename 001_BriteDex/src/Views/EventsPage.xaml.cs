/*
 * Builds the news page: a carousel of the featured news items from the global news data, a row of
 * dots that tracks the carousel position, and a row of category buttons with thin dividers between
 * them. The items collection is filled once in the constructor, and the carousel, the dots (one
 * per item, matched by index) and the detail lookup all read from it. Tapping an item opens its
 * detail page, which is fetched by slug only when the device is online. Otherwise an alert is
 * shown, using localized labels if they were found.
 */
using System;
using System.Linq;
using System.Globalization;
using System.ComponentModel;
using Xamarin.Forms.Xaml;

using System.Collections.ObjectModel;
using Xamarin.Forms.PancakeView;
using BriteDex.Models;
using BriteDex.Controls;
using BriteDex.Classes;
using Xamarin.Forms;

namespace BriteDex.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class EventsPage : ContentPage
	{
		ObservableCollection<Events> items = new ObservableCollection<Events>();
		private BriteDex.Models.Labels AttenzioneLabel;
		private BriteDex.Models.Labels NoConnessioneLabel;

		public EventsPage()
		{
			InitializeComponent();

			if (Globals.News.items != null && Globals.News.items.Count > 0)
			{

				var NewsEvidenza = Globals.News.items.Where(n => n.evidenza).ToList();
				if (NewsEvidenza != null && NewsEvidenza.Count > 0)
				{
					foreach (var n in NewsEvidenza)
					{

						var data = new DateTime();
						try
						{
							// If parsing fails, data keeps its default value, DateTime.MinValue,
							// and that is the date shown.
							data = DateTime.ParseExact(n.date, "yyyy-MM-ddTHH:mm:ss.ff", CultureInfo.InvariantCulture);
						}
						catch { }

						items.Add(new Events()
						{
							Id = n.id,
							Title = n.title.Length > 55 ? n.title.Substring(0, 54) + "..." : n.title,
							Image = n.image,
							Date = data.ToString("d MMM yyyy"),
							Slug = n.slug
						});
					}
				}
				carouselView.ItemsSource = items;
				for (var i = 0; i < items.Count; i++)
				{
					Indicator.Children.Add(
						new BoxView
						{
							WidthRequest = 6,
							HeightRequest = 6,
							BackgroundColor = Color.White,
							CornerRadius = 3,
							Opacity = .4,
							VerticalOptions = LayoutOptions.Center,
							Margin = new Thickness(2.5, 0, 2.5, 0),
						}
					);
					// The first dot starts fully opaque because the carousel starts at position 0.
					Indicator.Children[0].Opacity = 1;
				}
			}

			if (Globals.News.categories != null && Globals.News.categories.Count > 0)
			{
				int c = 0;
				foreach (var cat in Globals.News.categories)
				{
					// Columns alternate between a star-sized column for each button and a 1-unit
					// column for a divider. Three categories give buttons in columns 0, 2 and 4
					// and dividers in 1, 3 and 5.
					GridButtonContainer.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
					var b = new NewsCustomButton
					{
						ContentLayout = new Button.ButtonContentLayout(Button.ButtonContentLayout.ImagePosition.Top, 10),
						HorizontalOptions = LayoutOptions.FillAndExpand,
						VerticalOptions = LayoutOptions.FillAndExpand,
						TextColor = Color.White,
						FontSize = 12,
						ImageSource = Utils.CacheImage(cat.icon),

						FontFamily = (OnPlatform<string>)Application.Current.Resources["HKRegular"],
						Text = cat.title,
						Id = cat.id,
						BackgroundColor = Color.Transparent
					};

					b.Clicked += Category_Clicked;
					GridButtonContainer.Children.Add(b, c, 0);
					c++;
					GridButtonContainer.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Absolute) });
					GridButtonContainer.Children.Add(
						new BoxView
						{
							WidthRequest = 1,
							HeightRequest = 22,
							VerticalOptions = LayoutOptions.Center,
							BackgroundColor = Color.White,
							Opacity = .4
						}, c, 0
					);
					c++;
				}

				// This removes the divider after the last button, and the next check removes its
				// column. Three categories end with five columns.
				if (GridButtonContainer.Children.Count > 1)
				{
					GridButtonContainer.Children.RemoveAt(GridButtonContainer.Children.Count - 1);
				}

				if (GridButtonContainer.ColumnDefinitions.Count > 1)
				{
					GridButtonContainer.ColumnDefinitions.RemoveAt(GridButtonContainer.ColumnDefinitions.Count - 1);
				}
			}
			if (Globals.Settings.labels != null && Globals.Settings.labels.Count > 0)
			{
				// Find yields null when a key is missing, and openDetail then falls back to
				// built-in Italian text.
				AttenzioneLabel = Globals.Settings.labels.Find(delegate (BriteDex.Models.Labels l) { return l.Key == "Attenzione"; });
				NoConnessioneLabel = Globals.Settings.labels.Find(delegate (BriteDex.Models.Labels l) { return l.Key == "NoConnessione"; });
			}
		}

		async void ImageButton_Clicked(object sender, EventArgs e)
		{
			var senderGesture = sender as ImageButton;
			int evId = 0;
			// If ClassId is not a number, evId stays 0, and openDetail ignores ids of 0 or less.
			int.TryParse(senderGesture.ClassId, out evId);
			openDetail(evId);
		}
		void BoxView_Tapped(object sender, EventArgs e)
		{
			var senderGesture = sender as BoxView;
			int evId = 0;
			int.TryParse(senderGesture.ClassId, out evId);
			openDetail(evId);
		}

		async void Category_Clicked(object sender, EventArgs e)
		{
			var b = sender as NewsCustomButton;
			// The button's Id was set from the category id when the button was built, so it
			// matches the category again here.
			var category = Globals.News.categories.Find(delegate (BriteDex.Models.Category n) { return n.id == b.Id; });
			if (category != null)
			{
				await Navigation.PushAsync(new EventsListPage(category));
			}
		}

		void carouselView_PositionChanged(object sender, PositionChangedEventArgs e)
		{
			var senderGesture = sender as CarouselView;
			for (var i = 0; i < items.Count; i++)
			{
				// Every dot is dimmed, then only the one at the current position is highlighted.
				// This relies on Indicator holding one dot for each item.
				Indicator.Children[i].Opacity = .4;
			}
			Indicator.Children[senderGesture.Position].Opacity = 1;
		}

		async void CloseView_Tapped(object sender, EventArgs e)
		{

			// Two messages are sent in this order through MessagingCenter, both with an empty
			// string payload.
			MessagingCenter.Send<App, String>(Application.Current as App, "ReloadViews", "");
			MessagingCenter.Send<App, String>(Application.Current as App, "GoToMainPage", "");
			
		}

		async void openDetail(int evId)
		{
			if (evId > 0)
			{
				// Only the featured items loaded in the constructor can be found here.
				var ev = items.First(x => x.Id == evId);
				if (ev != null)
				{
					if (Utils.AppIsOnline())
					{
						// The request uses the current culture's name, such as "it-IT". A null
						// result leaves the page where it is.
						var details = await ApiCalls.NewsDetailAsync(ev.Slug, CultureInfo.CurrentCulture.Name);
						if (details != null)
						{
							await Navigation.PushAsync(new EventDetailPage(details));
						}
					}
					else
					{
						await DisplayAlert(AttenzioneLabel != null ? AttenzioneLabel.Value : "Attenzione", NoConnessioneLabel != null ? NoConnessioneLabel.Value : "Il dispositivo non è connesso ad internet. La richiesta non può essere inoltrata.", "Ok");
					}
				}
			}
		}

	}

	/// <summary>
	/// One featured news item in the carousel.
	/// </summary>
	public class Events
	{
		public int Id { get; set; }
		public string Title { get; set; }
		public string Image { get; set; }
		/// <summary>
		/// This is already formatted for display as day, short month and year.
		/// </summary>
		public string Date { get; set; }
		/// <summary>
		/// openDetail passes this value to fetch the item's details.
		/// </summary>
		public string Slug { get; set; }
	}
}
