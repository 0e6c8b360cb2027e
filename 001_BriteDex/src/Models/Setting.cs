/*
 * Holds the settings payload kept in Globals.Settings: text labels, map data, webcams, vehicles
 * with their classes and types, profiles, alerts and informations text, and a popup.
 */
using System.Collections.Generic;

namespace BriteDex.Models
{
    public class Setting
    {
        public List<Labels> labels { get; set; }
        public Map map { get; set; }
        public WebcamZone webcams { get; set; }
        public List<Vehicle> vehicles { get; set; }
        public List<VehicleClass> vehiclesClasses { get; set; }
        public List<VehicleType> vehiclesTypes { get; set; }
        public List<Profile> profiles { get; set; }
        public string alerts { get; set; }
        public string informations { get; set; }
        public Popup popup { get; set; }
    }
}
