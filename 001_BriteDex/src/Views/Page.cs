/*
 * Holds plain settable data for one page entry: image and video flags, an image string, three text
 * lines and an integer width and height, with no logic of its own.
 */
using Xamarin.Essentials;
using Xamarin.Forms;
using BriteDex.Models;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Com.OneSignal;
using Plugin.GoogleClient.Shared;
using Xamarin.Forms.PancakeView;
using Xamarin.Forms.Maps;
using Nancy.Json;

namespace BriteDex.Views
{
    public class Page
    {
        public bool IsImage { get; set; }
        public bool IsVideo { get; set; }
        public string Image { get; set; }
        public string NormalLine { get; set; }
        public string BoldLine { get; set; }
        /// <summary>
        /// Nothing here ties this flag to ThinLine, so callers must set both consistently
        /// themselves.
        /// </summary>
        public bool HasThinLine { get; set; }
        public string ThinLine { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
    }
}
