/*
 * Shows the FAQ categories as a numbered list and opens the questions of a tapped category. The
 * constructor takes its title from the shared settings labels and copies each shared FAQ category
 * into a display item with a running number. A tap maps the display item back to its shared
 * category by id and pushes a question list page for it. Closing sends two messages to the current
 * App.
 */
using BriteDex.Controls;
using BriteDex.Models;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BriteDex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FaqCategoriesPage : ContentPage
    {

        List<FaqCategory> categories = new List<FaqCategory>();

        Labels FaqTitoloLabel;

        public FaqCategoriesPage()
        {
            InitializeComponent();

            if (Globals.Settings.labels != null && Globals.Settings.labels.Count > 0)
            {
                FaqTitoloLabel = Globals.Settings.labels.Find(l => l.Key == "FaqTitolo");
            }
            // Falls back to "Faq" when there are no labels or none has the key "FaqTitolo".
            Title.Text = FaqTitoloLabel != null ? FaqTitoloLabel.Value : "Faq";

            // Numbering starts at 1, so the first category shows as "01".
            var i = 1;

            if (Globals.Faqs.categories != null && Globals.Faqs.categories.Count > 0)
            {
                foreach (var c in Globals.Faqs.categories)
                {
                    // Two digits: 9 gives "09" and 10 gives "10".
                    categories.Add(new FaqCategory
                    {
                        Id = c.id,
                        Number = i.ToString("00"),
                        Title = c.title
                    });
                    i++;
                }

                // Set only when categories exist, so an empty or null category list leaves FaqList
                // unbound.
                FaqList.ItemsSource = categories;
            }
        }

        private async void FaqList_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            var cat = (FaqCategory)e.Item;

            // If several categories share an id, the first one in the shared list is opened.
            var typeCategory = Globals.Faqs.categories.First(c => c.id == cat.Id);

            if (typeCategory != null)
            {
                await Navigation.PushAsync(new FaqQuestionListPage(typeCategory));
            }

        }

        private async void CloseView_Tapped(object sender, System.EventArgs e)
        {
            // Both messages carry an empty string, and ReloadViews is sent before GoToMainPage.
            MessagingCenter.Send<App, string>(Xamarin.Forms.Application.Current as App, "ReloadViews", "");
            MessagingCenter.Send<App, string>(Xamarin.Forms.Application.Current as App, "GoToMainPage", "");
        }
    }

}
