using System;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Timers;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Xamarin.Forms.Xaml;
using BriteDex.Resx;

using BriteDex.Classes;
using BriteDex.Models;
using BriteDex.Views;
using System.Globalization;
using BriteDex.ViewModels;
using Xamarin.Essentials;
using Rg.Plugins.Popup.Extensions;

using Point = Xamarin.Forms.Point;
using Easing = Xamarin.Forms.Easing;

namespace BriteDex.Views
{
    public partial class TrafficPage: ContentPage
    {
        #region Method + Listner

        /// <summary>
        /// Builds all map pins from Globals.Settings and the cached weather. Closed tunnel sides
        /// get the fixed "pin_closed.png" instead of the traffic-coloured image. Regulation-area
        /// pins are built for every user but added only for commercial profiles.
        /// </summary>
        private void addPins()
        {
            if (Application.Current.Properties.ContainsKey("WeatherItaArea"))
            {
                wItaArea = js.Deserialize<Models.Weather>((string)Application.Current.Properties["WeatherItaArea"]);
            }
            if (Application.Current.Properties.ContainsKey("WeatherFraArea"))
            {
                wFraArea = js.Deserialize<Models.Weather>((string)Application.Current.Properties["WeatherFraArea"]);
            }
            // First throws InvalidOperationException if no temperature entry has country "ITALY"
            // (or "FRANCE" on the next line), so settings must always carry both sides.
            float temperatureItaTunnel = Globals.Settings.map.info.temperature.First(t => t.country == "ITALY").degrees;
            float temperatureFraTunnel = Globals.Settings.map.info.temperature.First(t => t.country == "FRANCE").degrees;
            // Area temperatures come from cached weather when present and otherwise fall back to
            // the tunnel reading for the same side, so an area pin always shows some value.
            float temperatureItaArea = wItaArea != null ? wItaArea.degrees : Globals.Settings.map.info.temperature.First(t => t.country == "ITALY").degrees;
            float temperatureFraArea = wFraArea != null ? wFraArea.degrees : Globals.Settings.map.info.temperature.First(t => t.country == "FRANCE").degrees;

            #region Information pin
            // The info pin appears only when there is information text, and it carries a language
            // code for its detail view.
            if (!String.IsNullOrEmpty(Globals.Settings.informations))
            {
                // Any culture other than exactly "it-IT" or "fr-FR" (for example "fr-CH" or
                // "it-CH") falls back to "eng".
                string locLang = "eng";
                if (CultureInfo.CurrentCulture.Name == "it-IT") locLang = "ita";
                else if (CultureInfo.CurrentCulture.Name == "fr-FR") locLang = "fra";

                CustomPin pinInformation = new CustomPin
                {
                    Type = PinType.Place,
                    Position = new Position(45.801504, 6.811406),
                    Layout = "SIMPLE",
                    PinImage = "pin_info.png",
                    Label = TrafficoInfoLabel != null ? TrafficoInfoLabel.Value : "Info",
                    Address = Globals.Settings.informations,
                    InfoWindowLeftImage = "info.png",
                    HasDetail = true,
                    DetailTitle = TrafficoInfoLabel != null ? TrafficoInfoLabel.Value : "Info",
                    DetailText = Globals.Settings.informations,
                    HasWebcam = false,
                    FlashShow = false,
                    IsDarkMode = Globals.IsDarkMode,
                    Lang = locLang
                };
                customPins.Add(pinInformation);
                TunnelMap.Pins.Add(pinInformation);
            }
            #endregion

            #region PINS FRANCIA
            //Passo direzione FRANCIA
            if (Globals.Settings.map.etat.troncon != null && Globals.Settings.map.etat.troncon.Count > 0)
            {
                // Matching is exact on "fra". A missing entry skips all French pins, including the
                // regulation area.
                Tratto trattoFra = Globals.Settings.map.etat.troncon.FirstOrDefault(e => e.tratto == "fra");
                if (trattoFra != null)
                {
                    if (trattoFra.stato)
                    {
                        CustomPin pinDirezioneFrancia = new CustomPin
                        {
                            Type = PinType.Place,
                            Position = new Position(Utils.CoordsFraTunnel.Lat, Utils.CoordsFraTunnel.Lon),
                            Layout = "FULL",
                            PinImage = trafficoCaselloFRPin,
                            Label = (TrafficoPedaggioLabel != null ? TrafficoPedaggioLabel.Value : "Pedaggio") + (CultureInfo.CurrentCulture.Name == "it-IT" ? " Francia" : " France"),
                            Address = GetMessage("P", "fra"),
                            InfoWindowLeftImage = "car_" + trafficoCaselloFR + ".png",
                            HasDetail = false,
                            Temperature = temperatureFraTunnel,
                            TemperatureLabel = (TrafficoTemperaturaLabel != null ? TrafficoTemperaturaLabel.Value : "Temperatura") + ": " + temperatureFraTunnel + "°",
                            HasWebcam = true,
                            WebcamBorder = "camfr",
                            IsArea = false,
                            FlashShow = false,
                            IsDarkMode = Globals.IsDarkMode
                        };
                        customPins.Add(pinDirezioneFrancia);
                        TunnelMap.Pins.Add(pinDirezioneFrancia);
                    }
                    else
                    {
                        CustomPin pinDirezioneFranciaClosed = new CustomPin
                        {
                            Type = PinType.Place,
                            Position = new Position(Utils.CoordsFraTunnel.Lat, Utils.CoordsFraTunnel.Lon),
                            Layout = "FULL",
                            PinImage = "pin_closed.png",
                            Label = TrafficoChiusuraLabel != null ? TrafficoChiusuraLabel.Value : "Chiusura",
                            Address = (TrafficoPassoDirezioneLabel != null ? TrafficoPassoDirezioneLabel.Value : "Passo direzione") + " FRA --> ITA",
                            InfoWindowLeftImage = "closed.png",
                            HasDetail = false,
                            Temperature = temperatureFraTunnel,
                            TemperatureLabel = (TrafficoTemperaturaLabel != null ? TrafficoTemperaturaLabel.Value : "Temperatura") + ": " + temperatureFraTunnel + "°",
                            HasWebcam = true,
                            WebcamBorder = "camfr",
                            IsArea = false,
                            FlashShow = false,
                            IsDarkMode = Globals.IsDarkMode
                        };
                        customPins.Add(pinDirezioneFranciaClosed);
                        TunnelMap.Pins.Add(pinDirezioneFranciaClosed);
                    }

                    CustomPin pinDirezioneAreaRegolazioneFrancia = new CustomPin
                    {
                        Type = PinType.Place,
                        Position = new Position(Utils.CoordsFraArea.Lat, Utils.CoordsFraArea.Lon),
                        Layout = "FULL",
                        PinImage = trafficoSmistamentoFRPin,
                        Label = (TrafficoSmistamentoLabel != null ? TrafficoSmistamentoLabel.Value : "Area di regolazione") + (CultureInfo.CurrentCulture.Name == "it-IT" ? " Francia" : " France"),
                        Address = GetMessage("A", "fra"),
                        InfoWindowLeftImage = "truck_" + trafficoSmistamentoFR + ".png",
                        HasDetail = false,
                        Temperature = temperatureFraArea,
                        TemperatureLabel = (TrafficoTemperaturaLabel != null ? TrafficoTemperaturaLabel.Value : "Temperatura") + ": " + temperatureFraArea.ToString("0.0") + "°",
                        HasWebcam = true,
                        WebcamBorder = "camfr",
                        IsArea = true,
                        FlashShow = false,
                        IsDarkMode = Globals.IsDarkMode
                    };
                    if (isCommerciale)
                    {
                        customPins.Add(pinDirezioneAreaRegolazioneFrancia);
                        TunnelMap.Pins.Add(pinDirezioneAreaRegolazioneFrancia);
                    }
                }
            }
            #endregion

            #region PINS ITALIA
            //Passo direzione ITALIA
            if (Globals.Settings.map.etat.troncon != null && Globals.Settings.map.etat.troncon.Count > 0)
            {
                Tratto trattoIta = Globals.Settings.map.etat.troncon.FirstOrDefault(e => e.tratto == "ita");
                if (trattoIta != null)
                {
                    if (trattoIta.stato)
                    {
                        CustomPin pinDirezioneItalia = new CustomPin
                        {
                            Type = PinType.Place,
                            Position = new Position(Utils.CoordsItaTunnel.Lat, Utils.CoordsItaTunnel.Lon),
                            Layout = "FULL",
                            PinImage = trafficoCaselloITPin,
                            Label = (TrafficoPedaggioLabel != null ? TrafficoPedaggioLabel.Value : "Pedaggio") + (CultureInfo.CurrentCulture.Name == "it-IT" ? " Italia" : CultureInfo.CurrentCulture.Name == "fr-FR" ? " Italie" : " Italy"),
                            Address = GetMessage("P", "ita"),
                            InfoWindowLeftImage = "car_" + trafficoCaselloIT + ".png",
                            HasDetail = false,
                            Temperature = temperatureItaTunnel,
                            TemperatureLabel = (TrafficoTemperaturaLabel != null ? TrafficoTemperaturaLabel.Value : "Temperatura") + ": " + temperatureItaTunnel + "°",
                            HasWebcam = true,
                            WebcamBorder = "camit",
                            IsArea = false,
                            FlashShow = false,
                            IsDarkMode = Globals.IsDarkMode
                        };
                        customPins.Add(pinDirezioneItalia);
                        TunnelMap.Pins.Add(pinDirezioneItalia);
                    }
                    else
                    {
                        // Records that the Italian side is closed for use elsewhere on the page.
                        // This is set only in the closed branch here.
                        itaClosed = true;
                        CustomPin pinDirezioneItaliaClosed = new CustomPin
                        {
                            Type = PinType.Place,
                            Position = new Position(Utils.CoordsItaTunnel.Lat, Utils.CoordsItaTunnel.Lon),
                            Layout = "FULL",
                            PinImage = "pin_closed.png",
                            Label = TrafficoChiusuraLabel != null ? TrafficoChiusuraLabel.Value : "Chiusura",
                            Address = (TrafficoPassoDirezioneLabel != null ? TrafficoPassoDirezioneLabel.Value : "Passo direzione") + " ITA --> FRA",
                            InfoWindowLeftImage = "closed.png",
                            HasDetail = false,
                            Temperature = temperatureItaTunnel,
                            TemperatureLabel = (TrafficoTemperaturaLabel != null ? TrafficoTemperaturaLabel.Value : "Temperatura") + ": " + temperatureItaTunnel + "°",
                            HasWebcam = true,
                            WebcamBorder = "camit",
                            IsArea = false,
                            FlashShow = false,
                            IsDarkMode = Globals.IsDarkMode
                        };
                        customPins.Add(pinDirezioneItaliaClosed);
                        TunnelMap.Pins.Add(pinDirezioneItaliaClosed);
                    }
                    CustomPin pinDirezioneAreaRegolazioneItalia = new CustomPin
                    {
                        Type = PinType.Place,
                        Position = new Position(Utils.CoordsItaArea.Lat, Utils.CoordsItaArea.Lon),
                        Layout = "FULL",
                        PinImage = trafficoSmistamentoITPin,
                        Label = (TrafficoSmistamentoLabel != null ? TrafficoSmistamentoLabel.Value : "Area di regolazione") + (CultureInfo.CurrentCulture.Name == "it-IT" ? " Italia" : CultureInfo.CurrentCulture.Name == "fr-FR" ? " Italie" : " Italy"),
                        Address = GetMessage("A", "ita"),
                        InfoWindowLeftImage = "truck_" + trafficoSmistamentoIT + ".png",
                        HasDetail = false,
                        Temperature = temperatureItaArea,
                        TemperatureLabel = (TrafficoTemperaturaLabel != null ? TrafficoTemperaturaLabel.Value : "Temperatura") + ": " + temperatureItaArea.ToString("0.0") + "°",
                        HasWebcam = true,
                        WebcamBorder = "camit",
                        IsArea = true,
                        FlashShow = false,
                        IsDarkMode = Globals.IsDarkMode
                    };
                    if (isCommerciale)
                    {
                        customPins.Add(pinDirezioneAreaRegolazioneItalia);
                        TunnelMap.Pins.Add(pinDirezioneAreaRegolazioneItalia);
                    }
                }
            }
            #endregion

            // Assigned after all pins are added, so the custom renderer receives the complete list
            // for this load.
            TunnelMap.CustomPins = customPins;

            // Centring follows pin creation so the view matches the user type used to build the
            // pins.
            centerMap();
        }

