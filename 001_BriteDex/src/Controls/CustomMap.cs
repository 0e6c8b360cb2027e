using System.Collections.Generic;
using BriteDex.Models;
using Xamarin.Forms.Maps;

namespace BriteDex.Controls
{
    /// <summary>
    /// The traffic map; its Android renderer draws the custom pins.
    /// </summary>
    public class CustomMap : Map
    {
        public List<CustomPin> CustomPins { get; set; } = new List<CustomPin>();
    }
}
