/*
 * Renders the app's custom map control on Google Maps, drawing pins with bundled drawables and a
 * custom info-window layout. OnElementChanged captures the control's CustomPins list. OnMapReady
 * hooks the info-window click and registers this renderer as the info-window adapter. Both the
 * click handler and GetInfoContents find the pin behind a marker by matching its position against
 * that list. Clicking a window sends a MessagingCenter message to open a detail or webcam page,
 * and two flags block a second open until a matching close message resets them.
 */
using Android.Content;
using Android.Gms.Maps;
using Android.Gms.Maps.Model;
using BriteDex.Controls;
using BriteDex.Droid.Renderers;
using BriteDex.Models;
using System;
using System.Collections.Generic;
using Android.Views;
using Android.App;
using Android.Widget;
using Xamarin.Forms.Platform.Android;
using CustomMapControl = BriteDex.Controls.CustomMap;

[assembly: Xamarin.Forms.ExportRenderer(typeof(CustomMapControl), typeof(CustomMapRenderer))]
namespace BriteDex.Droid.Renderers
{
    public class CustomMapRenderer : Xamarin.Forms.Maps.Android.MapRenderer, GoogleMap.IInfoWindowAdapter
    {
        /// <summary>
        /// Set from the control when an element is attached; GetCustomPin iterates it, so it must
        /// be non-null before any marker event arrives.
        /// </summary>
        List<CustomPin> customPins;

        List<MarkerOptions> markerOpsList = new List<MarkerOptions>();

        /// <summary>
        /// Each flag is cleared when its page is requested and set again only by the matching close
        /// message, so repeated clicks request at most one page of each kind at a time.
        /// </summary>
        bool canOpenDetailGenericView = true;
        bool canOpenListWebcamView = true;

        public CustomMapRenderer(Android.Content.Context context) : base(context)
        {
        }

        protected override void OnElementChanged(Xamarin.Forms.Platform.Android.ElementChangedEventArgs<Xamarin.Forms.Maps.Map> e)
        {
            base.OnElementChanged(e);

            // Detaches the click handler when the element is replaced; it pairs with the
            // subscription made in OnMapReady.
            if (e.OldElement != null)
            {
                NativeMap.InfoWindowClick -= OnInfoWindowClick;
            }

            if (e.NewElement != null)
            {
                // The export attribute registers this renderer for CustomMap, so the cast expects
                // that type and throws for any other.
                var formsMap = (CustomMapControl)e.NewElement;
                // Holds the control's list object itself, not a copy, so later additions to that
                // same list are visible to GetCustomPin.
                customPins = formsMap.CustomPins;
            }
        }

        protected override void OnMapReady(GoogleMap map)
        {
            base.OnMapReady(map);

            NativeMap.InfoWindowClick += OnInfoWindowClick;
            NativeMap.UiSettings.ZoomControlsEnabled = false;
            NativeMap.UiSettings.ScrollGesturesEnabled = true;
            NativeMap.UiSettings.MyLocationButtonEnabled = false;
            NativeMap.UiSettings.MapToolbarEnabled = false;
            NativeMap.TrafficEnabled = true;
            // With this object as adapter, the map first calls GetInfoWindow, which returns null.
            // It then calls GetInfoContents for the content drawn inside the default frame.
            NativeMap.SetInfoWindowAdapter(this);
        }

        protected override MarkerOptions CreateMarker(Xamarin.Forms.Maps.Pin pin)
        {
            MarkerOptions markerOptions = base.CreateMarker(pin);

            // Only CustomPin instances are customized; other pins keep the base options unchanged.
            if (pin is CustomPin customPin)
            {
                // Title and snippet become marker.Title and marker.Snippet, which GetInfoContents
                // later copies into the info-window labels.
                markerOptions.SetTitle(customPin.Label);
                markerOptions.SetSnippet(customPin.Address);

                // Maps the pin's image file name to a bundled drawable; a name not listed here
                // keeps whatever icon the base options carry.
                switch (customPin.PinImage)
                {
                    case "pin_alert.png":
                        markerOptions.SetIcon(BitmapDescriptorFactory.FromResource(Resource.Drawable.pin_alert));
                        break;
                    case "pin_info.png":
                        markerOptions.SetIcon(BitmapDescriptorFactory.FromResource(Resource.Drawable.pin_info));
                        break;
                    case "pin_closed.png":
                        markerOptions.SetIcon(BitmapDescriptorFactory.FromResource(Resource.Drawable.pin_closed));
                        break;
                    case "pin_green.png":
                        markerOptions.SetIcon(BitmapDescriptorFactory.FromResource(Resource.Drawable.pin_green));
                        break;
                    case "pin_yellow.png":
                        markerOptions.SetIcon(BitmapDescriptorFactory.FromResource(Resource.Drawable.pin_yellow));
                        break;
                    case "pin_red.png":
                        markerOptions.SetIcon(BitmapDescriptorFactory.FromResource(Resource.Drawable.pin_red));
                        break;
                    case "pin_black.png":
                        markerOptions.SetIcon(BitmapDescriptorFactory.FromResource(Resource.Drawable.pin_black));
                        break;

                }

                // Anchoring at (0.5, 0.5) centers the icon on the coordinate instead of the
                // default bottom-center point.
                markerOptions.Anchor(0.5f, 0.5f);

                // Adds a marker right away and opens its info window, so flagged pins show their
                // window without a tap.
                if (customPin.FlashShow)
                {
                    this.NativeMap.AddMarker(markerOptions).ShowInfoWindow();
                }
            }

            return markerOptions;
        }

