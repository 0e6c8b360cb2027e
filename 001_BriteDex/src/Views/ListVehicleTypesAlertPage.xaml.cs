/*
 * Lists the vehicle types from the global settings, titled by a localized label. Tapping a type
 * opens a vehicle list page with that type and this page's event name. When an App message arrives
 * under that name, its string is resent under the second constructor argument and this page is
 * popped. Closing sends a reload message and pops the modal stack.
 */
using BriteDex.Models;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BriteDex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ListVehicleTypesAlertPage : ContentPage
    {
        string myTypesVehEvt = "";
        Labels VeicoliSelezionaLabel;
        public ListVehicleTypesAlertPage(string typesVehiclesEvt, string mezzoVehicleEvt)
        {
            InitializeComponent();

            if (Globals.Settings.labels != null && Globals.Settings.labels.Count > 0)
            {
                VeicoliSelezionaLabel = Globals.Settings.labels.Find(l => l.Key == "VeicoliSeleziona");
            }

            myTypesVehEvt = typesVehiclesEvt;
            // Falls back to fixed Italian text when the labels are missing or lack the key.
            Title.Text = VeicoliSelezionaLabel != null ? VeicoliSelezionaLabel.Value : "Seleziona tipo veicolo";

            if (Globals.Settings.vehiclesTypes != null &&
                Globals.Settings.vehiclesTypes.Count > 0)
            {
                VehicleTypesList.ItemsSource = Globals.Settings.vehiclesTypes;
            }
            // Unsubscribing first keeps a repeated subscription under the same name from adding a
            // duplicate handler.
            MessagingCenter.Unsubscribe<App, String>(Application.Current, myTypesVehEvt);
            MessagingCenter.Subscribe<App, String>(Application.Current, myTypesVehEvt, (snd, arg) =>
            {
                passItemToPop(mezzoVehicleEvt, arg);
            });

        }
        void passItemToPop(string evt, string item)
        {
            MessagingCenter.Send<App, String>(Application.Current as App, evt, item);
            // Dropping the subscription before popping stops later messages under this name from
            // reaching the removed page.
            MessagingCenter.Unsubscribe<App, String>(Application.Current, myTypesVehEvt);
            Navigation.PopAsync();
        }

        void VehicleTypesList_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            VehicleType myVehType = (VehicleType)e.Item;
            Navigation.PushAsync(new ListVehiclesAlertPage(myVehType, myTypesVehEvt));
        }
        async void CloseView_Tapped(Object sender, EventArgs e)
        {
            MessagingCenter.Send<App, String>(Application.Current as App, "ReloadViews", "");
            await Navigation.PopModalAsync();
        }
    }
}
