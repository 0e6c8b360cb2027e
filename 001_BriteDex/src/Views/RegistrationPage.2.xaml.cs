using System;
using Xamarin.Forms;
using BriteDex.Controls;
using BriteDex.Classes;

using BriteDex.Classes.Interfaces;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Contracts;
using BriteDex.Managers;
using Xamarin.Forms.Xaml;

namespace BriteDex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RegistrationPage : ContentPage
    {
        /// <summary>
        /// Builds the form in code: this partial class defines its own InitializeComponent, so the
        /// constructor calls it instead of a XAML-generated one.
        /// </summary>
        public RegistrationPage()
        {
            InitializeComponent();
        }

        async void CloseView_Tapped(object sender, EventArgs e)
        {
            await Navigation.PopAsync();
        }

        /// <summary>
        /// Every control must exist before it is added to formLayout; the order of Children.Add
        /// calls is the on-screen order from top to bottom.
        /// </summary>
        private void InitializeComponent()
        {
            var titleView = new OnPlatform<View>
            {
                iOS = CreateTitleLogo(new Thickness(-48, 5, 0, 5)),
                Android = CreateTitleLogo(new Thickness(-73, 5, 0, 5))
            };
            NavigationPage.SetTitleView(this, titleView);

            MainTitle = new CustomLabelFontSize
            {
                TextColor = (Color)GetResource("PrimaryColor"),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalTextAlignment = TextAlignment.Start,
                Margin = new Thickness(0, 20, 0, 20),
                FontFamily = (string)GetResource("HKBold"),
                FontSize = 35
            };

            NomeLabel = CreateFieldLabel("NOME", new Thickness(0));
            entryName = CreateEntry();

            CognomeLabel = CreateFieldLabel("COGNOME", new Thickness(0, 20, 0, 0));
            entrySurname = CreateEntry();

            var emailLabel = CreateFieldLabel("EMAIL", new Thickness(0, 20, 0, 0));
            entryEmail = CreateEntry();
            entryEmail.Keyboard = Keyboard.Email;

            var passwordLabel = CreateFieldLabel("PASSWORD", new Thickness(0, 20, 0, 0));
            entryPassword = CreateEntry();
            entryPassword.IsPassword = true;

            RipetiPswLabel = CreateFieldLabel("RIPETI PASSWORD", new Thickness(0, 20, 0, 0));
            entryConfirmPassword = CreateEntry();
            entryConfirmPassword.IsPassword = true;

            MezzoPreferitoLabel = CreateFieldLabel("MEZZO PREFERITO", new Thickness(0, 20, 0, 0));
            labelMezzo = CreateSelectorLabel();
            tapMezzo = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            tapMezzo.Tapped += tapMezzo_Tapped;
            labelMezzo.GestureRecognizers.Add(tapMezzo);

            TipologiaViaggioLabel = CreateFieldLabel("TIPOLOGIA DI VIAGGIO", new Thickness(0, 20, 0, 0));
            labelMotive = CreateSelectorLabel();
            tapMotive = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            tapMotive.Tapped += tapMotive_Tapped;
            labelMotive.GestureRecognizers.Add(tapMotive);

            var privacyLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Margin = new Thickness(0, 20, 0, 0)
            };
            swPrivacy = new Switch
            {
                IsToggled = false,
                OnColor = (Color)GetResource("PrimaryColor")
            };
            privacyLayout.Children.Add(swPrivacy);
            PrivacyLabel = CreateFieldLabel("Accetto la Privacy policy", new Thickness(10, 5, 0, 0));
            privacyLayout.Children.Add(PrivacyLabel);

            lblMessage = new CustomLabelFontSize
            {
                FontFamily = (string)GetResource("HKRegular"),
                TextColor = Color.Red,
                FontSize = 15,
                Margin = new Thickness(0, 20, 0, 0),
                IsVisible = false,
                HorizontalTextAlignment = TextAlignment.Center
            };

            var buttonLayout = new StackLayout();
            btnSalva = new CustomButtonFontSize
            {
                Text = "Salva",
                BackgroundColor = (Color)GetResource("PrimaryColor"),
                HeightRequest = 56,
                CornerRadius = 30,
                BorderWidth = 0,
                BorderColor = (Color)GetResource("PrimaryColor"),
                TextColor = Color.White,
                FontFamily = (string)GetResource("HKBold"),
                FontSize = 20,
                Margin = new Thickness(0, 20)
            };
            btnSalva.Clicked += SaveClicked;
            buttonLayout.Children.Add(btnSalva);

            var loaderLayout = new AbsoluteLayout();
            activityLoader = new ActivityIndicator
            {
                TranslationY = -62.5,
                WidthRequest = 30,
                IsRunning = true,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                IsVisible = false,
                Color = Color.White
            };
            AbsoluteLayout.SetLayoutFlags(activityLoader, AbsoluteLayoutFlags.PositionProportional);
            AbsoluteLayout.SetLayoutBounds(activityLoader, new Rectangle(0.7, 0.5, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
            loaderLayout.Children.Add(activityLoader);

            var formLayout = new StackLayout { Margin = new Thickness(30, 0, 30, 0) };
            formLayout.Children.Add(MainTitle);
            formLayout.Children.Add(NomeLabel);
            formLayout.Children.Add(entryName);
            formLayout.Children.Add(CognomeLabel);
            formLayout.Children.Add(entrySurname);
            formLayout.Children.Add(emailLabel);
            formLayout.Children.Add(entryEmail);
            formLayout.Children.Add(passwordLabel);
            formLayout.Children.Add(entryPassword);
            formLayout.Children.Add(RipetiPswLabel);
            formLayout.Children.Add(entryConfirmPassword);
            formLayout.Children.Add(MezzoPreferitoLabel);
            formLayout.Children.Add(labelMezzo);
            formLayout.Children.Add(TipologiaViaggioLabel);
            formLayout.Children.Add(labelMotive);
            formLayout.Children.Add(privacyLayout);
            formLayout.Children.Add(lblMessage);
            formLayout.Children.Add(buttonLayout);
            formLayout.Children.Add(loaderLayout);

            Content = new ScrollView
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                Content = formLayout
            };
        }

        /// <summary>
        /// Indexing throws KeyNotFoundException when the key is absent from the application
        /// resources, and the callers' casts throw if the stored type differs.
        /// </summary>
        private static object GetResource(string key)
        {
            return Application.Current.Resources[key];
        }

        private Image CreateTitleLogo(Thickness margin)
        {
            var logo = new Image
            {
                Source = ImageSource.FromFile("logo_topbar.png"),
                Margin = margin
            };
            var tap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            // Tapping the title-bar logo closes the page by popping it off the navigation stack.
            tap.Tapped += CloseView_Tapped;
            logo.GestureRecognizers.Add(tap);
            return logo;
        }

        private static CustomLabelFontSize CreateFieldLabel(string text, Thickness margin)
        {
            return new CustomLabelFontSize
            {
                Text = text,
                TextColor = (Color)GetResource("PrimaryColor"),
                Opacity = 0.4,
                FontSize = 15,
                FontFamily = (string)GetResource("HKBold"),
                Margin = margin
            };
        }

        private static Entry CreateEntry()
        {
            return new Entry
            {
                FontFamily = (string)GetResource("HKBold"),
                TextColor = (Color)GetResource("PrimaryColor"),
                BackgroundColor = Color.FromRgb(238, 238, 238),
                FontSize = 23
            };
        }

        private static CustomLabelFontSize CreateSelectorLabel()
        {
            return new CustomLabelFontSize
            {
                FontFamily = (string)GetResource("HKBold"),
                TextColor = (Color)GetResource("PrimaryColor"),
                FontSize = 23
            };
        }
    }
}
