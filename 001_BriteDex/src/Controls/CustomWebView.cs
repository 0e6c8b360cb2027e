using Xamarin.Forms;

namespace BriteDex.Controls
{
    /// <summary>
    /// A WebView with zoom and file access set by its Android renderer.
    /// </summary>
    public class CustomWebView : WebView
    {
    }
}
