namespace BriteDex.Models
{
    /// <summary>
    /// A map pin with what the Android map renderer needs to draw its marker and info window.
    /// </summary>
    public class CustomPin : Xamarin.Forms.Maps.Pin
    {
        public string Layout { get; set; }
        public string PinImage { get; set; }
        public string InfoWindowLeftImage { get; set; }
        public bool HasDetail { get; set; }
        public string DetailTitle { get; set; }
        public string DetailText { get; set; }
        public bool HasWebcam { get; set; }
        public string WebcamBorder { get; set; }
        public bool IsArea { get; set; }
        public bool FlashShow { get; set; }
        public bool IsDarkMode { get; set; }
        public string Lang { get; set; }
        public float Temperature { get; set; }
        public string TemperatureLabel { get; set; }
    }
}
