/*
 * Keeps one NavigationPage per menu id and swaps it in as the flyout's Detail. The constructor
 * registers the starting TrafficPage under the Traffic id; NavigateFromMenu builds other pages on
 * first request, caches them, switches Detail only when it differs, and closes the flyout.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using BriteDex.Classes;
using BriteDex.Models;
using Xamarin.Forms;

namespace BriteDex.Views
{
    /// <summary>
    /// The app's root: MenuPage as flyout, the chosen menu page as detail. Each page is built
    /// once and kept, so TrafficPage keeps its message handlers.
    /// </summary>
    public class MainPage : FlyoutPage
    {
        Dictionary<int, NavigationPage> MenuPages = new Dictionary<int, NavigationPage>();

        public MainPage()
        {
            FlyoutLayoutBehavior = FlyoutLayoutBehavior.Popover;
            Flyout = new MenuPage();
            Detail = new NavigationPage(new TrafficPage());
            // Registering the first page here means a later Traffic pick reuses it instead of
            // building another TrafficPage.
            MenuPages.Add((int)MenuItemType.Traffic, (NavigationPage)Detail);
        }

        public async Task NavigateFromMenu(int id)
        {
            if (!MenuPages.ContainsKey(id))
            {
                Xamarin.Forms.Page page;
                switch ((MenuItemType)id)
                {
                    case MenuItemType.Territory: page = new EventsPage(); break;
                    case MenuItemType.Security: page = new SecurityPage(); break;
                    case MenuItemType.Tariffes:
                        // Falls back to the title Tariffe when labels is null or has no
                        // MenuTariffe entry; Globals.Settings itself must already be set.
                        page = new WebViewPage(Globals.Settings.labels?.Find(l => l.Key == "MenuTariffe")?.Value ?? "Tariffe", ApiCalls.UrlTariffe);
                        break;
                    case MenuItemType.Faqs: page = new FaqCategoriesPage(); break;
                    case MenuItemType.Contacts: page = new ContactPage(); break;
                    case MenuItemType.Forecasts: page = new TrafficInfoPage(); break;
                    case MenuItemType.Subscription: page = new UserTicketListPage(); break;
                    default: page = new TrafficPage(); break;
                }
                MenuPages.Add(id, new NavigationPage(page));
            }

            if (Detail != MenuPages[id])
            {
                Detail = MenuPages[id];

                if (Device.RuntimePlatform == Device.Android)
                {
                    // Android alone waits 100 ms after the swap before the flyout is closed.
                    await Task.Delay(100);
                }
            }

            IsPresented = false;
        }
    }
}
