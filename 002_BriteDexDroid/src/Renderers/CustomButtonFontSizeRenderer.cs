/*
 * Attaches an Android renderer to every Xamarin.Forms Button that sets the native button's text
 * size from the element's Font in sp units. The size is applied when an element is attached and
 * again when the Font property changes. Each time it runs after the base renderer, so this value
 * is the last one written.
 */
using System.ComponentModel;
using Android.Widget;
using BriteDex.Droid.Renderers;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: Xamarin.Forms.ExportRenderer(typeof(Xamarin.Forms.Button), typeof(CustomButtonFontSizeRenderer))]
namespace BriteDex.Droid.Renderers
{
    public class CustomButtonFontSizeRenderer : ButtonRenderer
    {
        protected void setFontSizeAgain()
        {
            Android.Widget.Button Btn = Control as Android.Widget.Button;
            Xamarin.Forms.Button XFBtn = Element as Xamarin.Forms.Button;
            // Either cast can yield null before a native control or element exists, and then
            // nothing is set.
            if (Btn != null && XFBtn != null)
            {
                Btn.SetTextSize(Android.Util.ComplexUnitType.Sp, XFBtn.Font.ToScaledPixel());
            }
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.Button> e)
        {
            base.OnElementChanged(e);
            setFontSizeAgain();
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            if (e.PropertyName == Xamarin.Forms.Button.FontProperty.PropertyName)
            {
                setFontSizeAgain();
            }
        }

    }
}