        void centerMap()
        {
            // Commercial users get a wider 35 km view centred further east so both regulation
            // areas fit. Others get 15 km around the tunnel.
            if (isCommerciale)
                TunnelMap.MoveToRegion(MapSpan.FromCenterAndRadius(new Position(45.849898, 6.994306), Distance.FromKilometers(35)));
            else
                TunnelMap.MoveToRegion(MapSpan.FromCenterAndRadius(new Position(45.846513, 6.921494), Distance.FromKilometers(15)));
        }

        #region Status refresh
        /// <summary>
        /// Clears both pin collections before reloading, so refreshed pins replace the old ones
        /// instead of piling up. checkUser runs before LoadData so the commercial flag is current
        /// when pins are built. Everything runs on the main thread because it touches the map.
        /// </summary>
        void UpdateData()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                customPins.Clear();
                TunnelMap.Pins.Clear();
                checkUser();
                LoadData();
            });
        }
        /// <summary>
        /// Sets isCommerciale only when a logged-in user's profile is found. If the user is not
        /// logged in, or the profile id matches nothing, the previous value is kept.
        /// </summary>
        private void checkUser()
        {
            if (Application.Current.Properties.ContainsKey("IsLoggedIn") && (bool)Application.Current.Properties["IsLoggedIn"])
            {
                if (Application.Current.Properties.ContainsKey("User"))
                {
                    u = js.Deserialize<User>((string)Application.Current.Properties["User"]);
                    if (u != null && Globals.Settings.profiles != null && Globals.Settings.profiles.Count > 0)
                    {
                        Profile p = Globals.Settings.profiles.Find(pr => pr.id == u.Profile);
                        if (p != null)
                        {
                            // The slug is compared exactly, so any other casing counts as
                            // non-commercial.
                            if (p.slug == "COMMERCIALE")
                            {
                                isCommerciale = true;
                            }
                            else
                            {
                                isCommerciale = false;
                            }
                        }
                    }
                }
            }
        }
        #endregion

        #region Location Services
        /// <summary>
        /// Uses only the last known location, which can be stale or null, and asks for no fresh
        /// fix. Any failure, including a missing permission or disabled location, returns false and
        /// leaves the user dot hidden.
        /// </summary>
        async Task<bool> detectUserPosition()
        {
            try
            {
                var location = await Geolocation.GetLastKnownLocationAsync();

                if (location != null)
                {
                    // The user dot is turned on only after a location was actually obtained.
                    TunnelMap.IsShowingUser = true;
                    Console.WriteLine($"Latitude: {location.Latitude}, Longitude: {location.Longitude}, Altitude: {location.Altitude}");
                    return true;
                }
            }
            catch (FeatureNotSupportedException)
            {
            }
            catch (FeatureNotEnabledException)
            {
            }
            catch (PermissionException)
            {
            }
            catch (Exception)
            {
                // Unable to get location
            }

            return false;
        }
        #endregion

        #region News Method

        private void scrollNews(Object sender, ElapsedEventArgs e)
        {

            Point nextPoint = new Point();
            // Each tick reverses direction. The flag is flipped before animating, so true here
            // means this tick scrolls to the end and false means it scrolls back to the start.
            if (newsScrollViewIsLeft)
            {
                newsScrollViewIsLeft = false;
                try
                {
                    nextPoint = newsScrollView.GetScrollPositionForElement(newsLabel, ScrollToPosition.End);
                    // Goes 20 units past the end, or before the start in the other branch, so the
                    // label scrolls fully out of view. If the position lookup throws, nextPoint
                    // stays at (0, 0).
                    nextPoint.X += 20;
                }
                catch
                {

                }
            }
            else
            {
                newsScrollViewIsLeft = true;
                try
                {
                    nextPoint = newsScrollView.GetScrollPositionForElement(newsLabel, ScrollToPosition.Start);
                    nextPoint.X -= 20;
                }
                catch
                {

                }
            }
            try
            {
                Animation animation = new Animation(x => newsScrollView.ScrollToAsync(x, 0, false),
                newsScrollView.ScrollX, nextPoint.X);

                // Commit steps every 16 ms and uses newsAutoScrollSeconds as its length in
                // milliseconds. The name "ScrollNews" means a new commit replaces any running one
                // with that name on this page.
                animation.Commit(this,
                      "ScrollNews",
                      16, newsAutoScrollSeconds,
                      Easing.Linear, (v, c) =>
                      {
                          // The news item advances only after a scroll back to the start, so each
                          // item gets one full out-and-back pass before the text changes.
                          if (newsScrollViewIsLeft)
                          {
                              newsIndex++;


                              // Wraps to the first event after the last one. For example, with 3
                              // events the index goes 0, 1, 2, 0.
                              if (newsIndex >= Globals.Settings.map.evt.evenementTrafic.evenement.Count)
                              {
                                  newsIndex = 0;
                              }
                              Device.BeginInvokeOnMainThread(() =>
                              {
                                  string line = "";
                                  // An event without synthese still shows its idLocalisant,
                                  // followed by an empty line text.
                                  if (Globals.Settings.map.evt.evenementTrafic.evenement[newsIndex].synthese != null)
                                  {
                                      line = Globals.Settings.map.evt.evenementTrafic.evenement[newsIndex].synthese.ligneString;
                                  }

                                  newsLabel.Text = Globals.Settings.map.evt.evenementTrafic.evenement[newsIndex].idLocalisant.ToUpper() + ": " + line;
                                  // ClassId stores the shown index so other handlers can tell
                                  // which event the label currently displays.
                                  newsLabel.ClassId = newsIndex.ToString();
                              });
                          }
                      });
            }
            catch
            {

            }
        }

        /// <summary>
        /// Same back-and-forth scroll as scrollNews, but the alert text never changes, so no index
        /// is kept.
        /// </summary>
        private void scrollAlert(Object sender, ElapsedEventArgs e)
        {
            Point nextPoint = new Point();
            if (alertScrollViewIsLeft)
            {
                alertScrollViewIsLeft = false;
                try
                {
                    nextPoint = alertsScrollView.GetScrollPositionForElement(alertsLabel, ScrollToPosition.End);
                    nextPoint.X += 20;
                }
                catch
                {

                }
            }
            else
            {
                alertScrollViewIsLeft = true;
                try
                {
                    nextPoint = alertsScrollView.GetScrollPositionForElement(alertsLabel, ScrollToPosition.Start);
                    nextPoint.X -= 20;
                }
                catch
                {

                }
            }
            try
            {
                Animation animation = new Animation(x => alertsScrollView.ScrollToAsync(x, 0, false),
                alertsScrollView.ScrollX, nextPoint.X);

                animation.Commit(this,
                      "ScrollAlert",
                      16, alertAutoScrollSeconds,
                      Easing.Linear, (v, c) =>
                      { });
            }
            catch
            {

            }
        }

        #endregion

        #region LEGEND

        private void showLegend()
        {
            double d = DeviceDisplay.MainDisplayInfo.Density;
            double dW = DeviceDisplay.MainDisplayInfo.Width;
            double dH = DeviceDisplay.MainDisplayInfo.Height;
            // Divides raw pixels by display density to get device-independent units, the same
            // units RelativeLayout constraints use. For example, 1242 px at density 3 gives W =
            // 414.
            double W = dW / d;
            double H = dH / d;
            // Offsets are scaled from a 414 x 896 reference layout so the bubbles stay over the
            // same map spots on any screen. With W = 414, xItaTur = 7; with W = 360, it is 360 * 7
            // / 414 ≈ 6.09.
            double xItaTur = ((W * 7) / 414);
            double yItaTur = ((H * 57) / 896);
            double xFraTur = ((W * 93) / 414);
            double yFraTur = ((H * 184) / 896);
            BubbleItaTur = new Grid
            {
                BackgroundColor = Xamarin.Forms.Color.Transparent,
                HeightRequest = 54,
                WidthRequest = 58,
                IsVisible = false
            };
            // Bubbles are placed relative to the centre of the parent. The map is centred in
            // centerMap, so these offsets only line up with the tunnel positions after that
            // centring.
            relLayout.Children.Add(BubbleItaTur,
                            Constraint.RelativeToParent(parent => parent.Width / 2 + xItaTur),
                            Constraint.RelativeToParent(parent => parent.Height / 2 - yItaTur));
            BubbleFraTur = new Grid
            {
                BackgroundColor = Xamarin.Forms.Color.Transparent,
                HeightRequest = 54,
                WidthRequest = 58,
                IsVisible = false
            };
            relLayout.Children.Add(BubbleFraTur,
                            Constraint.RelativeToParent(parent => parent.Width / 2 - xFraTur),
                            Constraint.RelativeToParent(parent => parent.Height / 2 - yFraTur));


            double xItaComm = ((W * 48) / 414);
            double yItaComm = ((H * 79) / 896);

            double xFraComm = ((W * 88) / 414);
            double yFraComm = ((H * 134) / 896);
            BubbleItaComm = new Grid
            {
                BackgroundColor = Xamarin.Forms.Color.Transparent,
                HeightRequest = 54,
                WidthRequest = 58,
                IsVisible = false
            };
            relLayout.Children.Add(BubbleItaComm,
                            Constraint.RelativeToParent(parent => parent.Width / 2 - xItaComm),
                            Constraint.RelativeToParent(parent => parent.Height / 2 - yItaComm));
            BubbleFraComm = new Grid
            {
                BackgroundColor = Xamarin.Forms.Color.Transparent,
                HeightRequest = 54,
                WidthRequest = 58,
                IsVisible = false
            };
            relLayout.Children.Add(BubbleFraComm,
                            Constraint.RelativeToParent(parent => parent.Width / 2 - xFraComm),
                            Constraint.RelativeToParent(parent => parent.Height / 2 - yFraComm));

            // Bubbles appear only when tunnel state data exists. Without it no timer is created,
            // and the bubbles stay hidden from construction.
            if (Globals.Settings.map.etat.troncon != null && Globals.Settings.map.etat.troncon.Count > 0)
            {
                Tratto trattoFra = Globals.Settings.map.etat.troncon.FirstOrDefault(e => e.tratto == "fra");
                if (trattoFra != null)
                {
                    if (trattoFra.stato)
                    {
                        if (isCommerciale)
                        {
                            BubbleFraComm.IsVisible = true;
                            // Each call adds another Image to the grid, so showLegend is meant to
                            // run once per bubble set. The grids are recreated on every call.
                            BubbleFraComm.Children.Add(new Image { Source = "bubble_car_" + trafficoCaselloFR + ".png" });
                        }
                        else
                        {
                            BubbleFraTur.IsVisible = true;
                            BubbleFraTur.Children.Add(new Image { Source = "bubble_car_" + trafficoCaselloFR + ".png" });
                        }

                    }
                    else
                    {

                        if (isCommerciale)
                        {
                            BubbleFraComm.IsVisible = true;
                            BubbleFraComm.Children.Add(new Image { Source = "bubble_closed.png" });
                        }
                        else
                        {
                            BubbleFraTur.IsVisible = true;
                            BubbleFraTur.Children.Add(new Image { Source = "bubble_closed.png" });
                        }
                    }
                }
                Tratto trattoIta = Globals.Settings.map.etat.troncon.FirstOrDefault(e => e.tratto == "ita");
                if (trattoIta != null)
                {
                    if (trattoIta.stato)
                    {
                        if (isCommerciale)
                        {
                            BubbleItaComm.IsVisible = true;
                            BubbleItaComm.Children.Add(new Image { Source = "bubble_car_" + trafficoCaselloIT + ".png" });
                        }
                        else
                        {
                            BubbleItaTur.IsVisible = true;
                            BubbleItaTur.Children.Add(new Image { Source = "bubble_car_" + trafficoCaselloIT + ".png" });
                        }

                    }
                    else
                    {
                        if (isCommerciale)
                        {
                            BubbleItaComm.IsVisible = true;
                            BubbleItaComm.Children.Add(new Image { Source = "bubble_closed.png" });
                        }
                        else
                        {
                            BubbleItaTur.IsVisible = true;
                            BubbleItaTur.Children.Add(new Image { Source = "bubble_closed.png" });
                        }
                    }
                }

                // System.Timers.Timer repeats by default (AutoReset is true), so hideLegend stops
                // and disposes it on its first tick to make the bubbles hide once, about 3 seconds
                // after showing.
                Timer _t = new Timer(3000);
                // Elapsed is raised on a thread-pool thread, not the UI thread, so hideLegend must
                // marshal its view changes to the main thread.
                _t.Elapsed += hideLegend;
                _t.Enabled = true;
                _timerLegend = _t;
            }
        }

        /// <summary>
        /// Fades and lifts a bubble pair over 600 ms. It acts only when both bubbles of one group
        /// are visible, so a pair where only one side had a tratto entry stays on screen.
        /// </summary>
        private void hideLegend(Object sender, ElapsedEventArgs e)
        {
            if (_timerLegend != null)
            {
                _timerLegend.Stop();
                _timerLegend.Dispose();
                _timerLegend = null;
            }
            Animation anim = new Animation();
            Device.BeginInvokeOnMainThread(() =>
            {
                // The commercial pair is checked first. showLegend makes only one group visible
                // per call, either the Comm pair or the Tur pair, depending on isCommerciale.
                if (BubbleItaComm.IsVisible && BubbleFraComm.IsVisible)
                {
                    anim.Add(0, 1, new Animation(o =>
                    {
                        BubbleItaComm.Opacity = o;
                        BubbleFraComm.Opacity = o;
                    }, 1, 0, Easing.SinInOut, () =>
                    {
                        BubbleItaComm.IsVisible = false;
                        BubbleFraComm.IsVisible = false;
                    }));
                    anim.Add(0, 1, new Animation(t =>
                    {
                        BubbleItaComm.TranslationY = t;
                        BubbleFraComm.TranslationY = t;
                    }, 0, -10, Easing.SinInOut));
                }
                else if (BubbleItaTur.IsVisible && BubbleFraTur.IsVisible)
                {
                    anim.Add(0, 1, new Animation(o =>
                    {
                        BubbleItaTur.Opacity = o;
                        BubbleFraTur.Opacity = o;
                    }, 1, 0, Easing.SinInOut, () =>
                    {
                        BubbleItaTur.IsVisible = false;
                        BubbleFraTur.IsVisible = false;
                    }));
                    anim.Add(0, 1, new Animation(t =>
                    {
                        BubbleItaTur.TranslationY = t;
                        BubbleFraTur.TranslationY = t;
                    }, 0, -10, Easing.SinInOut));
                }
            });
            // Runs 600 ms, stepping every 16 ms. The child animations are added inside the
            // main-thread callback above.
            anim.Commit(this, "HideBubbles", 16, 600, null);
        }

        #endregion

        /// <summary>
        /// async void, so callers cannot await or catch its errors. Only visible tickers are reset,
        /// one after the other, to their left edge.
        /// </summary>
        private async void resetScrolls()
        {
            if (alertsScrollView.IsVisible)
            {
                await alertsScrollView.ScrollToAsync(0, 0, false);
            }

            if (newsScrollView.IsVisible)
            {
                await newsScrollView.ScrollToAsync(0, 0, false);
            }
        }

        #endregion
    }

}
