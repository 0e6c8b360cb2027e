using System.Collections.Generic;
using BriteDex.Models;

namespace BriteDex.Controls
{
    /// <summary>
    /// The traffic map; its Android renderer draws the custom pins.
    /// </summary>
    public class CustomMap : Xamarin.Forms.Maps.Map
    {
        public List<CustomPin> CustomPins { get; set; } = new List<CustomPin>();
    }
}
