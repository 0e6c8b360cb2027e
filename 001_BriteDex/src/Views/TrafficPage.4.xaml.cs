using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.Maps;
using BriteDex.Controls;
using BriteDex.Models;
using Microsoft.AppCenter.Analytics;
using Plugin.GoogleClient;
using Plugin.GoogleClient.Shared;
using System.Net.Http;

namespace BriteDex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TrafficPage : ContentPage
    {
        /// <summary>
        /// Builds the page tree in code through the private InitializeComponent, so every named
        /// field is assigned before the constructor returns.
        /// </summary>
        public TrafficPage()
        {
            InitializeComponent();
        }

        private static readonly Color AlertRed = Color.FromHex("#E63A46");

        private static T GetResource<T>(string key)
        {
            // Throws if the key is missing from the application resources or the stored value is
            // not a T.
            return (T)Application.Current.Resources[key];
        }

        private static Thickness PlatformMargin(Thickness iOS, Thickness android)
        {
            // Only iOS and Android get values; other platforms fall back to the default Thickness.
            var margin = new OnPlatform<Thickness>();
            margin.Platforms.Add(new On { Platform = new List<string> { Device.iOS }, Value = iOS });
            margin.Platforms.Add(new On { Platform = new List<string> { Device.Android }, Value = android });
            return margin;
        }

        private void InitializeComponent()
        {
            // Title view with the logo
            var titleView = new OnPlatform<View>
            {
                iOS = new Image
                {
                    Source = ImageSource.FromFile("logo_topbar.png"),
                    Margin = new Thickness(0, 5, 0, 5)
                },
                Android = new Image
                {
                    Source = ImageSource.FromFile("logo_topbar.png"),
                    Margin = new Thickness(-25, 5, 0, 5)
                }
            };
            NavigationPage.SetTitleView(this, (View)titleView);

            // Profile toolbar item
            var profileItem = new ToolbarItem { Text = "Profile" };
            profileItem.Clicked += ProfileClicked;
            profileItem.IconImageSource = new FontImageSource
            {
                Glyph = "\uE804",
                FontFamily = GetResource<string>("IconFont"),
                Size = 24,
                Color = GetResource<Color>("PrimaryColor")
            };
            ToolbarItems.Add(profileItem);

            relLayout = new RelativeLayout();

            // Map
            TunnelMap = new CustomMap { MapType = MapType.Street };
            RelativeLayout.SetWidthConstraint(TunnelMap, Constraint.RelativeToParent(parent => parent.Width * 1 + 0));
            RelativeLayout.SetHeightConstraint(TunnelMap, Constraint.RelativeToParent(parent => parent.Height * 1 + 0));
            relLayout.Children.Add(TunnelMap);

            // Last update bar
            lastUpdateLabel = new CustomLabelFontSize
            {
                HeightRequest = 33,
                FontFamily = GetResource<string>("HKBold"),
                FontSize = 12,
                BackgroundColor = GetResource<Color>("PrimaryColor"),
                TextColor = Color.White,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center
            };
            RelativeLayout.SetWidthConstraint(lastUpdateLabel, Constraint.RelativeToParent(parent => parent.Width * 1 + 0));
            relLayout.Children.Add(lastUpdateLabel);

            // Alerts ticker
            alertsScrollView = new ScrollView
            {
                BackgroundColor = AlertRed,
                IsVisible = false,
                HeightRequest = 33,
                Orientation = ScrollOrientation.Horizontal,
                Padding = new Thickness(20, 0),
                HorizontalScrollBarVisibility = ScrollBarVisibility.Never
            };
            RelativeLayout.SetWidthConstraint(alertsScrollView, Constraint.RelativeToParent(parent => parent.Width * 1 + 0));
            RelativeLayout.SetYConstraint(alertsScrollView, Constraint.RelativeToParent(parent => parent.Height * 0 + 33));

            alertsLabel = new CustomLabelFontSize
            {
                FontFamily = GetResource<string>("HKBold"),
                FontSize = 12,
                TextColor = Color.White,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.FillAndExpand,
                LineBreakMode = LineBreakMode.NoWrap
            };
            var alertsTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            alertsTap.Tapped += AlertsLabel_Tapped;
            alertsLabel.GestureRecognizers.Add(alertsTap);
            alertsScrollView.Content = alertsLabel;
            relLayout.Children.Add(alertsScrollView);

            // News ticker
            newsScrollView = new ScrollView
            {
                BackgroundColor = Color.White,
                IsVisible = false,
                HeightRequest = 33,
                Orientation = ScrollOrientation.Horizontal,
                Padding = new Thickness(20, 0),
                HorizontalScrollBarVisibility = ScrollBarVisibility.Never
            };
            RelativeLayout.SetWidthConstraint(newsScrollView, Constraint.RelativeToParent(parent => parent.Width * 1 + 0));
            RelativeLayout.SetYConstraint(newsScrollView, Constraint.RelativeToParent(parent => parent.Height * 0 + 33));

            newsLabel = new CustomLabelFontSize
            {
                FontFamily = GetResource<string>("HKBold"),
                FontSize = 12,
                TextColor = GetResource<Color>("PrimaryColor"),
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.FillAndExpand,
                LineBreakMode = LineBreakMode.NoWrap
            };
            var newsTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            newsTap.Tapped += NewsLabel_Tapped;
            newsLabel.GestureRecognizers.Add(newsTap);
            newsScrollView.Content = newsLabel;
            relLayout.Children.Add(newsScrollView);

            // Reload button
            ReloadButton = new CustomButtonFontSize
            {
                BackgroundColor = Color.White,
                TextColor = Color.White,
                CornerRadius = 22,
                HeightRequest = 44,
                WidthRequest = 44,
                ImageSource = ImageSource.FromFile("reload_blue.png"),
                Margin = PlatformMargin(new Thickness(-20, 0, 0, 0), new Thickness(-20, -10, 0, 0))
            };
            ReloadButton.Clicked += ReloadButton_Clicked;
            RelativeLayout.SetYConstraint(ReloadButton, Constraint.RelativeToParent(parent => parent.Height * 0.9));
            RelativeLayout.SetXConstraint(ReloadButton, Constraint.RelativeToParent(parent => parent.Width * 0.1));
            relLayout.Children.Add(ReloadButton);

            // Plan button
            PlanButton = new CustomButtonFontSize
            {
                BackgroundColor = GetResource<Color>("PrimaryColor"),
                TextColor = Color.White,
                CornerRadius = 22,
                FontSize = 18,
                HeightRequest = 44,
                FontFamily = GetResource<string>("HKBold"),
                Text = "Pianifica",
                Margin = PlatformMargin(new Thickness(80, 0, 80, 0), new Thickness(80, -10, 80, 0))
            };
            PlanButton.Clicked += ReserveClicked;
            RelativeLayout.SetWidthConstraint(PlanButton, Constraint.RelativeToParent(parent => parent.Width * 1 + 0));
            RelativeLayout.SetYConstraint(PlanButton, Constraint.RelativeToParent(parent => parent.Height * 0.9));
            relLayout.Children.Add(PlanButton);

            // Center button
            CenterButton = new CustomButtonFontSize
            {
                BackgroundColor = GetResource<Color>("PrimaryColor"),
                TextColor = Color.White,
                CornerRadius = 22,
                HeightRequest = 44,
                WidthRequest = 44,
                FontFamily = GetResource<string>("IconFont"),
                FontSize = 20,
                Text = "\uE811",
                Margin = PlatformMargin(new Thickness(-60, 0, 0, 0), new Thickness(-60, -10, 0, 0))
            };
            CenterButton.Clicked += CenterButton_Clicked;
            RelativeLayout.SetYConstraint(CenterButton, Constraint.RelativeToParent(parent => parent.Height * 0.9));
            RelativeLayout.SetXConstraint(CenterButton, Constraint.RelativeToParent(parent => parent.Width * 1));
            relLayout.Children.Add(CenterButton);

            // Popup banner
            frPopup = new Frame
            {
                BackgroundColor = Color.White,
                WidthRequest = 286,
                HeightRequest = 88,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HasShadow = false,
                CornerRadius = 22,
                IsClippedToBounds = true,
                Padding = new Thickness(0),
                IsVisible = false,
                Margin = PlatformMargin(new Thickness(-64, -114, 0, 0), new Thickness(-64, -124, 0, 0))
            };
            RelativeLayout.SetXConstraint(frPopup, Constraint.RelativeToParent(parent => parent.Width * 1));
            RelativeLayout.SetYConstraint(frPopup, Constraint.RelativeToParent(parent => parent.Height * 0.9));
            var popupSwipe = new SwipeGestureRecognizer { Direction = SwipeDirection.Left | SwipeDirection.Right };
            popupSwipe.Swiped += PopupBanner_Swiped;
            frPopup.GestureRecognizers.Add(popupSwipe);

            var popupGrid = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                ColumnSpacing = 0,
                RowSpacing = 0
            };
            popupGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(64) });
            popupGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            var iconStack = new StackLayout
            {
                BackgroundColor = AlertRed,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            Grid.SetColumn(iconStack, 0);
            var iconTap = new TapGestureRecognizer();
            iconTap.Tapped += PopupBanner_Tapped;
            iconStack.GestureRecognizers.Add(iconTap);
            var iconSwipe = new SwipeGestureRecognizer { Direction = SwipeDirection.Left | SwipeDirection.Right };
            iconSwipe.Swiped += PopupBanner_Swiped;
            iconStack.GestureRecognizers.Add(iconSwipe);

            var iconInnerStack = new StackLayout
            {
                Spacing = 0,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            var iconFrame = new Frame
            {
                HasShadow = false,
                BorderColor = Color.White,
                BackgroundColor = Color.Transparent,
                WidthRequest = 33,
                HeightRequest = 33,
                CornerRadius = 16.5f,
                Padding = new Thickness(0),
                Content = new Label
                {
                    Text = "!",
                    TextColor = Color.White,
                    BackgroundColor = Color.Transparent,
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalTextAlignment = TextAlignment.Center
                }
            };
            iconInnerStack.Children.Add(iconFrame);
            iconStack.Children.Add(iconInnerStack);
            popupGrid.Children.Add(iconStack);

            var textStack = new StackLayout { BackgroundColor = Color.Transparent };
            Grid.SetColumn(textStack, 1);
            var linkTap = new TapGestureRecognizer();
            linkTap.Tapped += PopupBannerLink_Tapped;
            textStack.GestureRecognizers.Add(linkTap);

            lbPopupBanner = new Label
            {
                Text = "Lorem ipsum",
                FontFamily = GetResource<string>("HKRegular"),
                FontSize = 12,
                TextColor = Color.Black,
                Padding = new Thickness(10),
                LineBreakMode = LineBreakMode.TailTruncation,
                MaxLines = 4
            };
            textStack.Children.Add(lbPopupBanner);
            popupGrid.Children.Add(textStack);

            frPopup.Content = popupGrid;
            relLayout.Children.Add(frPopup);

            Content = relLayout;
        }
    }
}
