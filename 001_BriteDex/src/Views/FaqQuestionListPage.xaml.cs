/*
 * Shows a numbered list of the FAQ questions in one category and opens a detail page for the one
 * tapped. The constructor filters the global FAQ items by the category id and binds the matches. A
 * null category, a non-positive id or an empty global list makes the page pop itself instead.
 * Tapping a row looks the item up again by id, and closing the page sends two app-wide messages.
 */
using BriteDex.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BriteDex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FaqQuestionListPage : ContentPage
    {
        /// <summary>
        /// Filled only in the constructor and bound as FaqList's ItemsSource, so each row carries
        /// the Id used later to find its item.
        /// </summary>
        List<FaqQuestions> questionsList = new List<FaqQuestions>();

        public FaqQuestionListPage(Category cat)
        {
            InitializeComponent();
            if (cat != null)
            {
                if (cat.id <= 0)
                {
                    // Pops once the page is shown; nothing is bound when the constructor exits
                    // early.
                    Device.BeginInvokeOnMainThread(() => Navigation.PopAsync());
                    return;
                }
                if (Globals.Faqs.items != null && Globals.Faqs.items.Count > 0)
                {
                    Title.Text = cat.title;

                    List<Item> categoryItems = new List<Item>();
                    categoryItems = Globals.Faqs.items.Where(f => f.categoryId == cat.id).ToList();
                    // If no item matches, ItemsSource stays unset and the page shows an empty list
                    // rather than popping.
                    if (categoryItems != null && categoryItems.Count > 0)
                    {
                        int count = 1;
                        foreach (Item i in categoryItems)
                        {
                            // Number is the 1-based position in two digits, so 1 gives "01" and 12
                            // gives "12"; it counts matches in Globals.Faqs order, not ids.
                            questionsList.Add(new FaqQuestions() { Id = i.id, Number = count.ToString("00"), Question = i.title });
                            count++;
                        }
                        FaqList.ItemsSource = questionsList;
                    }
                }
                else
                {
                    Device.BeginInvokeOnMainThread(() => Navigation.PopAsync());
                    return;
                }
            }
            else Device.BeginInvokeOnMainThread(() => Navigation.PopAsync());
        }

        async void FaqList_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            FaqQuestions selectedQuestion = (FaqQuestions)e.Item;
            // The row keeps only id, number and title, so the full Item is fetched from the global
            // list; the row's Number is passed on so the detail page shows the same label.
            Item item = Globals.Faqs.items.First(i => i.id == selectedQuestion.Id);
            if (item != null)
            {
                await Navigation.PushAsync(new FaqDetailPage(item, selectedQuestion.Number));
            }
        }

        async void CloseView_Tapped(object sender, EventArgs e)
        {
            // MessagingCenter.Send runs subscribers synchronously, so "ReloadViews" handlers
            // finish before "GoToMainPage" is sent.
            MessagingCenter.Send(Application.Current as App, "ReloadViews", "");
            MessagingCenter.Send(Application.Current as App, "GoToMainPage", "");
        }

    }
}
