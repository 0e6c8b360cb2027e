/*
 * Draws a vertical linear gradient behind the children of a GradientStacklayout on Android. The
 * colors are copied from the element when it is first attached and reused on every draw.
 */
using Android.Content;
using System;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using BriteDex.Controls;
using Xamarin.Forms.Platform;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Color = Xamarin.Forms.Color;
[assembly: ExportRenderer(typeof(GradientStacklayout), typeof(BriteDex.Droid.Renderers.GradientStacklayoutRenderer))]
namespace BriteDex.Droid.Renderers
{
    public class GradientStacklayoutRenderer : VisualElementRenderer<StackLayout>
    {
        protected override void DispatchDraw(Canvas canvas)
        {
            // The gradient runs from StartColor at the top to EndColor at Height, and Clamp
            // extends the edge colors beyond that span. A new shader and paint are created on each
            // draw.
            Shader shader = new LinearGradient(0, 0, 0, Height, StartColor.ToAndroid(), EndColor.ToAndroid(), Shader.TileMode.Clamp);
            Paint paint = new Paint() { Dither = true };

            paint.SetShader(shader);
            canvas.DrawPaint(paint);

            // Painting the gradient before base.DispatchDraw keeps the children drawn on top of
            // it.
            base.DispatchDraw(canvas);
        }

        Color StartColor { get; set; }
        Color EndColor { get; set; }

        protected override void OnElementChanged(ElementChangedEventArgs<StackLayout> e)
        {
            base.OnElementChanged(e);

            // Colors are read only on a first attach with no previous element; when the element is
            // replaced, the earlier values stay.
            if (e.OldElement != null || this.Element == null)
                return;

            // If the element is not a GradientStacklayout, the cast yields null and the resulting
            // exception is swallowed, leaving both colors at default(Color).
            try
            {
                var gradientStacklayout = e.NewElement as GradientStacklayout;
                StartColor = gradientStacklayout.StartColor;
                EndColor = gradientStacklayout.EndColor;
            }
            catch (Exception)
            {
            }
        }
    }
}
