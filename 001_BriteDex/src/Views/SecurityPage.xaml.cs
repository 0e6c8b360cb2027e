/*
 * Builds a swipeable carousel of safety slides, each with an image and text lines, and adds a
 * video slide at the end only when a video code is configured. The constructor looks up the text
 * overrides by key in Globals.Settings.labels, then loadData builds the slide list and one
 * indicator dot per slide. The position handler keeps the dots in step with the carousel. The
 * close tap sends app-wide messages, and the fullscreen tap opens the stored video code either in
 * the system browser or in a WebViewPage.
 */
using System;
using System.Timers;
using System.Collections.ObjectModel;
using System.Net.Http;
using BriteDex.Classes;
using BriteDex.Models;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Windows.Input;
using Plugin.GoogleClient;
using Rg.Plugins.Popup.Services;
using Xamarin.Essentials;

namespace BriteDex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SecurityPage : ContentPage
    {

        /// <summary>
        /// Text overrides looked up by key in the constructor; any of them may stay null, and each
        /// null makes loadData use the built-in fallback text for that line.
        /// </summary>
        private Labels SicurezzaSlide1Riga1Label;
        private Labels SicurezzaSlide1Riga2Label;
        private Labels SicurezzaSlide2Riga1Label;
        private Labels SicurezzaSlide2Riga2Label;
        private Labels SicurezzaSlide3Riga1Label;
        private Labels SicurezzaSlide3Riga2Label;
        private Labels SicurezzaSlide3Riga3Label;
        private Labels SicurezzaSlide4Riga1Label;
        private Labels SicurezzaSlide4Riga2Label;
        private Labels SicurezzaSlide5Riga1Label;
        private Labels SicurezzaSlide5Riga2Label;
        private Labels SicurezzaSlide6Riga1Label;
        private Labels SicurezzaSlide6Riga2Label;
        private Labels SicurezzaSlide7Riga1Label;
        private Labels SicurezzaSlide7Riga2Label;
        private Labels SicurezzaSlide8Riga1Label;
        private Labels SicurezzaSlide8Riga2Label;
        private Labels SicurezzaSlide8CodiceYoutubeLabel;
        private Labels SicurezzaSlide8VideoLabel;

        private MainPage RootPage { get => Application.Current.MainPage as MainPage; }
        /// <summary>
        /// Backing list for both the carousel and the indicator dots, so its count decides how many
        /// dots exist and which positions are valid.
        /// </summary>
        private ObservableCollection<Page> pages = new ObservableCollection<Page>();

        /// <summary>
        /// Set from the label for the video preview and prefixed with ApiCalls.urldomain when the
        /// video slide is built.
        /// </summary>
        private string urlFirstFrameVideo = "";
        /// <summary>
        /// Video code shared by loadData, which adds the video slide only when it is non-empty, and
        /// by the fullscreen tap, which appends it to the embed URL.
        /// </summary>
        private string codeYTVideo = "";
        
        public SecurityPage()
        {
            InitializeComponent();

            // With no labels at all, every override stays null and both video strings become
            // empty, so the page shows only the seven image slides with fallback text.
            if (Globals.Settings.labels != null && Globals.Settings.labels.Count > 0)
            {
                // A key with no matching entry leaves its field null, which the null checks in
                // loadData turn into the fallback text.
                SicurezzaSlide1Riga1Label = Globals.Settings.labels.Find(l => l.Key == "SicurezzaSlide1Riga1");
                SicurezzaSlide1Riga2Label = Globals.Settings.labels.Find(l => l.Key == "SicurezzaSlide1Riga2");
                SicurezzaSlide2Riga1Label = Globals.Settings.labels.Find(l => l.Key == "SicurezzaSlide2Riga1");
                SicurezzaSlide2Riga2Label = Globals.Settings.labels.Find(l => l.Key == "SicurezzaSlide2Riga2");
                SicurezzaSlide3Riga1Label = Globals.Settings.labels.Find(l => l.Key == "SicurezzaSlide3Riga1");
                SicurezzaSlide3Riga2Label = Globals.Settings.labels.Find(l => l.Key == "SicurezzaSlide3Riga2");
                SicurezzaSlide3Riga3Label = Globals.Settings.labels.Find(l => l.Key == "SicurezzaSlide3Riga3");
                SicurezzaSlide4Riga1Label = Globals.Settings.labels.Find(l => l.Key == "SicurezzaSlide4Riga1");
                SicurezzaSlide4Riga2Label = Globals.Settings.labels.Find(l => l.Key == "SicurezzaSlide4Riga2");
                SicurezzaSlide5Riga1Label = Globals.Settings.labels.Find(l => l.Key == "SicurezzaSlide5Riga1");
                SicurezzaSlide5Riga2Label = Globals.Settings.labels.Find(l => l.Key == "SicurezzaSlide5Riga2");
                SicurezzaSlide6Riga1Label = Globals.Settings.labels.Find(l => l.Key == "SicurezzaSlide6Riga1");
                SicurezzaSlide6Riga2Label = Globals.Settings.labels.Find(l => l.Key == "SicurezzaSlide6Riga2");
                SicurezzaSlide7Riga1Label = Globals.Settings.labels.Find(l => l.Key == "SicurezzaSlide7Riga1");
                SicurezzaSlide7Riga2Label = Globals.Settings.labels.Find(l => l.Key == "SicurezzaSlide7Riga2");
                SicurezzaSlide8Riga1Label = Globals.Settings.labels.Find(l => l.Key == "SicurezzaSlide8Riga1");
                SicurezzaSlide8Riga2Label = Globals.Settings.labels.Find(l => l.Key == "SicurezzaSlide8Riga2");
                SicurezzaSlide8CodiceYoutubeLabel = Globals.Settings.labels.Find(l => l.Key == "SicurezzaSlide8CodiceYoutube");
                SicurezzaSlide8VideoLabel = Globals.Settings.labels.Find(l => l.Key == "SicurezzaSlide8Video");
            }

            // Missing labels become empty strings rather than null, so the IsNullOrEmpty check in
            // loadData safely skips the video slide.
            codeYTVideo = (SicurezzaSlide8CodiceYoutubeLabel != null ? SicurezzaSlide8CodiceYoutubeLabel.Value : "");
            urlFirstFrameVideo = (SicurezzaSlide8VideoLabel != null ? SicurezzaSlide8VideoLabel.Value : "");
            
            // Runs after the label lookups and the two video strings are set, because slide text
            // and the video check read them.
            loadData();
        }

        /// <summary>
        /// Fills pages in display order, binds them to the carousel, then creates one dot per
        /// slide, so dots and slides match by index.
        /// </summary>
        private void loadData()
        {
            // Each slide takes the label value when the label exists and the literal text
            // otherwise.
            pages.Add(new Page() { IsImage = true, Image = "checkup.png", NormalLine = (SicurezzaSlide1Riga1Label != null ? SicurezzaSlide1Riga1Label.Value : "Hai controllato"), BoldLine = (SicurezzaSlide1Riga2Label != null ? SicurezzaSlide1Riga2Label.Value : "lo stato del tuo veicolo?"), HasThinLine = false, IsVideo = false });
            pages.Add(new Page() { IsImage = true, Image = "gpl.png", NormalLine = (SicurezzaSlide2Riga1Label != null ? SicurezzaSlide2Riga1Label.Value : "Dichiarati al pedaggio"), BoldLine = (SicurezzaSlide2Riga2Label != null ? SicurezzaSlide2Riga2Label.Value : "(nessun costo aggiuntivo)"), HasThinLine = false, IsVideo = false });
            // Only this slide sets HasThinLine, so it is the only one whose ThinLine carries text.
            pages.Add(new Page() { IsImage = true, Image = "cam.png", NormalLine = (SicurezzaSlide3Riga1Label != null ? SicurezzaSlide3Riga1Label.Value : "Il traforo"), BoldLine = (SicurezzaSlide3Riga2Label != null ? SicurezzaSlide3Riga2Label.Value : "è videosorvegliato"), HasThinLine = true, ThinLine = (SicurezzaSlide3Riga3Label != null ? SicurezzaSlide3Riga3Label.Value : "(art. 13 Reg. UE 679/2016 GDPR)"), IsVideo = false });
            pages.Add(new Page() { IsImage = true, Image = "fm.png", NormalLine = (SicurezzaSlide4Riga1Label != null ? SicurezzaSlide4Riga1Label.Value : "Regole di circolazione"), BoldLine = (SicurezzaSlide4Riga2Label != null ? SicurezzaSlide4Riga2Label.Value : "ascolto della radio"), HasThinLine = false, IsVideo = false });
            pages.Add(new Page() { IsImage = true, Image = "sorpasso.png", NormalLine = (SicurezzaSlide5Riga1Label != null ? SicurezzaSlide5Riga1Label.Value : "Regole di circolazione"), BoldLine = (SicurezzaSlide5Riga2Label != null ? SicurezzaSlide5Riga2Label.Value : "divieto di sorpasso"), HasThinLine = false, IsVideo = false });
            pages.Add(new Page() { IsImage = true, Image = "limiti.png", NormalLine = (SicurezzaSlide6Riga1Label != null ? SicurezzaSlide6Riga1Label.Value : "Regole di circolazione"), BoldLine = (SicurezzaSlide6Riga2Label != null ? SicurezzaSlide6Riga2Label.Value : "il limite di velocità"), HasThinLine = false, IsVideo = false });
            pages.Add(new Page() { IsImage = true, Image = "distance.png", NormalLine = (SicurezzaSlide7Riga1Label != null ? SicurezzaSlide7Riga1Label.Value : "Regole di circolazione"), BoldLine = (SicurezzaSlide7Riga2Label != null ? SicurezzaSlide7Riga2Label.Value : "interdistanza"), HasThinLine = false, IsVideo = false });

            if(!string.IsNullOrEmpty(codeYTVideo))
            {
                // MainDisplayInfo reports physical pixels, so dividing by density gives
                // device-independent units for sizing the video.
                double ratio = DeviceDisplay.MainDisplayInfo.Density;
                double height = DeviceDisplay.MainDisplayInfo.Height;
                double width = DeviceDisplay.MainDisplayInfo.Width;
                double Screenwidth = width / ratio;
                double Screenheight = height / ratio;

                int widthScreen = (int)Screenwidth;
                // Keeps a 16:9 frame from the truncated width; for example, 1080 px at density
                // 2.625 gives width 411, and 411 * 9 / 16 = 231 by integer division.
                int heightScreen = (widthScreen * 9) / 16;

                // The video slide sets IsImage false and IsVideo true, and its Image holds the
                // preview URL instead of a bundled file name.
                pages.Add(new Page() { IsImage = false, IsVideo = true, Image = ApiCalls.urldomain + urlFirstFrameVideo, NormalLine = (SicurezzaSlide8Riga1Label != null ? SicurezzaSlide8Riga1Label.Value : "Regole di circolazione"), BoldLine = (SicurezzaSlide8Riga2Label != null ? SicurezzaSlide8Riga2Label.Value : "e norme di comportamento"), HasThinLine = false, Width = widthScreen, Height = heightScreen });
            }
            
            // Binding happens after every slide is added, including the optional video slide.
            carouselView.ItemsSource = pages;

            for (int i = 0; i < pages.Count; i++)
            {
                var boxView = new BoxView()
                {
                    WidthRequest = 6,
                    HeightRequest = 6,
                    BackgroundColor = Color.White,
                    CornerRadius = 3,
                    Opacity = 0.4,
                    VerticalOptions = LayoutOptions.Center,
                    Margin = new Thickness(2.5, 0, 2.5, 0)
                };
                // Dots go into Indicator in the same order as pages; the first dot is then made
                // fully opaque to mark the starting slide.
                Indicator.Children.Add(boxView);
                (Indicator.Children[0] as BoxView).Opacity = 1;
            }
        }

        /// <summary>
        /// Dims every dot, then brightens the one at the carousel's new position; this relies on
        /// Indicator holding exactly one dot per page.
        /// </summary>
        private async void carouselView_PositionChanged(object sender, PositionChangedEventArgs e)
        {
            var carousel = sender as CarouselView;
            for (int i = 0; i < pages.Count; i++)
            {
                (Indicator.Children[i] as BoxView).Opacity = 0.4;
            }
            (Indicator.Children[carousel.Position] as BoxView).Opacity = 1;
        }

        /// <summary>
        /// Closing works only by sending two messages to App subscribers, first ReloadViews and
        /// then GoToMainPage; this page does not navigate by itself.
        /// </summary>
        private async void CloseView_Tapped(object sender, EventArgs e)
        {
            MessagingCenter.Send<App, string>(Application.Current as App, "ReloadViews", "");
            MessagingCenter.Send<App, string>(Application.Current as App, "GoToMainPage", "");
        }

        private async void TapFullscreenWV_Tapped(object sender, EventArgs e)
        {

            // Android opens the embed URL in the system browser and returns early, while every
            // other platform pushes an in-app WebViewPage with the same URL.
            if(Device.RuntimePlatform == "Android")
            {
                Uri uri = new Uri("https://www.youtube.com/embed/" + codeYTVideo);
                BrowserLaunchOptions options = new BrowserLaunchOptions
                {
                    LaunchMode = BrowserLaunchMode.SystemPreferred,
                    TitleMode = BrowserTitleMode.Show,
                    PreferredToolbarColor = System.Drawing.Color.White,
                    PreferredControlColor = (Color)Application.Current.Resources["PrimaryColor"]
                };

                await Browser.OpenAsync(uri, options);
                return;
            }

            // If the code is empty, the URL ends in the bare embed path; the fullscreen control is
            // expected to belong to the video slide, which exists only when a code is set.
            await Navigation.PushAsync(new WebViewPage("Traforo Info", "https://www.youtube.com/embed/" + codeYTVideo));
        }

    }
}
