/*
 * Lists the news items of one category from the globally cached news, each with its title and a
 * formatted date. Tapping an item loads its detail by slug when the device is online and opens a
 * detail page. Otherwise it shows an alert that uses the localized labels found once in the
 * constructor. The close button sends two messages, reload then go to the main page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BriteDex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EventsListPage : ContentPage
    {
        /// <summary>
        /// Null when the settings labels are empty or lack the key, in which case the tap handler
        /// falls back to fixed Italian text.
        /// </summary>
        Models.Labels AttenzioneLabel;
        Models.Labels NoConnessioneLabel;

        List<CategoryEvents> eventList = new List<CategoryEvents>();

        public EventsListPage(Models.Category cat)
        {
            InitializeComponent();


            if (Globals.Settings.labels != null && Globals.Settings.labels.Count>0)
            {
                AttenzioneLabel = Globals.Settings.labels.Find(l => l.Key == "Attenzione");
                NoConnessioneLabel = Globals.Settings.labels.Find(l => l.Key == "NoConnessione");
            }

           
            
            if (cat != null)
            {
                // A non-positive id, or an empty news cache, pops the page without filling the
                // list; the pop is not awaited.
                if (cat.id <= 0)
                {
                    Navigation.PopAsync();
                    return;
                }

                if (Globals.News.items!=null && Globals.News.items.Count>0)
                {

                    Title.Text = cat.title;
                    List<Models.Item> items = new List<Models.Item>();
                    // An empty match leaves ItemsSource unset, so the list stays empty.
                    items = Globals.News.items.Where(f => f.categoryId == cat.id).ToList();
                    if (items != null && items.Count > 0)
                    {
                        foreach (var n in items)
                        {
                            // If parsing fails the default DateTime remains and the row reads "1
                            // Jan 0001".
                            DateTime time = new DateTime();

                            try
                            {
                                // The format needs exactly two fractional digits:
                                // "2021-03-05T14:30:00.25" parses, and the line below renders it
                                // as "5 Mar 2021" (month name from the current culture).
                                time = DateTime.ParseExact(n.date, "yyyy-MM-ddTHH:mm:ss.ff", System.Globalization.CultureInfo.InvariantCulture);
                            }
                            catch { }


                            eventList.Add(new CategoryEvents()
                            {
                                Id = n.id,
                                Title = n.title,
                                Slug = n.slug,
                                Date = time.ToString("d MMM yyyy")
                            });
                        }

                        EventsList.ItemsSource = eventList;
                    }
                }
                else
                {
                    Navigation.PopAsync();
                    return;
                }




            }
            else
            {
                Navigation.PopAsync();
            }



           
        }

        
        async void EventsList_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            
            // Relies on every list row being a CategoryEvents built in the constructor.
            CategoryEvents selectedNews = (CategoryEvents)e.Item; //Conversion 

            if (Classes.Utils.AppIsOnline())
            {
                Models.News result = await Classes.ApiCalls.NewsDetailAsync(selectedNews.Slug, System.Globalization.CultureInfo.CurrentCulture.Name);
                // A null detail result leaves the user on this page with no message.
                if (result != null)
                {
                    await Navigation.PushAsync(new EventDetailPage(result));
                }
            }
            else
            {

                await DisplayAlert(
                AttenzioneLabel != null ? AttenzioneLabel.Value : "Attenzione",
                NoConnessioneLabel != null ? NoConnessioneLabel.Value : "Il dispositivo non è connesso ad internet. La richiesta non può essere inoltrata.",
                "Ok");
                return;
            }
        }

        async void CloseView_Tapped(System.Object sender, System.EventArgs e)
        {
            // The reload message is sent before the navigation message.
            Xamarin.Forms.MessagingCenter.Send<App, string>(Application.Current as App, "ReloadViews", "");
            Xamarin.Forms.MessagingCenter.Send<App, string>(Application.Current as App, "GoToMainPage", "");
        }
    }

    /// <summary>
    /// One news item in a category's list.
    /// </summary>
    public class CategoryEvents
    {
        public int Id { get; set; }
        public string Title { get; set; }
        public string Slug { get; set; }
        public string Date { get; set; }
    }
}
