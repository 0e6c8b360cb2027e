/*
 * Android renderer for every Label that rewrites the native TextView's size from the element's
 * Font in sp units. It does this once when the element is attached and again after each property
 * change.
 */
using System.ComponentModel;
using Android.Widget;
using BriteDex.Droid.Renderers;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: Xamarin.Forms.ExportRenderer(typeof(Label), typeof(CustomLabelFontSizeRenderer))]
namespace BriteDex.Droid.Renderers
{
    public class CustomLabelFontSizeRenderer : LabelRenderer
    {
        protected void setFontSizeAgain()
        {
            TextView Lbl = Control as TextView;
            Label XFLbl = Element as Label;
            if (Lbl != null && XFLbl != null)
            {
                Lbl.SetTextSize(Android.Util.ComplexUnitType.Sp, XFLbl.Font.ToScaledPixel());
            }
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Label> e)
        {
            base.OnElementChanged(e);
            setFontSizeAgain();
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            // This runs on every property change, not only Font, so the sp size is reapplied after
            // whatever the base handler updated.
            setFontSizeAgain();
        }
    }
}
