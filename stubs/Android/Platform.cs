// Stands in for Xamarin.Forms.Platform.Android: the renderer bases the app's renderers derive from, ExportRenderer and the conversions they call.
using System;
using System.ComponentModel;
using System.Net.Http;
using Android.Content;
using Xamarin.Essentials;
using Xamarin.Forms.Internals;
using AButton = Android.Widget.Button;
using AColor = Android.Graphics.Color;
using AView = Android.Views.View;
using AWebView = Android.Webkit.WebView;

namespace Xamarin.Forms
{
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportRendererAttribute : HandlerAttribute
    {
        public ExportRendererAttribute(Type handler, Type target) : base(handler, target)
        {
        }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
    {
        public ElementChangedEventArgs(TElement oldElement, TElement newElement)
        {
            OldElement = oldElement;
            NewElement = newElement;
        }

        public TElement OldElement { get; }
        public TElement NewElement { get; }
    }

    public interface IVisualElementRenderer : IRegisterable
    {
        VisualElement Element { get; }
        AView View { get; }
        void SetElement(VisualElement element);
    }

    public abstract class VisualElementRenderer<TElement> : global::Android.Views.ViewGroup, IVisualElementRenderer where TElement : VisualElement
    {
        protected VisualElementRenderer(Context context) : base(context)
        {
        }

        [Obsolete("Use the constructor that takes a Context")]
        protected VisualElementRenderer() : this(global::Android.App.Application.Context)
        {
        }

        public TElement Element { get; private set; }
        VisualElement IVisualElementRenderer.Element => Element;
        public AView View => this;

        public void SetElement(VisualElement element)
        {
            var oldElement = Element;
            if (oldElement != null)
                oldElement.PropertyChanged -= OnElementPropertyChanged;
            Element = (TElement)element;
            if (Element != null)
                Element.PropertyChanged += OnElementPropertyChanged;
            OnElementChanged(new ElementChangedEventArgs<TElement>(oldElement, Element));
        }

        protected virtual void OnElementChanged(ElementChangedEventArgs<TElement> e)
        {
        }

        protected virtual void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
        }
    }

    // The native control is the renderer's only child.
    public abstract class ViewRenderer<TView, TNativeView> : VisualElementRenderer<TView> where TView : View where TNativeView : AView
    {
        protected ViewRenderer(Context context) : base(context)
        {
        }

        [Obsolete("Use the constructor that takes a Context")]
        protected ViewRenderer()
        {
        }

        public TNativeView Control { get; private set; }

        protected void SetNativeControl(TNativeView control)
        {
            Control = control;
            AddView(control);
        }
    }

    public class ButtonRenderer : ViewRenderer<Button, AButton>
    {
        public ButtonRenderer(Context context) : base(context)
        {
        }

        [Obsolete("Use the constructor that takes a Context")]
        public ButtonRenderer()
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Button> e)
        {
            base.OnElementChanged(e);
            // This stub only creates the native button, where Forms' ButtonRenderer also copies
            // the Button's text, colors and font to it and wires up its clicks.
            if (e.NewElement != null && Control == null)
                SetNativeControl(new AButton(Context));
        }
    }

    public class LabelRenderer : ViewRenderer<Label, global::Android.Widget.TextView>
    {
        public LabelRenderer(Context context) : base(context)
        {
        }

        [Obsolete("Use the constructor that takes a Context")]
        public LabelRenderer()
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Label> e)
        {
            base.OnElementChanged(e);
            // This stub only creates the native text view, where Forms' LabelRenderer also copies
            // the Label's text, color and font to it.
            if (e.NewElement != null && Control == null)
                SetNativeControl(new global::Android.Widget.TextView(Context));
        }
    }

    // Loads the element's source and reports Navigated with the result, as the real one does when the page has loaded or failed.
    public class WebViewRenderer : ViewRenderer<WebView, AWebView>, IWebViewDelegate
    {
        static readonly HttpClient http = new HttpClient();

        public WebViewRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<WebView> e)
        {
            base.OnElementChanged(e);
            if (e.NewElement == null)
                return;
            if (Control == null)
                SetNativeControl(new AWebView(Context));
            e.NewElement.ReloadRequested += OnReloadRequested;
            Element.Source?.Load(this);
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            if (e.PropertyName == WebView.SourceProperty.PropertyName)
                Element.Source?.Load(this);
        }

        void OnReloadRequested(object sender, EventArgs e) => Element.Source?.Load(this);

        // A GET of the page: Success when it is answered, Failure on an error status or while the phone is offline.
        public async void LoadUrl(string url)
        {
            var result = WebNavigationResult.Failure;
            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                try
                {
                    using (var response = await http.GetAsync(url))
                        if (response.IsSuccessStatusCode)
                            result = WebNavigationResult.Success;
                }
                catch (HttpRequestException)
                {
                }
            }
            ((IWebViewController)Element).SendNavigated(new WebNavigatedEventArgs(WebNavigationEvent.NewPage, Element.Source, url, result));
        }

        /// <summary>
        /// This stub throws for HTML sources, where Forms on Android loads the HTML into the web
        /// view against the base URL.
        /// </summary>
        public void LoadHtml(string html, string baseUrl) => throw new NotSupportedException();
    }

    public static class ColorExtensions
    {
        public static AColor ToAndroid(this Color self) => new AColor((byte)(255 * self.R), (byte)(255 * self.G), (byte)(255 * self.B), (byte)(255 * self.A));
    }

    public static class FontExtensions
    {
        // The app names no text size: a font has Android's default size or its own.
        public static float ToScaledPixel(this Font self) => self.IsDefault ? 14 : (float)self.FontSize;
    }
}
