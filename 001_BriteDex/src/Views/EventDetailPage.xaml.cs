/*
 * Builds a detail page for a news item. The constructor parses the item's date, fills the header
 * and main image, then adds one grid row per content block: a white text label for "Paragrafo"
 * blocks and a remote image for "Image" blocks. The stored item is read again only by the share
 * handler. The close handler just sends two MessagingCenter messages to the app.
 */
using System;
using System.Globalization;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace BriteDex.Views
{
    public partial class EventDetailPage : ContentPage
    {
        Models.News myNews;

        public EventDetailPage(Models.News news)
        {
            InitializeComponent();
            // The image height is the main page width minus 60, so a width of 400 gives 340.
            // Application.Current.MainPage must already exist when this page is created.
            DetailImage.HeightRequest = Application.Current.MainPage.Width - 60;
            myNews = news;
            if (news != null)
            {
                DateTime Data = new DateTime();
                try
                {
                    // The format needs exactly two fractional-second digits, as in
                    // "2020-05-03T10:15:00.00". If parsing fails, the exception is swallowed and
                    // Data keeps DateTime's default value (year 0001).
                    Data = DateTime.ParseExact(news.date, "yyyy-MM-ddTHH:mm:ss.ff", CultureInfo.InvariantCulture);
                }
                catch (Exception e) { }
                // No culture is passed here, so the month abbreviation follows the current
                // culture.
                PreTitle.Text = Data.ToString("d MMM yyyy");
                Title.Text = news.title;
                DetailImage.Source = news.image;
                if (news.blocks != null && news.blocks.Count > 0)
                {
                    // This grid row index matches the row just added. It goes up for every block,
                    // so a block of any other type leaves an empty star-sized row.
                    int i = 0;
                    foreach (Models.Block block in news.blocks)
                    {
                        ContentContainer.RowDefinitions.Add(new RowDefinition
                        {
                            Height = new GridLength(1, GridUnitType.Star)
                        });

                        if (block.type == "Paragrafo")
                        {
                            Label testo = new Label
                            {
                                HorizontalOptions = LayoutOptions.StartAndExpand,
                                VerticalOptions = LayoutOptions.Start
                            };
                            testo.TextColor = Color.White;
                            testo.FontFamily = (OnPlatform<string>)Application.Current.Resources["HKRegular"];
                            testo.FontSize = 12;
                            testo.Text = block.text;
                            ContentContainer.Children.Add(testo, 0, i);
                        }
                        else if (block.type == "Image")
                        {
                             // block.src must be an absolute URI, or the Uri constructor throws.
                             Image image = new Image
                             {
                                 HorizontalOptions = LayoutOptions.CenterAndExpand,
                                 VerticalOptions = LayoutOptions.Start,
                                 Source = new Uri(block.src),
                                 Margin = new Thickness(0,30,0,30)
                             };
                             ContentContainer.Children.Add(image, 0, i);
                        } 
                        
                        i++;
                    }
                }
            }else
            {
                Navigation.PopAsync();
            }
        }

        async void CloseView_Tapped(object sender, EventArgs e)
        {
            // "ReloadViews" is sent before "GoToMainPage", each with an empty string as its
            // argument.
            MessagingCenter.Send<App, string>(Application.Current as App, "ReloadViews", "");
            MessagingCenter.Send<App, string>(Application.Current as App, "GoToMainPage", "");
        }

        async void ShareBtn_Clicked(object sender, EventArgs e)
        {
            if (myNews != null) {
                // The share carries a fixed link, with the item's title as the title and its raw
                // date string as the subject.
                await Share.RequestAsync(new ShareTextRequest
                {
                    Uri = "https://www.tunnel-site.example",
                    Title = myNews.title,
                    Subject = myNews.date
                });
            }
        }
    }
}
