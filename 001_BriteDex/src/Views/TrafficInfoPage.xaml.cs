/*
 * Shows a month of traffic forecasts as a colored grid, one row per day and one column per hour,
 * for a chosen direction and six-hour band. The constructor sets the localized texts and
 * subscribes to messages from TrafficInfoPopup. OnAppearing starts the first GetData, and each
 * direction or month message calls GetData again. GetData fills the shared infos list from
 * ApiCalls, resets the band toggles and calls LoadData, which cuts infos into 48-entry days and
 * rebuilds slGridInfo through createTwoPrev and GetColorFromLetter. The four band toggles only
 * re-run LoadData on the cached infos, with no new request.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using BriteDex.Classes;
using BriteDex.Controls;
using BriteDex.Models;
using Xamarin.Forms;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms.Xaml;
using TrafficInfo = BriteDex.Models.Traffic.TrafficInfo;

namespace BriteDex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TrafficInfoPage : ContentPage
    {

        // Per le labels
        private Labels TrafficoPrevisioniTitleLabel, TrafficoPrevisioniSubtitleLabel, TrafficoPopupVerdeLabel, TrafficoPopupGialloLabel, TrafficoPopupRossoLabel, TrafficoPopupNeroLabel, TrafficoPopupBiancoLabel, TrafficoPopupGrigioLabel, AttenzioneLabel, NoConnessioneLabel, NoInfoTrafficoLabel;

        /// <summary>
        /// Selects which 12-entry slice of each 48-entry day LoadData keeps: ZeroSix keeps entries
        /// 0-11, SevenTwelve 12-23, ThirtheenEighteen 24-35 and NineteenTwentyfour 36-47. The
        /// toggle handlers label these slices as the hours 00-06, 06-12, 12-18 and 18-24.
        /// </summary>
        private enum RangeHours { ZeroSix = 0, SevenTwelve = 1, ThirtheenEighteen = 2, NineteenTwentyfour = 3 };

        /// <summary>
        /// True until the first OnAppearing has started GetData. GetData checks it to decide
        /// whether a failed load should also pop the page.
        /// </summary>
        private bool isFirstTime = true;

        /// <summary>
        /// The full month of forecast entries from the last request that returned a list, in the
        /// order received. LoadData reads it on every band change, so switching bands needs no new
        /// request.
        /// </summary>
        private List<TrafficInfo> infos = new List<TrafficInfo>();

        /// <summary>
        /// Static, so it is evaluated once, when the type is first used. Every later page instance
        /// starts on that same month, not on the month in which it is opened.
        /// </summary>
        private static DateTime dateNow = DateTime.Now;
        /// <summary>
        /// The displayed direction text and its request key form a pair, and the
        /// trafficDirectionPopUp handler updates both.
        /// </summary>
        private string sideText = "ITA > FRA";
        private string sideValue = "ITA_FRA";
        /// <summary>
        /// monthText is what lbMonth shows: the month name in the current culture plus the year.
        /// monthValue is "month-year" with no zero padding, so month 3 gives "3-" followed by the
        /// year. GetData splits monthValue on '-' to build the request.
        /// </summary>
        private string monthText = dateNow.ToString("MMMM") + " " + dateNow.Year.ToString();
        private string monthValue = dateNow.Month.ToString() + "-" + dateNow.Year.ToString();

        public TrafficInfoPage()
        {
            // Must run first, so that the named XAML elements used below exist.
            InitializeComponent();

            // Recupero le labels
            if (Globals.Settings.labels != null && Globals.Settings.labels.Count > 0)
            {
                // Find returns null for a missing key, and each text set below then falls back to
                // its built-in Italian default.
                TrafficoPrevisioniTitleLabel = Globals.Settings.labels.Find(l => l.Key == "TrafficoPrevisioniTitle");
                TrafficoPrevisioniSubtitleLabel = Globals.Settings.labels.Find(l => l.Key == "TrafficoPrevisioniSubtitle");
                TrafficoPopupVerdeLabel = Globals.Settings.labels.Find(l => l.Key == "PrenotazionePopupVerde");
                TrafficoPopupGialloLabel = Globals.Settings.labels.Find(l => l.Key == "PrenotazionePopupGiallo");
                TrafficoPopupRossoLabel = Globals.Settings.labels.Find(l => l.Key == "PrenotazionePopupRosso");
                TrafficoPopupNeroLabel = Globals.Settings.labels.Find(l => l.Key == "PrenotazionePopupNero");
                TrafficoPopupBiancoLabel = Globals.Settings.labels.Find(l => l.Key == "PrenotazionePopupBianco");
                TrafficoPopupGrigioLabel = Globals.Settings.labels.Find(l => l.Key == "PrenotazionePopupGrigio");
                AttenzioneLabel = Globals.Settings.labels.Find(l => l.Key == "Attenzione");
                NoConnessioneLabel = Globals.Settings.labels.Find(l => l.Key == "NoConnessione");
                NoInfoTrafficoLabel = Globals.Settings.labels.Find(l => l.Key == "NoInfoTraffico");
            }

            Title.Text = TrafficoPrevisioniTitleLabel != null ? TrafficoPrevisioniTitleLabel.Value : "Interruzioni e previsioni";
            SubTitle.Text = TrafficoPrevisioniSubtitleLabel != null ? TrafficoPrevisioniSubtitleLabel.Value : "PREVISIONI DEL TRAFFICO";

            // One legend text per forecast color, each with the same null-check fallback.
            GreenDescription.Text = TrafficoPopupVerdeLabel != null ? TrafficoPopupVerdeLabel.Value : "Traffico fluido";
            YellowDescription.Text = TrafficoPopupGialloLabel != null ? TrafficoPopupGialloLabel.Value : "Traffico sostenuto\n(previsione di attesa superiore a 30’)";
            RedDescription.Text = TrafficoPopupRossoLabel != null ? TrafficoPopupRossoLabel.Value : "Traffico intenso\n(previsione di attesa superiore a 1h)";
            BlackDescription.Text = TrafficoPopupNeroLabel != null ? TrafficoPopupNeroLabel.Value : "Traffico intenso\n(previsione di attesa superiore a 2h)";
            WhiteDescription.Text = TrafficoPopupBiancoLabel != null ? TrafficoPopupBiancoLabel.Value : "Traforo chiuso alla circolazione di tutti i veicoli (lavori di manutenzione o esercitazioni di sicurezza)";
            GreyDescription.Text = TrafficoPopupGrigioLabel != null ? TrafficoPopupGrigioLabel.Value : "Circolazione a senso unico alternato";

            // The header shows the field-initializer defaults until a popup choice and a
            // successful GetData replace them.
            lbDirection.Text = sideText;
            lbMonth.Text = Utils.ToUpperFirstLetter(monthText);

            Btn0006.Text = "00h / 06h";
            Btn0712.Text = "07h / 12h";
            Btn1318.Text = "13h / 18h";
            Btn1924.Text = "19h / 24h";

            // The first band starts selected, which matches the ZeroSix range that GetData draws.
            Btn0006.IsToggled = true;
            Btn0712.IsToggled = false;
            Btn1318.IsToggled = false;
            Btn1924.IsToggled = false;

            // Removing this instance's earlier subscription before subscribing keeps one handler
            // per message for each page object. The sender must be a TrafficInfoPopup and the
            // payload a string.
            MessagingCenter.Unsubscribe<TrafficInfoPopup, string>(this, "trafficDirectionPopUp");
            MessagingCenter.Subscribe<TrafficInfoPopup, string>(this, "trafficDirectionPopUp", (sender, arg) =>
            {
                this.sideValue = arg;
                // Any payload other than "ITA_FRA" is shown as the opposite direction, while
                // sideValue keeps the raw payload for the request.
                if (arg == "ITA_FRA")
                {
                    this.sideText = "ITA > FRA";
                }
                else
                {
                    this.sideText = "FRA > ITA";
                }
                // Reloads at once. lbDirection is rewritten only inside GetData, after a response
                // that carries an infos list.
                this.GetData();
            });
            MessagingCenter.Unsubscribe<TrafficInfoPopup, string>(this, "trafficMonthPopUp");
            MessagingCenter.Subscribe<TrafficInfoPopup, string>(this, "trafficMonthPopUp", (sender, arg) =>
            {
                // The payload is read as "monthValue|monthText". A null or empty payload skips
                // parsing and reloads the current month.
                if (!String.IsNullOrEmpty(arg))
                {
                    try
                    {
                        // Index errors from a payload without '|' are swallowed, so the reload
                        // below still runs.
                        this.monthValue = arg.Split('|')[0];
                        this.monthText = arg.Split('|')[1];
                    }
                    catch { }
                }
                this.GetData();
            });
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // GetData is async void, so this call returns at its first await that does not
            // complete immediately. The flag is therefore cleared before the response is handled.
            // Later appearances do not fetch again.
            if (isFirstTime)
            {
                GetData();
                isFirstTime = false;
            }

        }

        private async void GetData()
        {
            // When offline, no request is made and the loader is never shown; only the
            // no-connection alert appears.
            if (Utils.AppIsOnline())
            {
                // These fallbacks apply only if monthValue has no '-'. A value "M-Y" gives month
                // "M" and year "Y".
                string month = "1";
                string year = "2021";
                try
                {
                    month = this.monthValue.Split('-')[0];
                    year = this.monthValue.Split('-')[1];
                }
                catch { }
                // The loader stays visible through the request and any alert, and every online
                // path hides it at the end.
                aiLoader.IsVisible = true;
                // Sends the year, the direction key, the month and the current culture name (for
                // example it-IT).
                var traffic = await ApiCalls.TrafficAsync(year, sideValue, month, CultureInfo.CurrentCulture.Name);
                if (traffic != null)
                {
                    if(traffic.infos != null)
                    {
                        // An empty list shows the alert and may pop, but the method does not
                        // return. It goes on to replace infos, so LoadData below leaves the grid
                        // empty.
                        if (traffic.infos.Count <= 0)
                        {
                            await DisplayAlert(AttenzioneLabel != null ? AttenzioneLabel.Value : "Attenzione", NoInfoTrafficoLabel != null ? NoInfoTrafficoLabel.Value : "Informazioni sul traffico non disponibili.", "Ok");
                            // Pops only if isFirstTime is still true when the alert is dismissed.
                            if (isFirstTime)
                            {
                                await Navigation.PopAsync();
                            }
                        }
                        // Resetting to the first band on each load keeps the toggles, the header
                        // labels and the grid in step with the new month or direction.
                        infos = traffic.infos;
                        Btn0006.IsToggled = true;
                        Btn0712.IsToggled = false;
                        Btn1318.IsToggled = false;
                        Btn1924.IsToggled = false;
                        this.lbDirection.Text = this.sideText;
                        this.lbMonth.Text = Utils.ToUpperFirstLetter(this.monthText);
                        // Rebuilds the grid directly, whether or not the toggle assignments above
                        // raise Btn0006Toggled.
                        LoadData(RangeHours.ZeroSix);
                        // Scrolls back to the top without animation, so the new data starts at its
                        // first day.
                        await this.svInfo.ScrollToAsync(0, 0, false);
                    }
                    else
                    {
                        // A response with no infos list takes the same alert-and-pop path, and
                        // infos keeps its previous contents.
                        await DisplayAlert(AttenzioneLabel != null ? AttenzioneLabel.Value : "Attenzione", NoInfoTrafficoLabel != null ? NoInfoTrafficoLabel.Value : "Informazioni sul traffico non disponibili.", "Ok");
                        if (isFirstTime)
                        {
                            await Navigation.PopAsync();
                        }
                    }
                }
                else
                {
                    // A null response is handled like a missing list: alert, an optional pop, and
                    // the old infos kept.
                    await DisplayAlert(AttenzioneLabel != null ? AttenzioneLabel.Value : "Attenzione", NoInfoTrafficoLabel != null ? NoInfoTrafficoLabel.Value : "Informazioni sul traffico non disponibili.", "Ok");
                    if (isFirstTime)
                    {
                        await Navigation.PopAsync();
                    }
                }
                aiLoader.IsVisible = false;
            }
            else
            {
                await DisplayAlert(AttenzioneLabel != null ? AttenzioneLabel.Value : "Attenzione", NoConnessioneLabel != null ? NoConnessioneLabel.Value : "Il dispositivo non è connesso ad internet. La richiesta non può essere inoltrata.", "Ok");
            }
        }

        /// <summary>
        /// Rebuilds slGridInfo from infos for one band. Entries are counted in blocks of 48 per
        /// day, and the 12 inside the band are kept. Each stored day becomes a row of seven
        /// columns: a day label plus six hour columns of two entries each.
        /// </summary>
        private void LoadData(RangeHours hours)
        {
            #region CLEAR
            // Cleared first, so a null or empty infos leaves an empty grid instead of the previous
            // band.
            if (this.slGridInfo.Children.Count > 0)
            {
                this.slGridInfo.Children.Clear();
            }
            #endregion

            if (infos != null && infos.Count > 0)
            {
                // hour is the entry's position within the current day (0-47), not a clock hour.
                // Two entries make one displayed hour.
                int hour = 0;
                Dictionary<string, List<TrafficInfo>> days = new Dictionary<string, List<TrafficInfo>>();
                List<TrafficInfo> hoursFiltered = new List<TrafficInfo>();

                foreach (TrafficInfo info in infos)
                {
                    switch (hours)
                    {
                        case RangeHours.ZeroSix:
                            // Example: with 96 entries and SevenTwelve, indexes 12-23 and 60-71
                            // are kept, giving two days of 12 entries each.
                            if (hour < 12)
                            {
                                hoursFiltered.Add(info);
                            }
                            break;
                        case RangeHours.SevenTwelve:
                            if (hour >= 12 && hour < 24)
                            {
                                hoursFiltered.Add(info);
                            }
                            break;
                        case RangeHours.ThirtheenEighteen:
                            if (hour >= 24 && hour < 36)
                            {
                                hoursFiltered.Add(info);
                            }
                            break;
                        case RangeHours.NineteenTwentyfour:
                            if (hour >= 36 && hour < 48)
                            {
                                hoursFiltered.Add(info);
                            }
                            break;
                    }
                    hour++;
                    // A day is stored only when its 48th entry is reached, keyed by that entry's
                    // dayString and day. Entries of a last, incomplete block are dropped.
                    // Dictionary.Add throws if two days produce the same key.
                    if (hour >= 48)
                    {
                        hour = 0;
                        days.Add(info.dayString + "|" + info.day, hoursFiltered);
                        // Each day gets a new list, because the dictionary holds a reference to
                        // the finished one.
                        hoursFiltered = new List<TrafficInfo>();
                    }
                }

                if(days != null && days.Count > 0)
                {
                    // A 1-based counter, used only to leave out the separator after the last row.
                    int day = 0;
                    foreach(KeyValuePair<string, List<TrafficInfo>> kv in days)
                    {
                        day++;
                        StackLayout slDay = new StackLayout() { Margin = 0, Spacing = 0 }; 

                        #region CREO GRID
                        // Seven equal star columns: column 0 holds the day label and columns 1-6
                        // one hour each, so every row lines up under the lbHour header labels.
                        Grid grdDay = new Grid() { HorizontalOptions = LayoutOptions.FillAndExpand, Margin = 0, RowSpacing = 0, ColumnSpacing = 0 };
                        grdDay.RowDefinitions.Add(new RowDefinition() { Height = 40 });
                        grdDay.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1.0, GridUnitType.Star) });
                        grdDay.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1.0, GridUnitType.Star) });
                        grdDay.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1.0, GridUnitType.Star) });
                        grdDay.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1.0, GridUnitType.Star) });
                        grdDay.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1.0, GridUnitType.Star) });
                        grdDay.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1.0, GridUnitType.Star) });
                        grdDay.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1.0, GridUnitType.Star) });
                        #endregion

                        #region CREO SL DAY
                        StackLayout slDayLabel = new StackLayout() { Orientation = StackOrientation.Horizontal, Margin = 0, Spacing = 0 };
                        grdDay.Children.Add(slDayLabel, 0, 0);
                        string dayText = "";
                        // Fallbacks, used if the key cannot be parsed.
                        string dayStr = "LUN";
                        string dayNr = "1";
                        try
                        {
                            // The key carries the '|' added above, so the day name and day number
                            // split out. The day name is then split on '/' and one part is picked
                            // by culture: for "a/b/c", it-IT shows "a", fr-FR shows "b" and any
                            // other culture shows "c". With too few parts, the swallowed exception
                            // leaves the unsplit day name.
                            dayStr = kv.Key.Split('|')[0];
                            dayNr = kv.Key.Split('|')[1];
                            if (CultureInfo.CurrentCulture.Name == "it-IT")
                            {
                                dayStr = dayStr.Split('/')[0];
                            }else if (CultureInfo.CurrentCulture.Name == "fr-FR")
                            {
                                dayStr = dayStr.Split('/')[1];
                            }
                            else
                            {
                                dayStr = dayStr.Split('/')[2];
                            }
                        }
                        catch { }
                        // Example: day name "a" and day number 5 give the label "A 5".
                        dayText = dayStr.ToUpper() + " " + dayNr;
                        CustomLabelFontSize lblDay = new CustomLabelFontSize()
                        {
                            Text = dayText,
                            HorizontalOptions = LayoutOptions.FillAndExpand,
                            VerticalTextAlignment = TextAlignment.Center,
                            HorizontalTextAlignment = TextAlignment.Center,
                            FontFamily = (OnPlatform<string>)Application.Current.Resources["HKBold"]
                        };
                        lblDay.TextColor = Color.Black;
                        lblDay.FontSize = 8;
                        slDayLabel.Children.Add(lblDay);
                        // A vertical separator, 1 unit wide, between the day label and the first
                        // hour column.
                        BoxView bvHourSepDay = new BoxView();
                        bvHourSepDay.BackgroundColor = Color.FromHex("#F5F5F5");
                        bvHourSepDay.WidthRequest = 1;
                        slDayLabel.Children.Add(bvHourSepDay);
                        // Each stored day holds exactly 12 entries, so every slice of two below
                        // contains both entries that createTwoPrev indexes. The sixth slice passes
                        // isLast, which leaves out its trailing separator.
                        if (kv.Value != null && kv.Value.Count > 0)
                        {
                            List<TrafficInfo> tfStep1 = kv.Value.Take(2).ToList();
                            StackLayout slStandardPerson1 = createTwoPrev(tfStep1, false);
                            grdDay.Children.Add(slStandardPerson1, 1, 0);
                            List<TrafficInfo> tfStep2 = kv.Value.Skip(2).Take(2).ToList();
                            StackLayout slStandardPerson2 = createTwoPrev(tfStep2, false);
                            grdDay.Children.Add(slStandardPerson2, 2, 0);
                            List<TrafficInfo> tfStep3 = kv.Value.Skip(4).Take(2).ToList();
                            StackLayout slStandardPerson3 = createTwoPrev(tfStep3, false);
                            grdDay.Children.Add(slStandardPerson3, 3, 0);
                            List<TrafficInfo> tfStep4 = kv.Value.Skip(6).Take(2).ToList();
                            StackLayout slStandardPerson4 = createTwoPrev(tfStep4, false);
                            grdDay.Children.Add(slStandardPerson4, 4, 0);
                            List<TrafficInfo> tfStep5 = kv.Value.Skip(8).Take(2).ToList();
                            StackLayout slStandardPerson5 = createTwoPrev(tfStep5, false);
                            grdDay.Children.Add(slStandardPerson5, 5, 0);
                            List<TrafficInfo> tfStep6 = kv.Value.Skip(10).Take(2).ToList();
                            StackLayout slStandardPerson6 = createTwoPrev(tfStep6, true);
                            grdDay.Children.Add(slStandardPerson6, 6, 0);
                        }
                        #endregion

                        slDay.Children.Add(grdDay);
                        // A horizontal separator between day rows, left out after the last row.
                        if(day < days.Count)
                        {
                            BoxView bvHourSep = new BoxView();
                            bvHourSep.BackgroundColor = Color.FromHex("#F5F5F5");
                            bvHourSep.HeightRequest = 1;
                            slDay.Children.Add(bvHourSep);
                        }
                        this.slGridInfo.Children.Add(slDay);
                    }
                }
            }
        }

        /// <summary>
        /// Builds one hour cell: a horizontal stack whose two-column grid holds one rounded,
        /// colored Frame for each entry of the pair. A trailing vertical separator follows unless
        /// isLast is set. tiCoupleList must hold at least two entries, because both indexes are
        /// read directly.
        /// </summary>
        private StackLayout createTwoPrev(List<TrafficInfo> tiCoupleList, bool isLast)
        {
            StackLayout slPerson = new StackLayout() { Orientation = StackOrientation.Horizontal, Margin = 0, Spacing = 0 };
            #region CREO GRID DATA
            Grid grdHours = new Grid
            {
                Padding = 5.0,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            grdHours.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1.0, GridUnitType.Star) });
            grdHours.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1.0, GridUnitType.Star) });
            grdHours.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1.0, GridUnitType.Star) });
            slPerson.Children.Add(grdHours);

            #endregion

            Frame hour1StandardFrame = new Frame()
            {
                CornerRadius = 6f,
                BackgroundColor = GetColorFromLetter(tiCoupleList[0].type),
                HasShadow = false
            };
            // A white frame gets a black border so that it stays visible, while other colors get a
            // transparent border. Because of how GetColorFromLetter works, a frame is white only
            // when the chosen resource color is itself white.
            if(hour1StandardFrame.BackgroundColor == Color.White)
            {
                hour1StandardFrame.BorderColor = Color.Black;
            }
            else
            {
                hour1StandardFrame.BorderColor = Color.Transparent;
            }
            grdHours.Children.Add(hour1StandardFrame, 0, 0);
            Frame hour2StandardFrame = new Frame()
            {
                CornerRadius = 6f,
                BackgroundColor = GetColorFromLetter(tiCoupleList[1].type),
                HasShadow = false
            };
            if (hour2StandardFrame.BackgroundColor == Color.White)
            {
                hour2StandardFrame.BorderColor = Color.Black;
            }
            else
            {
                hour2StandardFrame.BorderColor = Color.Transparent;
            }
            grdHours.Children.Add(hour2StandardFrame, 1, 0);

            if (!isLast)
            {
                BoxView bvHourSep = new BoxView();
                bvHourSep.BackgroundColor = Color.FromHex("#F5F5F5");
                bvHourSep.WidthRequest = 1;
                slPerson.Children.Add(bvHourSep);
            }

            return slPerson;
        }

        /// <summary>
        /// Maps a forecast type letter to a color from application resources. V, C, A, G and R each
        /// have their own resource key, and any other value, including null, gets
        /// TrafficStateVeryBad. Every branch assigns a resource color, so the initial White is
        /// always replaced. Each resource key used must exist, or the lookup throws.
        /// </summary>
        internal static Color GetColorFromLetter(string letter)
        {
            Color colorToReturn = Color.White;
            if (letter == "V")
            {
                colorToReturn = (Color)Application.Current.Resources["TrafficStateGood"];
            }
            else if(letter == "C")
            {
                colorToReturn = (Color)Application.Current.Resources["TunnelClosed"];
            }
            else if(letter == "A")
            {
                colorToReturn = (Color)Application.Current.Resources["TunnelHalfClosed"];
            }
            else if(letter == "G")
            {
                colorToReturn = (Color)Application.Current.Resources["TrafficStateAverage"];
            }
            else if(letter == "R")
            {
                colorToReturn = (Color)Application.Current.Resources["TrafficStateBad"];
            }
            else
            {
                colorToReturn = (Color)Application.Current.Resources["TrafficStateVeryBad"];
            }
            return colorToReturn;
        }

        async void lbMonth_Tapped(object sender, EventArgs e)
        {
            // Only opens the month picker and does not wait for a choice. A pick is applied only
            // through the constructor's trafficMonthPopUp subscription.
            await PopupNavigation.Instance.PushAsync(new TrafficInfoPopup("monthPopUp"));
        }

        async void lbDirection_Tapped(object sender, EventArgs e)
        {
            // Only opens the direction picker. The choice is applied through the constructor's
            // trafficDirectionPopUp subscription.
            await PopupNavigation.Instance.PushAsync(new TrafficInfoPopup("directionPopUp"));
        }

        async void Btn0006Toggled(object sender, ToggledEventArgs e)
        {
            // Acts only when the toggle is switched on. It switches the other three off, and any
            // toggle events that causes carry false and are ignored. It then sets the six column
            // headers to the band's hours and redraws the grid from the cached infos.
            if (e.Value)
            {
                Btn0712.IsToggled = false;
                Btn1318.IsToggled = false;
                Btn1924.IsToggled = false;
                lbHour1.Text = "00 - 01";
                lbHour2.Text = "01 - 02";
                lbHour3.Text = "02 - 03";
                lbHour4.Text = "03 - 04";
                lbHour5.Text = "04 - 05";
                lbHour6.Text = "05 - 06";
                LoadData(RangeHours.ZeroSix);
            }
        }

        async void Btn0712Toggled(object sender, ToggledEventArgs e)
        {
            // Same pattern for the 06-12 headers, drawing entries 12-23 of each day.
            if (e.Value)
            {
                Btn0006.IsToggled = false;
                Btn1318.IsToggled = false;
                Btn1924.IsToggled = false;
                lbHour1.Text = "06 - 07";
                lbHour2.Text = "07 - 08";
                lbHour3.Text = "08 - 09";
                lbHour4.Text = "09 - 10";
                lbHour5.Text = "10 - 11";
                lbHour6.Text = "11 - 12";
                LoadData(RangeHours.SevenTwelve);
            }
        }

        async void Btn1318Toggled(object sender, ToggledEventArgs e)
        {
            // Same pattern for the 12-18 headers, drawing entries 24-35 of each day.
            if (e.Value)
            {
                Btn0006.IsToggled = false;
                Btn0712.IsToggled = false;
                Btn1924.IsToggled = false;
                lbHour1.Text = "12 - 13";
                lbHour2.Text = "13 - 14";
                lbHour3.Text = "14 - 15";
                lbHour4.Text = "15 - 16";
                lbHour5.Text = "16 - 17";
                lbHour6.Text = "17 - 18";
                LoadData(RangeHours.ThirtheenEighteen);
            }
        }

        async void Btn1924Toggled(object sender, ToggledEventArgs e)
        {
            // Same pattern for the 18-24 headers, drawing entries 36-47 of each day.
            if (e.Value)
            {
                Btn0006.IsToggled = false;
                Btn0712.IsToggled = false;
                Btn1318.IsToggled = false;
                lbHour1.Text = "18 - 19";
                lbHour2.Text = "19 - 20";
                lbHour3.Text = "20 - 21";
                lbHour4.Text = "21 - 22";
                lbHour5.Text = "22 - 23";
                lbHour6.Text = "23 - 24";
                LoadData(RangeHours.NineteenTwentyfour);
            }
        }

        async void CloseView_Tapped(object sender, EventArgs e)
        {
            //Message center to reload every view
            MessagingCenter.Send((App)Application.Current, "ReloadViews", "");

            // Sent after ReloadViews, with the App as sender and an empty payload. This method
            // does no navigation itself.
            MessagingCenter.Send((App)Application.Current, "GoToMainPage", "");
        }
    }
}
