// Stands in for the Android phone: starts the app through its MainLauncher activity and shows and drives its screens as text.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using Android.App;
using Android.Gms.Maps;
using Android.Gms.Maps.Model;
using Rg.Plugins.Popup.Services;
using Xam.Forms.VideoPlayer;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Maps;
using Xamarin.Forms.Maps.Android;
using Xamarin.Forms.Platform.Android;

namespace BriteDex.Device
{
    public class Phone
    {
        const string Help = "screen | tap N | type N text | pick N index | toggle N | date N yyyy-MM-dd | swipe N index | back | menu"
            + " | ok | cancel | choose N | marker N | info N | pause | resume | offline | online | wait S | quit\n";

        readonly UiThread ui = new UiThread();
        readonly StringWriter log = new StringWriter();
        readonly ConditionalWeakTable<VisualElement, object> seen = new ConditionalWeakTable<VisualElement, object>();
        readonly Dictionary<(ItemsView, object), View> rows = new Dictionary<(ItemsView, object), View>();
        readonly List<Dictionary<string, Action<string>>> items = new List<Dictionary<string, Action<string>>>();
        readonly HashSet<object> dialogsShown = new HashSet<object>();
        readonly List<(GoogleMap, Marker)> markers = new List<(GoogleMap, Marker)>();
        TextWriter output;
        string swatches;
        StringBuilder screen;
        FormsAppCompatActivity activity;
        int opened, shared, created;

        // Settings: LANG (it-IT, fr-FR, else English), BRITEDEX_NIGHT, BRITEDEX_DATA and the sign-in stand-ins' own.
        public string Start()
        {
            var lang = (System.Environment.GetEnvironmentVariable("LANG") ?? "").ToLowerInvariant();
            var culture = new CultureInfo(lang.StartsWith("it") ? "it-IT" : lang.StartsWith("fr") ? "fr-FR" : "en-US");
            CultureInfo.DefaultThreadCurrentCulture = CultureInfo.DefaultThreadCurrentUICulture = CultureInfo.CurrentCulture = CultureInfo.CurrentUICulture = culture;
            Console.SetOut(output = TextWriter.Synchronized(log));
            ui.AfterWork = () =>
            {
                activity?.Update();
                foreach (var popup in PopupNavigation.Instance.PopupStack)
                    popup.IsPlatformEnabled = true;
            };
            return Run(Launch);
        }

        // The launcher starts the MainLauncher activity: create, start, resume.
        void Launch()
        {
            var type = Assembly.Load("BriteDex.Droid").GetTypes().First(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
            activity = (FormsAppCompatActivity)Activator.CreateInstance(type);
            activity.PerformCreate(null);
            activity.PerformStart();
            activity.PerformResume();
        }

        public string Do(string commandLine)
        {
            var parts = commandLine.Trim().Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 0)
                return "";
            var verb = parts[0];
            var n = parts.Length > 1 && int.TryParse(parts[1], out var number) ? number : 0;
            var arg = parts.Length > 2 ? parts[2] : parts.Length > 1 ? parts[1] : "";
            switch (verb)
            {
                case "help": return Help;
                case "screen": return Run(() => Console.Write(Screen()));
                case "back": return Run(Back);
                case "menu": return Run(() => { if (Flyout(activity.TopPage) is FlyoutPage flyout) flyout.IsPresented = !flyout.IsPresented; });
                case "ok": case "cancel": case "choose": return Run(() => { if (!Answer(verb, n)) Console.WriteLine("no dialog to " + verb); });
                case "marker": case "info": return Run(() => Marker(verb, n));
                case "pause": case "quit": return activity.IsFinishing ? "" : Run(() => { activity.PerformPause(); activity.PerformStop(); });
                case "resume": return Run(() => { if (activity.IsFinishing) Launch(); else { activity.PerformStart(); activity.PerformResume(); } });
                case "offline": case "online": return Run(() => Connectivity.NetworkAccess = verb == "online" ? NetworkAccess.Internet : NetworkAccess.None);
                case "wait": return Run(() => { }, double.Parse(arg, CultureInfo.InvariantCulture));
            }
            if (n < 1 || n > items.Count || !items[n - 1].TryGetValue(verb, out var action))
                return $"no item {n} to {verb} (see screen, help)\n";
            return Run(() => action(arg));
        }