        void OnInfoWindowClick(object sender, GoogleMap.InfoWindowClickEventArgs e)
        {
            // Lookup is by position, so two pins at identical coordinates both resolve to the
            // first one in the list.
            var customPin = GetCustomPin(e.Marker);
            if (customPin != null)
            {
                // Detail takes priority: a pin with both HasDetail and HasWebcam opens only the
                // detail page.
                if (customPin.HasDetail)
                {
                    if (canOpenDetailGenericView)
                    {
                        // The payload is title and text joined by '|'; for example, title "Closed"
                        // and text "Snow" give "Closed|Snow". A null part becomes an empty string
                        // in the concatenation.
                        Xamarin.Forms.MessagingCenter.Send(Xamarin.Forms.Application.Current as App, "OpenGenericAlertDetailPage", customPin.DetailTitle + "|" + customPin.DetailText);

                        // Unsubscribing before subscribing keeps exactly one close handler
                        // registered on the application object, however many times windows are
                        // clicked.
                        Xamarin.Forms.MessagingCenter.Unsubscribe<App, string>(Xamarin.Forms.Application.Current, "CloseGenericAlertDetailPage");
                        Xamarin.Forms.MessagingCenter.Subscribe<App, string>(Xamarin.Forms.Application.Current, "CloseGenericAlertDetailPage", (snd, arg) =>
                        {
                            canOpenDetailGenericView = true;
                        });

                        // Cleared after the send, so further clicks on detail pins are ignored
                        // until a CloseGenericAlertDetailPage message is received.
                        canOpenDetailGenericView = false;
                    }
                }
                else if (customPin.HasWebcam)
                {
                    if (canOpenListWebcamView)
                    {
                        // The payload is the webcam border value, then '|', then "True" or "False"
                        // from bool.ToString().
                        Xamarin.Forms.MessagingCenter.Send(Xamarin.Forms.Application.Current as App, "OpenWebcamListPage", customPin.WebcamBorder + "|" + customPin.IsArea.ToString());

                        Xamarin.Forms.MessagingCenter.Unsubscribe<App, string>(Xamarin.Forms.Application.Current, "CloseWebcamListPage");
                        Xamarin.Forms.MessagingCenter.Subscribe<App, string>(Xamarin.Forms.Application.Current, "CloseWebcamListPage", (snd, arg) =>
                        {
                            canOpenListWebcamView = true;
                        });

                        // Applies the same one-at-a-time gate as the detail page, released by
                        // CloseWebcamListPage.
                        canOpenListWebcamView = false;
                    }
                }
               
            }
        }

