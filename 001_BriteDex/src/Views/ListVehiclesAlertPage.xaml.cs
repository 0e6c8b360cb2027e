/*
 * Lists the vehicles of one type and sends the user's choice back through MessagingCenter, under
 * the event name the caller passes in. The constructor filters the global vehicle list by type id,
 * looks up each vehicle's class description and binds the rows to the list. A tap sends the chosen
 * vehicle and pops the page. The close button sends "ReloadViews" instead and pops the modal page.
 */
using BriteDex.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BriteDex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ListVehiclesAlertPage : ContentPage
    {
        /// <summary>
        /// Event name used for every reply from this page; it is set in the constructor, before any
        /// tap can happen.
        /// </summary>
        private string myTypesVehEvt = "";

        public ListVehiclesAlertPage(VehicleType vehType, string typesVehiclesEvt)
        {
            InitializeComponent();

            myTypesVehEvt = typesVehiclesEvt;

            Title.Text = vehType.title;

            // If the global list is null or empty, nothing is bound and no message is sent, so the
            // page stays open with an empty list.
            if (Globals.Settings.vehicles != null && Globals.Settings.vehicles.Count > 0)
            {
                List<Vehicle> vehicles = new List<Vehicle>();

                try
                {
                    // Any exception is swallowed and leaves the empty list in place, which leads
                    // to the empty-choice reply below.
                    vehicles = Globals.Settings.vehicles.Where(v => v.typeVeicoloId == vehType.id).ToList();
                }
                catch
                {

                }

                if (vehicles != null && vehicles.Count > 0)
                {
                    List<CustomVehicle> listVehicles = new List<CustomVehicle>();

                    foreach (Vehicle v in vehicles)
                    {
                        string classDescription = "";

                        if (Globals.Settings.vehiclesClasses != null && Globals.Settings.vehiclesClasses.Count > 0)
                        {
                            // The first class with a matching id wins; if none matches, the
                            // description stays empty.
                            VehicleClass vehicleClass = Globals.Settings.vehiclesClasses.Find(vc => vc.id == v.classeVeicoloId);

                            if (vehicleClass != null)
                            {
                                classDescription = vehicleClass.description;
                            }
                        }

                        listVehicles.Add(new CustomVehicle { Id = v.id, Title = v.title, ClassDescription = classDescription, Icon = v.icon });
                    }

                    VehicleList.ItemsSource = listVehicles;

                    return;
                }
                else
                {
                    // The payload is "id|title"; "0|_" marks an empty choice, so the caller gets
                    // an answer even when this type has no vehicles, once this page is pushed.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        Xamarin.Forms.MessagingCenter.Send<App, String>(Xamarin.Forms.Application.Current as App, myTypesVehEvt, "0|_");
                        Navigation.PopAsync();
                    });
                }
            }
        }

        private void VehicleList_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            CustomVehicle vehicle = new CustomVehicle();

            // Every item comes from listVehicles, so the cast holds. For example, Id 7 and Title
            // "Van" send "7|Van".
            vehicle = (CustomVehicle)e.Item;

            Xamarin.Forms.MessagingCenter.Send<App, String>(Xamarin.Forms.Application.Current as App, myTypesVehEvt, vehicle.Id.ToString() + "|" + vehicle.Title);
            Navigation.PopAsync();
        }

        /// <summary>
        /// No vehicle choice is sent on this path, only the reload event with an empty payload.
        /// </summary>
        private async void CloseView_Tapped(object sender, System.EventArgs e)
        {
            Xamarin.Forms.MessagingCenter.Send<App, string>(Xamarin.Forms.Application.Current as App, "ReloadViews", "");

            await Navigation.PopModalAsync();
        }

        /// <summary>
        /// Row model that joins a vehicle's fields with its class description for binding.
        /// </summary>
        private class CustomVehicle
        {
            public int Id { get; set; }
            public string Title { get; set; }
            public string ClassDescription { get; set; }
            public string Icon { get; set; }
        }
    }
}
