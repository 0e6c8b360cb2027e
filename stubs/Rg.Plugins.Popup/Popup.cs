// Stand-in for Rg.Plugins.Popup: popup pages on a stack (PopupNavigation.Instance.PopupStack) that the device shows on top.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Animations;
using Rg.Plugins.Popup.Contracts;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace Rg.Plugins.Popup
{
    public static class Popup
    {
        /// <summary>
        /// This does nothing here, whereas the library's Init sets up its Android popup platform.
        /// </summary>
        public static void Init(object context, object bundle = null)
        {
        }

        // The Android back key: the top popup gets it first and closes unless it keeps it.
        public static bool SendBackPressed(Action backPressedHandler = null)
        {
            var stack = PopupNavigation.Instance.PopupStack;
            if (stack.Count == 0)
            {
                backPressedHandler?.Invoke();
                return false;
            }
            var page = stack[stack.Count - 1];
            if (!page.SendBackButtonPressed())
                _ = PopupNavigation.Instance.RemovePageAsync(page);
            return true;
        }
    }
}

namespace Rg.Plugins.Popup.Enums
{
    public enum MoveAnimationOptions { Center, Left, Right, Top, Bottom }
}

namespace Rg.Plugins.Popup.Animations
{
    public class ScaleAnimation
    {
        public Enums.MoveAnimationOptions PositionIn { get; set; }
        public Enums.MoveAnimationOptions PositionOut { get; set; }
        public double ScaleIn { get; set; }
        public double ScaleOut { get; set; }
        public uint DurationIn { get; set; }
        public uint DurationOut { get; set; }
        public Easing EasingIn { get; set; }
        public Easing EasingOut { get; set; }
        public bool HasBackgroundAnimation { get; set; }
    }
}

namespace Rg.Plugins.Popup.Pages
{
    public class PopupPage : ContentPage
    {
        public ScaleAnimation Animation { get; set; }

        public bool CloseWhenBackgroundIsClicked { get; set; } = true;

        protected internal virtual void OnAppearingAnimationBegin() { }
        protected internal virtual void OnAppearingAnimationEnd() { }
        protected internal virtual void OnDisappearingAnimationBegin() { }
        protected internal virtual void OnDisappearingAnimationEnd() { }
        protected internal virtual Task OnAppearingAnimationBeginAsync() => Task.CompletedTask;
        protected internal virtual Task OnAppearingAnimationEndAsync() => Task.CompletedTask;
        protected internal virtual Task OnDisappearingAnimationBeginAsync() => Task.CompletedTask;
        protected internal virtual Task OnDisappearingAnimationEndAsync() => Task.CompletedTask;

        protected virtual bool OnBackgroundClicked() => CloseWhenBackgroundIsClicked;

        // The back key does not reach the pages below a popup.
        protected override bool OnBackButtonPressed() => false;
    }
}

namespace Rg.Plugins.Popup.Contracts
{
    public interface IPopupNavigation
    {
        IReadOnlyList<PopupPage> PopupStack { get; }
        Task PushAsync(PopupPage page, bool animate = true);
        Task PopAsync(bool animate = true);
        Task PopAllAsync(bool animate = true);
        Task RemovePageAsync(PopupPage page, bool animate = true);
    }
}

namespace Rg.Plugins.Popup.Services
{
    public class PopupNavigation : IPopupNavigation
    {
        readonly List<PopupPage> stack = new List<PopupPage>();

        public static IPopupNavigation Instance { get; } = new PopupNavigation();

        public IReadOnlyList<PopupPage> PopupStack => stack;

        /// <summary>
        /// The animate flag and the page's Animation are ignored here. Only the begin and end hooks
        /// run, while the library plays that animation between them.
        /// </summary>
        public async Task PushAsync(PopupPage page, bool animate = true)
        {
            // Parented to the application as Forms does for modal pages, so resources and alerts work.
            page.Parent = Application.Current;
            page.OnAppearingAnimationBegin();
            await page.OnAppearingAnimationBeginAsync();
            stack.Add(page);
            ((IPageController)page).SendAppearing();
            page.OnAppearingAnimationEnd();
            await page.OnAppearingAnimationEndAsync();
        }

        public Task PopAsync(bool animate = true)
        {
            if (stack.Count == 0)
                throw new IndexOutOfRangeException("No Page in PopupStack");
            return RemovePageAsync(stack[stack.Count - 1], animate);
        }

        public async Task PopAllAsync(bool animate = true)
        {
            while (stack.Count > 0)
                await PopAsync(animate);
        }

        public async Task RemovePageAsync(PopupPage page, bool animate = true)
        {
            // A page that is not on the stack is silently skipped here, where the library throws
            // InvalidOperationException.
            if (!stack.Contains(page))
                return;
            page.OnDisappearingAnimationBegin();
            await page.OnDisappearingAnimationBeginAsync();
            stack.Remove(page);
            ((IPageController)page).SendDisappearing();
            page.OnDisappearingAnimationEnd();
            await page.OnDisappearingAnimationEndAsync();
        }
    }
}

namespace Rg.Plugins.Popup.Extensions
{
    // The app only imports this namespace; it calls no extension.
    public static class NavigationExtensions
    {
    }
}
