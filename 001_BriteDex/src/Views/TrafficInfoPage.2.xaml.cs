using System;
using BriteDex.Controls;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BriteDex.Views
{
    public partial class TrafficInfoPage : ContentPage
    {
        /// <summary>
        /// The string passed tells the popup which list to show, month or direction.
        /// </summary>
        async void lbMonth_Tapped(object sender, EventArgs e)
        {
            await PopupNavigation.Instance.PushAsync(new TrafficInfoPopup("monthPopUp"));
        }

        async void lbDirection_Tapped(object sender, EventArgs e)
        {
            await PopupNavigation.Instance.PushAsync(new TrafficInfoPopup("directionPopUp"));
        }

        /// <summary>
        /// Only one of the four six-hour blocks stays on at a time; switching a block off by itself
        /// leaves the labels and data of the last block shown.
        /// </summary>
        async void Btn0006Toggled(object sender, ToggledEventArgs e)
        {
            if (e.Value == true)
            {
                // Setting the other switches off fires their Toggled handlers with a false value,
                // which they ignore, so only this block's labels and data load.
                Btn0712.IsToggled = false;
                Btn1318.IsToggled = false;
                Btn1924.IsToggled = false;
                // The six labels are one-hour slots inside the block, e.g. this block covers hours
                // 0 to 6 as 00 - 01 through 05 - 06.
                lbl1.Text = "00 - 01";
                lbl2.Text = "01 - 02";
                lbl3.Text = "02 - 03";
                lbl4.Text = "03 - 04";
                lbl5.Text = "04 - 05";
                lbl6.Text = "05 - 06";
                LoadData(RangeHours.ZeroSix);
            }
        }

        async void Btn0712Toggled(object sender, ToggledEventArgs e)
        {
            if (e.Value == true)
            {
                Btn0006.IsToggled = false;
                Btn1318.IsToggled = false;
                Btn1924.IsToggled = false;
                // The labels run from 06 to 12 here, one hour per label.
                lbl1.Text = "06 - 07";
                lbl2.Text = "07 - 08";
                lbl3.Text = "08 - 09";
                lbl4.Text = "09 - 10";
                lbl5.Text = "10 - 11";
                lbl6.Text = "11 - 12";
                LoadData(RangeHours.SevenTwelve);
            }
        }

        async void Btn1318Toggled(object sender, ToggledEventArgs e)
        {
            if (e.Value == true)
            {
                Btn0006.IsToggled = false;
                Btn0712.IsToggled = false;
                Btn1924.IsToggled = false;
                lbl1.Text = "12 - 13";
                lbl2.Text = "13 - 14";
                lbl3.Text = "14 - 15";
                lbl4.Text = "15 - 16";
                lbl5.Text = "16 - 17";
                lbl6.Text = "17 - 18";
                LoadData(RangeHours.ThirtheenEighteen);
            }
        }

        async void Btn1924Toggled(object sender, ToggledEventArgs e)
        {
            if (e.Value == true)
            {
                Btn0006.IsToggled = false;
                Btn0712.IsToggled = false;
                Btn1318.IsToggled = false;
                lbl1.Text = "18 - 19";
                lbl2.Text = "19 - 20";
                lbl3.Text = "20 - 21";
                lbl4.Text = "21 - 22";
                lbl5.Text = "22 - 23";
                lbl6.Text = "23 - 24";
                LoadData(RangeHours.NineteenTwentyfour);
            }
        }

        /// <summary>
        /// The reload message is sent before the navigation message, so views are asked to refresh
        /// before the app returns to the main page.
        /// </summary>
        async void CloseView_Tapped(object sender, EventArgs e)
        {
            //Message center to reload every view
            MessagingCenter.Send((App)Application.Current, "ReloadViews", "");

            MessagingCenter.Send((App)Application.Current, "GoToMainPage", "");
        }
    }
}
