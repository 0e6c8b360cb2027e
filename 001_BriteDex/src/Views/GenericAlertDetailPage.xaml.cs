/*
 * Shows a page with a title, a message and an optional button that opens the works calendar in a
 * web view. When the calendar is wanted, the constructor looks up two labels from the global
 * settings once, and both the button text and the click handler reuse the first label. Leaving the
 * page sends a close message unless events were turned off.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using BriteDex.Classes;
using Rg.Plugins.Popup;
using Xamarin.Forms.Xaml.Diagnostics;
using BriteDex.Models;
using Plugin.GoogleClient;

namespace BriteDex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GenericAlertDetailPage : ContentPage
    {
        /// <summary>
        /// Set from the constructor; when false, OnDisappearing sends no close message.
        /// </summary>
        private bool _SendEvents;

        private Labels TrafficoTitleCalendarioLavoriLabel;
        private Labels PopupCalendarioLavoriVisibileLabel;

        public GenericAlertDetailPage(string title, string message, bool SendEvents = true, bool showCalendario = false)
        {
            InitializeComponent();
            
            if (showCalendario)
            {
                // If the list is null or empty, or showCalendario is false, both labels stay null
                // and every caption falls back to "Calendario lavori".
                if (Globals.Settings.labels != null && Globals.Settings.labels.Count > 0)
                {
                    TrafficoTitleCalendarioLavoriLabel = Globals.Settings.labels.Find(l => l.Key == "TrafficoTitleCalendarioLavori");
                    PopupCalendarioLavoriVisibileLabel = Globals.Settings.labels.Find(l => l.Key == "PopupCalendarioLavoriVisibile");
                }

                ActionButton.Text = TrafficoTitleCalendarioLavoriLabel != null ? TrafficoTitleCalendarioLavoriLabel.Value : "Calendario lavori";
                // The button shows only when the value is exactly lowercase "true"; "True" or a
                // missing label leaves the visibility set in the XAML.
                if (PopupCalendarioLavoriVisibileLabel != null && PopupCalendarioLavoriVisibileLabel.Value == "true")
                    ActionButton.IsVisible = true;
            }
            
            Title.Text = title;
            Detail.Text = message;
            _SendEvents = SendEvents;
        }

        private async void DoActionClicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new WebViewPage(TrafficoTitleCalendarioLavoriLabel != null ? TrafficoTitleCalendarioLavoriLabel.Value : "Calendario lavori", ApiCalls.UrlCalendarioLavori));
        }

        private async void CloseView_Tapped(object sender, EventArgs e)
        {
            // This only broadcasts a reload; the handler does not pop the page.
            MessagingCenter.Send<App, string>(Xamarin.Forms.Application.Current as App, "ReloadViews", "");
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            // The close is told however the page is left (logo, back key), so the map's info pin
            // opens it again.
            if (_SendEvents)
            {
                MessagingCenter.Send<App, string>(Xamarin.Forms.Application.Current as App, "CloseGenericAlertDetailPage", "");
                MessagingCenter.Unsubscribe<App, string>(Xamarin.Forms.Application.Current, "CloseGenericAlertDetailPage");
            }
        }
    }
}
