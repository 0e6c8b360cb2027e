/*
 * Builds a rounded frame of choice buttons; each sends its value through MessagingCenter with this
 * popup as sender, then closes the popup. Any type other than monthPopUp gets the two direction
 * choices.
 */
using System;
using BriteDex.Classes;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace BriteDex.Views
{
    /// <summary>
    /// TrafficInfoPage's choices: "monthPopUp" lists this month and the next five, sent as
    /// "M-yyyy|month yyyy"; "directionPopUp" sends "ITA_FRA" or "FRA_ITA".
    /// </summary>
    public class TrafficInfoPopup : Rg.Plugins.Popup.Pages.PopupPage
    {
        public TrafficInfoPopup(string type)
        {
            var choices = new StackLayout();
            if (type == "monthPopUp")
            {
                for (int i = 0; i < 6; i++)
                {
                    // i = 0 is the current month, and AddMonths rolls the year over after
                    // December.
                    DateTime month = DateTime.Now.AddMonths(i);
                    string text = month.ToString("MMMM") + " " + month.Year;
                    // The month number is not padded, e.g. 9 for September, and the part after the
                    // bar keeps the culture's case since only the label goes through
                    // ToUpperFirstLetter.
                    choices.Children.Add(Choice(Utils.ToUpperFirstLetter(text), "trafficMonthPopUp", month.Month + "-" + month.Year + "|" + text));
                }
            }
            else
            {
                choices.Children.Add(Choice("ITA > FRA", "trafficDirectionPopUp", "ITA_FRA"));
                choices.Children.Add(Choice("FRA > ITA", "trafficDirectionPopUp", "FRA_ITA"));
            }
            Content = new Frame
            {
                CornerRadius = 26,
                BackgroundColor = (Color)Application.Current.Resources["PrimaryColor"],
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                Content = choices
            };
        }

        private Button Choice(string text, string message, string value)
        {
            var button = new Button { Text = text, TextColor = Color.White, BackgroundColor = Color.Transparent };
            button.Clicked += async (sender, e) =>
            {
                // Subscribers must use TrafficInfoPopup as the sender type and string as the
                // argument, or the message does not reach them.
                MessagingCenter.Send(this, message, value);
                await PopupNavigation.Instance.PopAsync();
            };
            return button;
        }
    }
}