        // Runs the work on the UI thread, lets the app settle (posts, continuations, short timers, renderers for
        // what is now on screen), then returns what was printed and any new dialog or opened page.
        string Run(Action work, double waitSeconds = 0)
        {
            ui.Send(_ =>
            {
                try
                {
                    work();
                }
                catch (Exception e)
                {
                    Console.WriteLine("! " + e);
                }
            }, null);
            for (var pass = 0; pass < 5; pass++)
            {
                Drain(pass == 0 ? waitSeconds : 0);
                var before = created;
                ui.Send(_ => Screen(), null);
                if (created == before)
                    break;
            }
            foreach (var line in Browser.Opened.Skip(opened).Concat(Share.Shared.Skip(shared)))
                Console.WriteLine(line);
            opened = Browser.Opened.Count;
            shared = Share.Shared.Count;
            ui.Send(_ =>
            {
                foreach (var dialog in activity?.Dialogs.Where(dialogsShown.Add).ToList() ?? new List<object>())
                    Console.Write(Describe(dialog));
            }, null);
            lock (output)
            {
                var result = log.ToString();
                log.GetStringBuilder().Clear();
                return result;
            }
        }

        void Drain(double waitSeconds)
        {
            var start = DateTime.UtcNow;
            while (true)
            {
                Thread.Sleep(20);
                var now = DateTime.UtcNow;
                var elapsed = (now - start).TotalSeconds - waitSeconds;
                if (elapsed < 0 || !ui.Idle && elapsed < 30)
                    continue;
                // Quiet for a moment with no handler still running (or a dialog waiting for the user), quiet for
                // over a second (a handler waiting on more than a short delay), or work that keeps coming back for 10 s.
                var idle = (now - ui.LastWork).TotalSeconds;
                if (idle > 0.2 && (ui.Operations <= 0 || activity?.Dialogs.Count > 0) || idle > 1.5 || elapsed > 10)
                    return;
            }
        }

        // The Android back key: a dialog, else the activity (popups, modals, navigation); at the root the app closes.
        void Back()
        {
            if (Answer(null, 0) || activity.IsFinishing)
                return;
            activity.OnBackPressed();
            if (!activity.IsFinishing)
                return;
            // The activity is paused and stopped but never destroyed; on Android, a finishing
            // activity also gets onDestroy after onStop.
            activity.PerformPause();
            activity.PerformStop();
            Console.WriteLine("the app is closed (resume launches it again)");
        }

        static FlyoutPage Flyout(Page page) => page as FlyoutPage ?? (page is IPageContainer<Page> container ? Flyout(container.CurrentPage) : null);

        // The page on top: popups, then modals, then the flyout (when open) or its detail, then navigation tops.
        string Screen()
        {
            items.Clear();
            markers.Clear();
            screen = new StringBuilder();
            Page page = PopupNavigation.Instance.PopupStack.LastOrDefault() ?? activity.TopPage;
            var toolbar = new List<ToolbarItem>();
            var bars = activity.RequestedOrientation == Android.Content.PM.ScreenOrientation.FullSensor ? " (rotates)" : "";
            View titleView = null;
            while (page != null)
            {
                toolbar.AddRange(page.ToolbarItems);
                if (page is FlyoutPage flyout)
                {
                    bars += " (menu)";
                    page = flyout.IsPresented ? flyout.Flyout : flyout.Detail;
                }
                else if (page is NavigationPage navigation)
                {
                    bars += navigation.Navigation.NavigationStack.Count > 1 ? " (back)" : "";
                    page = navigation.CurrentPage;
                    titleView = NavigationPage.GetHasNavigationBar(page) ? NavigationPage.GetTitleView(page) : null;
                }
                else if (page is IPageContainer<Page> container)
                    page = container.CurrentPage;
                else
                    break;
            }
            if (page == null)
                return "(no page)\n";
            screen.AppendLine($"== {page.GetType().Name} \"{page.Title}\"{bars} ==");
            foreach (var item in toolbar)
                Line(0, $"Toolbar \"{item.Text}\"", Verbs("tap", _ => ((IMenuItemController)item).Activate()));
            if (titleView != null)
                Walk(titleView, 0);
            Walk(page, 0);
            foreach (var dialog in activity.Dialogs)
                screen.Append(Describe(dialog));
            return screen.ToString();
        }