        public Android.Views.View GetInfoContents(Marker marker)
        {
            // Gets an inflater from the application context; if none is returned, the method
            // returns null and the map shows its default info-window content.
            var inflater = Android.App.Application.Context.GetSystemService(Context.LayoutInflaterService) as Android.Views.LayoutInflater;
            if (inflater != null)
            {
                var customPin = GetCustomPin(marker);
                // Markers whose position matches no custom pin also fall back to the default
                // window.
                if (customPin == null)
                {
                    return null;
                }

                global::Android.Views.View view;
                // The "FULL" layout adds a temperature label and icon; any other value, including
                // null, uses the plain layout.
                if (customPin.Layout == "FULL")
                {
                    view = inflater.Inflate(Resource.Layout.InfoWindowFull, null);
                    var labelTemperature = view.FindViewById<TextView>(Resource.Id.InfoWindowTemperature);
                    if (labelTemperature != null)
                    {
                        labelTemperature.Text = customPin.TemperatureLabel;
                    }

                    var imageViewTemperature = view.FindViewById<ImageView>(Resource.Id.InfoWindowImageTemperature);
                    if (imageViewTemperature != null)
                    {
                        // Only a temperature of zero or below swaps in the red drawable; above
                        // zero the layout's own image stays.
                        if (customPin.Temperature <= 0)
                        {
                            imageViewTemperature.SetImageResource(Resource.Drawable.meteo_red);
                        }
                    }
                }
                else
                {
                    view = inflater.Inflate(Resource.Layout.InfoWindow, null);
                }

                // Both layouts must contain InfoWindowBtn, because the button is used below
                // without a null check; the other views are set only if found.
                var tcaInfoTitle = view.FindViewById<TextView>(Resource.Id.InfoWindowLabel);
                var tcaInfoQueue = view.FindViewById<TextView>(Resource.Id.InfoWindowQueue);
                var tcaInfoIcon = view.FindViewById<ImageView>(Resource.Id.InfoWindowImage);
                var button = view.FindViewById<ImageButton>(Resource.Id.InfoWindowBtn);

                // These values come back from the marker as set in CreateMarker from the pin's
                // Label and Address.
                if (tcaInfoTitle != null)
                    tcaInfoTitle.Text = marker.Title;
                if (tcaInfoQueue != null)
                    tcaInfoQueue.Text = marker.Snippet;


                if (tcaInfoIcon != null)
                {
                    // An image name not listed here leaves the layout's default icon.
                    switch (customPin.InfoWindowLeftImage)
                    {
                        case "alert.png":
                            tcaInfoIcon.SetImageResource(Resource.Drawable.alert);                            
                            break;
                        case "car_black.png":
                            tcaInfoIcon.SetImageResource(Resource.Drawable.car_black);
                            break;
                        case "car_green.png":
                            tcaInfoIcon.SetImageResource(Resource.Drawable.car_green);
                            break;
                        case "car_red.png":
                            tcaInfoIcon.SetImageResource(Resource.Drawable.car_red);
                            break;
                        case "car_white.png":
                            tcaInfoIcon.SetImageResource(Resource.Drawable.car_white);
                            break;
                        case "car_yellow.png":
                            tcaInfoIcon.SetImageResource(Resource.Drawable.car_yellow);
                            break;
                        case "closed.png":
                            tcaInfoIcon.SetImageResource(Resource.Drawable.closed);
                            break;
                        case "info.png":
                            tcaInfoIcon.SetImageResource(Resource.Drawable.info);
                            break;
                        case "truck_black.png":
                            tcaInfoIcon.SetImageResource(Resource.Drawable.truck_black);
                            break;
                        case "truck_green.png":
                            tcaInfoIcon.SetImageResource(Resource.Drawable.truck_green);
                            break;
                        case "truck_red.png":
                            tcaInfoIcon.SetImageResource(Resource.Drawable.truck_red);
                            break;
                        case "truck_white.png":
                            tcaInfoIcon.SetImageResource(Resource.Drawable.truck_white);
                            break;
                        case "truck_yellow.png":
                            tcaInfoIcon.SetImageResource(Resource.Drawable.truck_yellow);
                            break;
                    }          
                }

                // Button state mirrors OnInfoWindowClick. A pin with neither detail nor webcam has
                // nothing to open, so the button is hidden; webcam pins show the webcam icon, and
                // detail pins show a language-specific magnifier.
                if (!customPin.HasDetail && !customPin.HasWebcam)
                    button.Visibility = ViewStates.Invisible;
                else if (customPin.HasWebcam)
                    button.SetImageResource(customPin.IsDarkMode ? Resource.Drawable.iconwebcam : Resource.Drawable.iconwebcam);
                else
                {
                    // "ita" and "fra" get their own images; any other code, and also an empty or
                    // null one, falls back to the English image.
                    if(!string.IsNullOrEmpty(customPin.Lang))
                    {
                        if (customPin.Lang == "ita")
                            button.SetImageResource(Resource.Drawable.magnifier_ita);
                        else if (customPin.Lang == "fra")
                            button.SetImageResource(Resource.Drawable.magnifier_fra);
                        else
                            button.SetImageResource(Resource.Drawable.magnifier_eng);
                    }
                    else
                        button.SetImageResource(Resource.Drawable.magnifier_eng);
                }

                return view;
            }
            return null;
        }

        /// <summary>
        /// Returning null lets the map draw its default frame and ask GetInfoContents for what goes
        /// inside.
        /// </summary>
        public Android.Views.View GetInfoWindow(Marker marker)
        {
            return null;
        }

        /// <summary>
        /// Linear search that builds a Position from the marker's latitude and longitude, compares
        /// it for equality with each pin's Position, and returns null when nothing matches.
        /// </summary>
        CustomPin GetCustomPin(Marker annotation)
        {
            var position = new Xamarin.Forms.Maps.Position(annotation.Position.Latitude, annotation.Position.Longitude);
            foreach (var pin in customPins)
            {
                if (pin.Position == position)
                {
                    return pin;
                }
            }
            return null;
        }
    }

}
