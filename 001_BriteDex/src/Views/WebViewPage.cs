/*
 * Shows one web address in a WebView, with a reload button and a loading indicator. The
 * constructor sets the button text from the global label list and loads the address, the indicator
 * hides when navigation finishes and shows again on reload, and closing sends two app-wide
 * messages.
 */
using BriteDex.Controls;
using BriteDex.Models;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BriteDex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WebViewPage : ContentPage
    {
        Labels WebviewReloadLabel;
        
        /// <summary>
        /// Kept so that Reload_Clicked can rebuild the same source.
        /// </summary>
        string _source = "";

        public WebViewPage(string title, string source)
        {
            InitializeComponent();
            _source = source;
            if (Globals.Settings.labels != null && Globals.Settings.labels.Count > 0)
            {
                WebviewReloadLabel = Globals.Settings.labels.Find(l => l.Key == "WebviewReload");
            }
            // Falls back to "Reload" when settings hold no labels or no label keyed
            // "WebviewReload".
            ReloadToolbarItem.Text = WebviewReloadLabel != null ? WebviewReloadLabel.Value : "Reload";
            Title = title;
            webView.Source = new UrlWebViewSource { Url = _source };
            webView.Reload();
        }

        private void webView_Navigated(object sender, WebNavigatedEventArgs e)
        {
            activityLoader.IsVisible = false;
        }

        private void Reload_Clicked(object sender, EventArgs e)
        {
            activityLoader.IsVisible = true;
            webView.Source = new UrlWebViewSource { Url = _source };
            webView.Reload();
        }        
        
        private async void CloseView_Tapped(object sender, EventArgs e)
        {
            // The page does no navigation itself: it sends "ReloadViews" first and then
            // "GoToMainPage" to subscribers listening on the App.
            MessagingCenter.Send<App, string>(Application.Current as App, "ReloadViews", "");
            MessagingCenter.Send<App, string>(Application.Current as App, "GoToMainPage", "");
        }
    }
}