        static Dictionary<string, Action<string>> Verbs(string verb, Action<string> action) => new Dictionary<string, Action<string>> { [verb] = action };

        void Line(int depth, string text, Dictionary<string, Action<string>> verbs = null)
        {
            swatches = null;
            if (verbs?.Count > 0)
                items.Add(verbs);
            screen.AppendLine(new string(' ', depth * 2) + (verbs?.Count > 0 ? $"[{items.Count}] " : "") + text);
        }

        void Walk(Element element, int depth)
        {
            if (element is VisualElement visual)
            {
                if (!visual.IsVisible)
                    return;
                if (!seen.TryGetValue(visual, out _))
                {
                    seen.Add(visual, null);
                    created++;
                    activity.GetRenderer(visual);
                }
            }
            var verbs = new Dictionary<string, Action<string>>();
            if (element is View view)
                foreach (var tap in view.GestureRecognizers.OfType<TapGestureRecognizer>())
                    verbs["tap"] = _ => tap.SendTapped(view);
            IEnumerable<Element> children = ((IElementController)element).LogicalChildren;
            string text = null;
            var more = new List<Action<int>>();
            switch (element)
            {
                case Label label:
                    text = $"Label {Quote(label.FormattedText?.ToString() ?? label.Text)}{Size(label)}";
                    break;
                case Button button:
                    // A toggle button (BriteDex.Controls) toggles itself when clicked.
                    var toggled = button.GetType().GetProperty("IsToggled")?.GetValue(button);
                    text = $"Button {Quote(button.Text)}{Size(button)}{Source(button.ImageSource)}{(button.IsEnabled ? "" : " (disabled)")}{(toggled == null ? "" : (bool)toggled ? " (on)" : " (off)")}";
                    verbs["tap"] = _ => button.SendClicked();
                    break;
                case ImageButton imageButton:
                    text = "ImageButton" + Source(imageButton.Source);
                    verbs["tap"] = _ => imageButton.SendClicked();
                    break;
                case Image image:
                    text = "Image" + Source(image.Source);
                    break;
                case Entry entry:
                    text = string.IsNullOrEmpty(entry.Text) ? $"Entry ({entry.Placeholder})" : "Entry " + Quote(entry.Text);
                    // The whole value replaces the text in one assignment, so TextChanged fires
                    // once with the final text; typing on a real Android keyboard changes the text
                    // one key at a time and raises TextChanged for each change.
                    verbs["type"] = value => entry.Text = value;
                    break;
                case Editor editor:
                    text = string.IsNullOrEmpty(editor.Text) ? $"Editor ({editor.Placeholder})" : "Editor " + Quote(editor.Text);
                    verbs["type"] = value => editor.Text = value;
                    break;
                case Picker picker:
                    text = $"Picker {picker.Title}: \"{picker.SelectedItem}\" (" + string.Join(" | ", picker.Items.Select((s, i) => $"{i} {s}")) + ")";
                    // The index is set at once and no list dialog appears; on Android, tapping a
                    // Picker opens a dialog for the user to choose from.
                    verbs["pick"] = value => picker.SelectedIndex = int.Parse(value);
                    break;
                case Switch toggle:
                    text = "Switch " + (toggle.IsToggled ? "on" : "off");
                    verbs["toggle"] = _ => toggle.IsToggled = !toggle.IsToggled;
                    break;
                case DatePicker date:
                    text = $"DatePicker {date.Date:yyyy-MM-dd}";
                    // The date is set at once from the yyyy-MM-dd text and no dialog appears; on
                    // Android, tapping a DatePicker opens a date picker dialog.
                    verbs["date"] = value => date.Date = DateTime.ParseExact(value, "yyyy-MM-dd", CultureInfo.InvariantCulture);
                    break;
                case ActivityIndicator indicator:
                    text = indicator.IsRunning ? "ActivityIndicator running" : null;
                    break;
                case WebView web:
                    var settings = (activity.GetRenderer(web) as WebViewRenderer)?.Control?.Settings;
                    text = $"WebView {(web.Source as UrlWebViewSource)?.Url}" + (settings == null ? "" : $" (zoom {settings.SupportZoom()}, zoom controls {settings.BuiltInZoomControls}, shown {settings.DisplayZoomControls}, file access from files {settings.AllowFileAccessFromFileURLs}, universal {settings.AllowUniversalAccessFromFileURLs})");
                    break;
                case VideoPlayer video:
                    text = $"Video {(video.Source as UriVideoSource)?.Uri} ({(video.IsPlaying ? "playing" : "stopped")})";
                    break;
                case Map map:
                    text = $"Map centre {map.VisibleRegion?.Center.Latitude},{map.VisibleRegion?.Center.Longitude} radius {map.VisibleRegion?.Radius.Meters / 1000} km" + (map.IsShowingUser ? ", user shown" : "");
                    more.Add(d => Markers(map, d));
                    break;
                case ListView list:
                    text = "List";
                    var cells = ((ITemplatedItemsView<Cell>)list).TemplatedItems;
                    children = new[] { list.Header, list.Footer }.OfType<Element>();
                    for (var i = 0; i < cells.Count; i++)
                    {
                        var index = i;
                        var cell = cells[i];
                        more.Add(d =>
                        {
                            Line(d, $"row {index + 1}", Verbs("tap", _ => list.NotifyRowTapped(index, cell)));
                            if (cell is ViewCell viewCell)
                                Walk(viewCell.View, d + 1);
                        });
                    }
                    break;
                case CarouselView carousel:
                    var slides = carousel.ItemsSource?.Cast<object>().ToList() ?? new List<object>();
                    text = $"Carousel {carousel.Position + 1} of {slides.Count}";
                    verbs["swipe"] = value => carousel.Position = int.Parse(value);
                    children = slides.Count > carousel.Position ? new[] { Row(carousel, slides[carousel.Position]) } : new View[0];
                    break;
                case Frame frame when frame.Content == null && frame.BackgroundColor != Color.Default:
                    Swatch(depth, "Colours", " #" + frame.BackgroundColor.ToHex().Substring(3));
                    return;
                case BoxView dot when dot.CornerRadius != default(CornerRadius):
                    Swatch(depth, "Dots ", dot.Opacity < 1 ? "○" : "●");
                    return;
            }
            // A native Android button a renderer put on screen (e.g. Facebook's login button): a tap clicks it.
            if (text == null && Control(element as VisualElement) is Android.Widget.Button native)
            {
                text = $"{element.GetType().Name} \"{native.Text}\"";
                verbs["tap"] = _ => native.PerformClick();
            }
            // Touches go through input-transparent views to what lies below.
            if ((element as VisualElement)?.InputTransparent == true)
                verbs.Clear();
            if (text != null || verbs.Count > 0)
            {
                Line(depth, (text ?? "(tap)") + ((element as VisualElement)?.Opacity < 1 ? FormattableString.Invariant($" (opacity {((VisualElement)element).Opacity})") : ""), verbs);
                depth++;
            }
            foreach (var add in more)
                add(depth);
            foreach (var child in children.ToList())
                Walk(child, depth);
        }

