using System;
using BriteDex.Constants;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BriteDex.Views
{
    public partial class TrafficInfoPage : ContentPage
    {
        private enum RangeHours { ZeroSix = 0, SevenTwelve = 1, ThirtheenEighteen = 2, NineteenTwentyfour = 3 };
        /// <summary>
        /// Static, so it is captured once when the type is first used, not per page.
        /// </summary>
        private static DateTime dateNow = DateTime.Now; 
    }
}
