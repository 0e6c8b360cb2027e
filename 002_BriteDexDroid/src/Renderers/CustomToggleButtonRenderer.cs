/*
 * Gives the ToggleButton control the same sp font-size handling as the Button renderer, unchanged.
 */
using BriteDex.Controls;
using BriteDex.Droid.Renderers;
using Xamarin.Forms.Platform.Android;

[assembly: Xamarin.Forms.ExportRenderer(typeof(ToggleButton), typeof(CustomToggleButtonRenderer))]
namespace BriteDex.Droid.Renderers
{
    public class CustomToggleButtonRenderer : CustomButtonFontSizeRenderer
    {
    }
}