        // Empty coloured frames (a grid of colours) or round boxes (carousel dots) next to each other share a line.
        void Swatch(int depth, string kind, string token)
        {
            if (swatches == kind)
                screen.Insert(screen.Length - System.Environment.NewLine.Length, token);
            else
                Line(depth, kind + token);
            swatches = kind;
        }

        // The sp size the font renderers set on the native text view.
        object Control(VisualElement element)
        {
            var renderer = element == null ? null : activity.GetRenderer(element);
            return renderer?.GetType().GetProperty("Control")?.GetValue(renderer);
        }

        string Size(VisualElement element)
        {
            var control = Control(element) as Android.Widget.TextView;
            return control?.TextSize > 0 ? FormattableString.Invariant($" {control.TextSize}{(control.TextSizeUnit == Android.Util.ComplexUnitType.Sp ? "sp" : "px")}") : "";
        }

        static string Quote(string text) => "\"" + text?.Replace("\r", "").Replace("\n", "\\n") + "\"";

        static string Source(ImageSource source) => source is FileImageSource file ? " " + file.File
            : source is UriImageSource uri ? " " + uri.Uri : source is FontImageSource font ? " glyph " + font.Glyph : source != null ? " (image)" : "";

        // A row of an items view: its template's content, bound to the item, kept while the item is listed.
        View Row(ItemsView itemsView, object item)
        {
            if (!rows.TryGetValue((itemsView, item), out var view))
            {
                var template = itemsView.ItemTemplate is DataTemplateSelector selector ? selector.SelectTemplate(item, itemsView) : itemsView.ItemTemplate;
                view = template?.CreateContent() as View ?? new Label { Text = item?.ToString() };
                view.Parent = itemsView;
                view.BindingContext = item;
                rows[(itemsView, item)] = view;
            }
            return view;
        }

