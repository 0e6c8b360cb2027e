/*
 * Shows one FAQ entry: the constructor fills number, title and body labels from an Item, and the
 * close tap broadcasts MessagingCenter messages for other code to act on.
 */
using BriteDex.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BriteDex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FaqDetailPage : ContentPage
    {
        public FaqDetailPage(Item item, string number)
        {
            InitializeComponent();
            Number.Text = number;

            if (item != null)
            {
                Title.Text = item.title;

                if (item.blocks != null && item.blocks.Count > 0)
                {
                    // Only "Paragrafo" blocks reach the body, each followed by a blank line; other
                    // block types are skipped.
                    foreach (Block block in item.blocks)
                    {
                        switch (block.type)
                        {
                            case "Paragrafo":  Detail.Text += block.text + "\n\n";
                                break;
                        }
                    }
                }
            }
            else
            {
                Navigation.PopAsync();
            }
        }

        async void CloseView_Tapped(object sender, System.EventArgs e)
        {
            // ReloadViews goes out before GoToMainPage, both with the current App as sender and an
            // empty argument.
            MessagingCenter.Send((Xamarin.Forms.Application.Current as App), "ReloadViews", "");
            MessagingCenter.Send((Xamarin.Forms.Application.Current as App), "GoToMainPage", "");
        }
    }
}
