/*
 * Android renderer for CustomWebView that configures the native WebView once an element is
 * attached. It turns off cross access from file URLs and enables pinch zoom with on-screen zoom
 * controls.
 */
using Android.Content;
using BriteDex.Controls;
using BriteDex.Droid.Renderers;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(CustomWebView), typeof(CustomWebViewRenderer))]
namespace BriteDex.Droid.Renderers
{
    public class CustomWebViewRenderer : WebViewRenderer
    {
        public CustomWebViewRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<WebView> e)
        {
            base.OnElementChanged(e);

            if (e.NewElement != null)
            {
                var webview = Control;
                webview.Settings.AllowUniversalAccessFromFileURLs = false;
                webview.Settings.AllowFileAccessFromFileURLs = false;
                webview.Settings.SetSupportZoom(true);
                webview.Settings.BuiltInZoomControls = true;
                webview.Settings.DisplayZoomControls = true;
            }
        }
    }
}
