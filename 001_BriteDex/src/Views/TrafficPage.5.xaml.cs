using BriteDex.Controls;
using BriteDex.Data;
using BriteDex.Dialogs;
using BriteDex.Models;
using BriteDex.Services;
using Plugin.GoogleClient;
using Plugin.GoogleClient.Shared;
using Rg.Plugins.Popup.Extensions;
using System.Net.Http;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Xamarin.Forms.Xaml;

namespace BriteDex.Views
{
    [XamlCompilationAttribute(XamlCompilationOptions.Compile)]
    public partial class TrafficPage : ContentPage
    {
        public TrafficPage()
        {
            InitializeComponent();

            this.Padding = new Thickness(0, Constants.GetStatusBarHeight(), 0, 0);

            // The handler is attached before Init starts, so updates raised while Init runs are
            // not lost.
            _model = TrafficData.Instance;
            _model.Updater += UpdateUIComponents;
            // Init runs without being awaited, so the constructor returns at once and failures
            // surface only inside the task.
            _ = _model.Init();

            NavigationPage.SetHasNavigationBar(this, false);
        }
    }

    public class NewsCustomButton : Button
    {
        public int Id { get; set; }
    }
}