        // The markers the map renderer put on the Google map: title, snippet and icon.
        void Markers(Map map, int depth)
        {
            var googleMap = ((activity.GetRenderer(map) as MapRenderer)?.Control)?.Map;
            foreach (var marker in googleMap?.Markers ?? new List<Marker>())
            {
                markers.Add((googleMap, marker));
                Line(depth, $"marker {markers.Count}: \"{marker.Title}\" \"{marker.Snippet}\" icon {(marker.Icon == null ? "default" : Name(marker.Icon.ResourceId))}");
            }
        }

        string Name(int id) => activity.Resources.GetResourceEntryName(id);

        // marker N: the info window the map's adapter builds for that marker; info N: the user taps it.
        void Marker(string verb, int n)
        {
            if (n < 1 || n > markers.Count)
            {
                Console.WriteLine($"no marker {n} (see screen)");
                return;
            }
            var (map, marker) = markers[n - 1];
            if (verb == "info")
                map.PerformInfoWindowClick(map.Markers.IndexOf(marker));
            else
                Print(map.InfoWindowAdapter?.GetInfoWindow(marker) ?? map.InfoWindowAdapter?.GetInfoContents(marker), 0);
        }

        void Print(Android.Views.View view, int depth)
        {
            if (view == null)
                return;
            var text = view is Android.Widget.TextView textView ? $" \"{textView.Text}\"" : view is Android.Widget.ImageView image && image.ResourceId != 0 ? " " + Name(image.ResourceId) : "";
            Console.WriteLine($"{new string(' ', depth * 2)}{view.GetType().Name}{(view.Id != 0 ? " " + Name(view.Id) : "")}{text}{(view.Visibility != Android.Views.ViewStates.Visible ? " (" + view.Visibility.ToString().ToLowerInvariant() + ")" : "")}");
            for (var i = 0; i < (view as Android.Views.ViewGroup)?.ChildCount; i++)
                Print(((Android.Views.ViewGroup)view).GetChildAt(i), depth + 1);
        }

        static string Describe(object dialog)
        {
            if (dialog is AlertArguments alert)
                return $"-- alert \"{alert.Title}\": \"{alert.Message}\" [ok: {alert.Accept ?? alert.Cancel}]" + (alert.Accept != null ? $" [cancel: {alert.Cancel}]" : "") + "\n";
            var sheet = (ActionSheetArguments)dialog;
            return $"-- sheet \"{sheet.Title}\":" + string.Concat(Choices(sheet).Select((s, i) => $" [choose {i + 1}: {s}]")) + (sheet.Cancel != null ? $" [cancel: {sheet.Cancel}]" : "") + "\n";
        }

        static List<string> Choices(ActionSheetArguments sheet) => new[] { sheet.Destruction }.Where(s => s != null).Concat(sheet.Buttons).ToList();

        // Answers the top dialog: ok (its accept button, else its only one), cancel (also the back key) or choose N.
        bool Answer(string verb, int n)
        {
            var dialog = activity.Dialogs.LastOrDefault();
            if (dialog is AlertArguments alert && verb != "choose")
                alert.SetResult(verb == "ok" && alert.Accept != null);
            else if (dialog is ActionSheetArguments sheet && verb != "ok" && (verb != "choose" || n >= 1 && n <= Choices(sheet).Count))
                sheet.SetResult(verb == "choose" ? Choices(sheet)[n - 1] : sheet.Cancel);
            else
                return false;
            activity.Dialogs.Remove(dialog);
            return true;
        }
    }
}
