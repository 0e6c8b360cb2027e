/*
 * Builds the side menu, taking each item's text and visibility from entries in
 * Globals.Settings.labels and falling back to fixed Italian strings when an entry is missing. The
 * selected item is shown by dimming it to opacityActive while every other item goes back to full
 * opacity. Each tap handler does this and then asks the MainPage held as
 * Application.Current.MainPage to navigate to the matching MenuItemType. A "GoToMainPage" message
 * sent by App resets the selection to the traffic item and navigates there.
 */
using System;
using System.ComponentModel;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BriteDex.Views
{
    [DesignTimeVisible(false)]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MenuPage : ContentPage
    {
        /// <summary>
        /// Each field is null when the list is null or empty, or when List.Find finds no entry with
        /// that key.
        /// </summary>
        Models.Labels MenuTrafficoLabel, MenuTerritorioLabel, MenuSicurezzaLabel, MenuTariffeLabel, MenuFaqLabel, MenuContactLabel, MenuAbbonamentoLabel,
                      MenuPrevisioniLabel, MenuTrafficoVisibileLabel, MenuTerritorioVisibileLabel, MenuAbbonamentiVisibileLabel;

        /// <summary>
        /// Read again on every access; the "as" cast gives null if the application's main page is
        /// not a MainPage, so the handlers need a MainPage to be in place.
        /// </summary>
        MainPage RootPage => Application.Current.MainPage as MainPage;
        /// <summary>
        /// A lower opacity marks the selected item; unselected items use 1.
        /// </summary>
        double opacityActive = 0.4;

        public MenuPage()
        {
          // Creates the lb* controls from the XAML, so it must run before any of them is touched
          // below.
          InitializeComponent();

          // When this guard fails, all lookups stay null and every item keeps its default text and
          // visibility.
          if(Globals.Settings.labels != null && Globals.Settings.labels.Count > 0) {
            MenuTrafficoLabel = Globals.Settings.labels.Find(l => l.Key == "MenuTraffico");
            MenuTerritorioLabel = Globals.Settings.labels.Find(l => l.Key == "MenuTerritorio");
            MenuSicurezzaLabel = Globals.Settings.labels.Find(l => l.Key == "MenuSicurezza");
            MenuTariffeLabel = Globals.Settings.labels.Find(l => l.Key == "MenuTariffe");
            MenuFaqLabel = Globals.Settings.labels.Find(l => l.Key == "MenuFaq");
            MenuContactLabel = Globals.Settings.labels.Find(l => l.Key == "MenuContact");
            MenuAbbonamentoLabel = Globals.Settings.labels.Find(l => l.Key == "MenuAbbonamento");
            MenuPrevisioniLabel = Globals.Settings.labels.Find(l => l.Key == "MenuPrevisioni");
            MenuTrafficoVisibileLabel = Globals.Settings.labels.Find(l => l.Key == "MenuTrafficoVisibile");
            MenuTerritorioVisibileLabel = Globals.Settings.labels.Find(l => l.Key == "MenuTerritorioVisibile");
            MenuAbbonamentiVisibileLabel = Globals.Settings.labels.Find(l => l.Key == "MenuAbbonamentiVisibile");
          }

          // MenuTerritorioVisibile decides first, and MenuTrafficoVisibile is used only when that
          // entry is missing or empty. For example, Territorio "true" with Traffico "false" leaves
          // the item visible. The string comparison is case-sensitive, so only exactly "false"
          // hides the item.
          if(!String.IsNullOrEmpty(MenuTerritorioVisibileLabel?.Value)) {
            if(MenuTerritorioVisibileLabel.Value == "false") {
              lbTerritorio.IsVisible = false;
            }
          } else if(!String.IsNullOrEmpty(MenuTrafficoVisibileLabel?.Value)) {
            if(MenuTrafficoVisibileLabel.Value == "false") {
              lbTerritorio.IsVisible = false;
            }
          }

          // The subscription item is hidden only by an exact "false" value; a missing or empty
          // entry leaves it visible.
          if(!String.IsNullOrEmpty(MenuAbbonamentiVisibileLabel?.Value)) {
            if(MenuAbbonamentiVisibileLabel.Value == "false") {
              lbAbbonamento.IsVisible = false;
            }
          }

          // The fallback text applies only when the entry is missing. A found entry's Value is
          // used as it is, even when it is empty.
          lbTraffico.Text = MenuTrafficoLabel != null ? MenuTrafficoLabel.Value : "Traffico";
          lbTerritorio.Text = MenuTerritorioLabel != null ? MenuTerritorioLabel.Value : "Territorio";
          lbSicurezza.Text = MenuSicurezzaLabel != null ? MenuSicurezzaLabel.Value : "Sicurezza";
          lbTariffe.Text = MenuTariffeLabel != null ? MenuTariffeLabel.Value : "Tariffe";
          lbFaq.Text = MenuFaqLabel != null ? MenuFaqLabel.Value : "Faq";
          lbContact.Text = MenuContactLabel != null ? MenuContactLabel.Value : "Contatti";
          lbAbbonamento.Text = MenuAbbonamentoLabel != null ? MenuAbbonamentoLabel.Value : "Abbonamento";
          lbPrevisioni.Text = MenuPrevisioniLabel != null ? MenuPrevisioniLabel.Value : "Previsioni";

          // Traffic starts out shown as the selected item.
          lbTraffico.Opacity = opacityActive;
          lbTerritorio.Opacity = 1;
          lbSicurezza.Opacity = 1;
          lbTariffe.Opacity = 1;
          lbFaq.Opacity = 1;
          lbContact.Opacity = 1;
          lbAbbonamento.Opacity = 1;
          lbPrevisioni.Opacity = 1;

          // Removing any earlier subscription first means that building the page again does not
          // add a second callback, so each message triggers only one navigation.
          MessagingCenter.Unsubscribe<App, string>(Application.Current, "GoToMainPage");
          // The string argument is not used; the message always selects traffic.
          MessagingCenter.Subscribe<App, string>(Application.Current, "GoToMainPage", async (snd, arg) => {

            lbTraffico.Opacity = opacityActive;
            lbTerritorio.Opacity = 1;
            lbSicurezza.Opacity = 1;
            lbTariffe.Opacity = 1;
            lbFaq.Opacity = 1;
            lbContact.Opacity = 1;
            lbAbbonamento.Opacity = 1;
            lbPrevisioni.Opacity = 1;
            await RootPage.NavigateFromMenu((int)Models.MenuItemType.Traffic);
          });
        }

        // ========================== MENU EVENT ============================
				async void TapTraffico_Tapped(object sender, EventArgs e)
				{
          // Every tap handler follows the same pattern: set all eight opacities so that exactly
          // one item is dimmed, then await navigation for the matching menu type.
          lbTraffico.Opacity = opacityActive;
          lbTerritorio.Opacity = 1;
          lbSicurezza.Opacity = 1;
          lbTariffe.Opacity = 1;
          lbFaq.Opacity = 1;
          lbContact.Opacity = 1;
          lbAbbonamento.Opacity = 1;
          lbPrevisioni.Opacity = 1;
          await RootPage.NavigateFromMenu((int)Models.MenuItemType.Traffic);
        }

        async void TapTerritorio_Tapped(object sender, EventArgs e)
        {
          lbTraffico.Opacity = 1;
          lbTerritorio.Opacity = opacityActive;
          lbSicurezza.Opacity = 1;
          lbTariffe.Opacity = 1;
          lbFaq.Opacity = 1;
          lbContact.Opacity = 1;
          lbAbbonamento.Opacity = 1;
          lbPrevisioni.Opacity = 1;
          // Selects the territory item, which may be hidden by the visibility labels, and opens
          // the Territory page.
          await RootPage.NavigateFromMenu((int)Models.MenuItemType.Territory);
        }

        async void TapSicurezza_Tapped(object sender, EventArgs e)
        {
          lbTraffico.Opacity = 1;
          lbTerritorio.Opacity = 1;
          lbSicurezza.Opacity = opacityActive;
          lbTariffe.Opacity = 1;
          lbFaq.Opacity = 1;
          lbContact.Opacity = 1;
          lbAbbonamento.Opacity = 1;
          lbPrevisioni.Opacity = 1;
          // Selects the security item and opens the Security page.
          await RootPage.NavigateFromMenu((int)Models.MenuItemType.Security);
        }

        async void TapTariffe_Tapped(object sender, EventArgs e)
        {
          lbTraffico.Opacity = 1;
          lbTerritorio.Opacity = 1;
          lbSicurezza.Opacity = 1;
          lbTariffe.Opacity = opacityActive;
          lbFaq.Opacity = 1;
          lbContact.Opacity = 1;
          lbAbbonamento.Opacity = 1;
          lbPrevisioni.Opacity = 1;
          // Selects the fares item and opens the page for MenuItemType.Tariffes.
          await RootPage.NavigateFromMenu((int)Models.MenuItemType.Tariffes);
        }

        async void TapFaq_Tapped(object sender, EventArgs e)
        {
          lbTraffico.Opacity = 1;
          lbTerritorio.Opacity = 1;
          lbSicurezza.Opacity = 1;
          lbTariffe.Opacity = 1;
          lbFaq.Opacity = opacityActive;
          lbContact.Opacity = 1;
          lbAbbonamento.Opacity = 1;
          lbPrevisioni.Opacity = 1;
          // Selects the FAQ item and opens the Faqs page.
          await RootPage.NavigateFromMenu((int)Models.MenuItemType.Faqs);
        }

        async void TapContact_Tapped(object sender, EventArgs e)
        {
          lbTraffico.Opacity = 1;
          lbTerritorio.Opacity = 1;
          lbSicurezza.Opacity = 1;
          lbTariffe.Opacity = 1;
          lbFaq.Opacity = 1;
          lbContact.Opacity = opacityActive;
          lbAbbonamento.Opacity = 1;
          lbPrevisioni.Opacity = 1;
          // Selects the contacts item and opens the Contacts page.
          await RootPage.NavigateFromMenu((int)Models.MenuItemType.Contacts);
        }

        async void TapPrevisioni_Tapped(object sender, EventArgs e)
        {
          lbTraffico.Opacity = 1;
          lbTerritorio.Opacity = 1;
          lbSicurezza.Opacity = 1;
          lbTariffe.Opacity = 1;
          lbFaq.Opacity = 1;
          lbContact.Opacity = 1;
          lbAbbonamento.Opacity = 1;
          lbPrevisioni.Opacity = opacityActive;
          // Selects the forecasts item and opens the Forecasts page.
          await RootPage.NavigateFromMenu((int)Models.MenuItemType.Forecasts);
        }

        async void TapAbbonamento_Tapped(object sender, EventArgs e)
        {
          lbTraffico.Opacity = 1;
          lbTerritorio.Opacity = 1;
          lbSicurezza.Opacity = 1;
          lbTariffe.Opacity = 1;
          lbFaq.Opacity = 1;
          lbContact.Opacity = 1;
          lbAbbonamento.Opacity = opacityActive;
          lbPrevisioni.Opacity = 1;
          // Selects the subscription item, which may be hidden by MenuAbbonamentiVisibile, and
          // opens the Subscription page.
          await RootPage.NavigateFromMenu((int)Models.MenuItemType.Subscription);
        }
    }
}
