// Stand-in for Xamarin.Forms.Platform.Android's FormsAppCompatActivity and its Platform: app lifecycle, pages shown, dialogs, renderers.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Android.App;
using Android.Content;
using Android.OS;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : Activity
    {
        readonly ConditionalWeakTable<VisualElement, IVisualElementRenderer> renderers = new ConditionalWeakTable<VisualElement, IVisualElementRenderer>();
        List<Page> shown = new List<Page>();
        Application application;
        bool started;

        // Alerts (AlertArguments) and action sheets (ActionSheetArguments) on screen, the newest last.
        public List<object> Dialogs { get; } = new List<object>();

        protected void LoadApplication(Application application)
        {
            this.application = application;
            Application.Current = application;
            MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, (page, args) => Dialogs.Add(args));
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName, (page, args) => Dialogs.Add(args));
            application.DescendantAdded += (sender, e) => { if (e.Element is VisualElement element) GetRenderer(element); };
            Update();
        }

        // Forms sends start on the first start, resume when the activity restarts and sleep when it stops.
        protected override void OnStart()
        {
            base.OnStart();
            if (application == null)
                return;
            if (started)
                application.SendResume();
            else
                application.SendStart();
            started = true;
        }

        protected override void OnStop()
        {
            base.OnStop();
            application?.SendSleep();
            if (!IsFinishing)
                return;
            MessagingCenter.Unsubscribe<Page, AlertArguments>(this, Page.AlertSignalName);
            MessagingCenter.Unsubscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName);
        }

        public override void OnBackPressed()
        {
            // An open flyout drawer closes first, as Forms' Android flyout renderer does.
            if (TopPage is FlyoutPage flyout && flyout.IsPresented)
                flyout.IsPresented = false;
            else if (TopPage?.SendBackButtonPressed() != true)
                base.OnBackPressed();
        }

        // The top modal page, else the main page.
        public Page TopPage => application?.MainPage?.Navigation.ModalStack.LastOrDefault() ?? application?.MainPage;

        // Called by the phone after each piece of UI work: pages newly on screen get renderers, appear (the others
        // disappear), are platform-enabled (so their alerts show) and get the phone's size. Elements added later get
        // their renderers as they are added.
        public void Update()
        {
            var now = Shown(TopPage).ToList();
            if (now.SequenceEqual(shown))
                return;
            var old = shown;
            shown = now;
            foreach (var page in old.Where(p => !now.Contains(p)))
                page.SendDisappearing();
            foreach (var page in now)
            {
                page.IsPlatformEnabled = true;
                foreach (var element in new[] { page }.Concat(((IElementController)page).Descendants()).OfType<VisualElement>())
                    GetRenderer(element);
            }
            foreach (var page in now)
                page.Layout(new Rectangle(0, 0, 360, 640));
            foreach (var page in now.Where(p => !old.Contains(p)))
                page.SendAppearing();
        }

        static IEnumerable<Page> Shown(Page page)
        {
            if (page == null)
                return Enumerable.Empty<Page>();
            var inner = page is FlyoutPage flyout ? Shown(flyout.Flyout).Concat(Shown(flyout.Detail))
                : page is IPageContainer<Page> container ? Shown(container.CurrentPage) : Enumerable.Empty<Page>();
            return new[] { page }.Concat(inner);
        }

        // The renderer exported for the element's type (most derived), created once with this context.
        public IVisualElementRenderer GetRenderer(VisualElement element)
        {
            if (renderers.TryGetValue(element, out var renderer))
                return renderer;
            var type = Registrar.Registered.GetHandlerTypeForObject(element);
            if (type != null && typeof(IVisualElementRenderer).IsAssignableFrom(type))
                renderer = (IVisualElementRenderer)(type.GetConstructor(new[] { typeof(Context) }) != null ? Activator.CreateInstance(type, this) : Activator.CreateInstance(type));
            renderers.Add(element, renderer);
            renderer?.SetElement(element);
            // Forms-Android's own scroll view renderer: it makes the scrolls the app asks for.
            if (renderer == null && element is ScrollView scroll)
                scroll.ScrollToRequested += (sender, e) =>
                {
                    var point = e.Mode == ScrollToMode.Element ? scroll.GetScrollPositionForElement((VisualElement)e.Element, e.Position) : new Point(e.ScrollX, e.ScrollY);
                    scroll.SetScrolledPosition(point.X, point.Y);
                    scroll.SendScrollFinished();
                };
            // Its navigation renderer: a pop ends on a later turn of the UI thread (the fragment transaction).
            if (renderer == null && element is NavigationPage navigation)
                ((INavigationPageController)navigation).PopRequested += (sender, e) =>
                {
                    var done = new System.Threading.Tasks.TaskCompletionSource<bool>();
                    Device.BeginInvokeOnMainThread(() => done.SetResult(true));
                    e.Task = done.Task;
                };
            return renderer;
        }
    }
}
