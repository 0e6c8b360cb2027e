/*
 * Shows one of this popup's named StackLayouts, picked by the string given to the constructor, and
 * then reports the user's choice to other pages. For "directionPopUp" it sets culture-dependent
 * country button labels. For "motivePopUp" it adds one button per stored profile. Each choice
 * handler broadcasts its result through MessagingCenter and then closes the popup.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using BriteDex.Models;


namespace BriteDex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ReservationPopup : Rg.Plugins.Popup.Pages.PopupPage
    {
        /// <summary>
        /// Holds the layout found by name in the constructor; only that layout is made visible.
        /// </summary>
        StackLayout visiblelayout;

        /// <summary>
        /// Button that also carries the profile id, so MotiveClicked can read it back from the
        /// sender.
        /// </summary>
        class CustomButton : Button
        {
            public int id { get; set; }
        }
        public ReservationPopup(string type)
        {
            InitializeComponent();
            // If no element has this name, or it is not a StackLayout, the cast gives null and the
            // next line throws.
            visiblelayout = FindByName(type) as StackLayout;
            visiblelayout.IsVisible = true;
            if (type == "directionPopUp")
            {
                // For example, "fr-FR" gives " Italie", and any culture other than Italian or
                // French gives " Italy".
                BtnItaly.Text = CultureInfo.CurrentCulture.Name == "it-IT" ? " Italia" : ( CultureInfo.CurrentCulture.Name == "fr-FR" ? " Italie" : " Italy");
                BtnFrance.Text = CultureInfo.CurrentCulture.Name == "it-IT" ? " Francia" : "France";
            }
            else if(type== "motivePopUp" && Globals.Settings.profiles != null && Globals.Settings.profiles.Count > 0)
            {
                // Buttons are appended after the layout's existing children, in profile list
                // order.
                foreach (var item in Globals.Settings.profiles)
                {
                    CustomButton profileButton = new CustomButton { FontSize = 18,
                        BackgroundColor = Color.Transparent,
                        FontFamily = (OnPlatform<string>)Application.Current.Resources["HKBold"],
                        TextColor = Color.White,
                        Text = item.title,
                        id = item.id,
                        HorizontalOptions = LayoutOptions.FillAndExpand
                    };
                    profileButton.Clicked += MotiveClicked;
                    motivePopUp.Children.Add(profileButton);
                }
            }

        }

        async void Close(System.Object sender, System.EventArgs e)
        {
            await PopupNavigation.Instance.PopAsync(true);
        }
        /// <summary>
        /// Pops every open popup, not just this one.
        /// </summary>
        async void CloseAll(System.Object sender, System.EventArgs e)
        {
            await PopupNavigation.Instance.PopAllAsync(true);
        }

        async void ItalyClicked(object sender, EventArgs e)
        {            
            // Both keys are always present, and exactly one of them is true.
            MessagingCenter.Send(this, "direction", new Dictionary<string, bool>() { { "italy", true },{"france",false} });
            await PopupNavigation.Instance.PopAsync(true);
        }

        async void FranceClicked(object sender, EventArgs e)
        {
            MessagingCenter.Send(this, "direction", new Dictionary<string, bool>() { { "italy", false }, { "france", true } });
            await PopupNavigation.Instance.PopAsync(true);
        }

        async void MotiveClicked(object sender, EventArgs e)
        {
            // The cast holds for the buttons built in the constructor, which are CustomButtons.
            CustomButton _sender = (CustomButton)sender;

            // The same "id|title" text is sent under three message names; each page takes only the
            // popup it opened. For example, profile 3 titled Work sends "3|Work".
            MessagingCenter.Send(this, "motive", _sender.id + "|" +_sender.Text);
            MessagingCenter.Send(this, "motiveReg", _sender.id + "|" + _sender.Text);
            MessagingCenter.Send(this, "motivePro", _sender.id + "|" + _sender.Text);
            // Send runs subscribers synchronously, so they handle the choice before the popup
            // closes.
            await PopupNavigation.Instance.PopAsync(true);
        }
    }
}
