using Xamarin.Forms;

namespace BriteDex.Controls
{
    /// <summary>
    /// A StackLayout painted with a vertical gradient by its Android renderer.
    /// </summary>
    public class GradientStacklayout : StackLayout
    {
        public Color StartColor { get; set; }
        public Color EndColor { get; set; }
    }
}
