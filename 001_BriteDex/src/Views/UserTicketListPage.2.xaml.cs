using System;
using System.Collections.Generic;
using System.Net.Http;
using BriteDex.Controls;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BriteDex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UserTicketListPage : ContentPage
    {
        List<UserTicketsModel> usersticketslist = new List<UserTicketsModel>();
        List<EventPurchasedTicketsModel> usertickets = new List<EventPurchasedTicketsModel>();
        List<UserTicketsModel> totalTickets = new List<UserTicketsModel>();
        List<Label> ZoneLbls = new List<Label>();
        UserTicketsModel totalTicket;

        new CustomLabelFontSize Title;
        Entry entryTicket;
        CustomButtonFontSize btnSearch;
        CustomLabelFontSize Subtitle;
        ListView TicketsList;
        ActivityIndicator aiLoader;
        CustomLabelFontSize NoRecords;

        public UserTicketListPage()
        {
            InitializeComponent();            
        }

        async void Updater()
        {

            await DisplayAlert("Aggiornamento", "Esegui l'accesso per effettuare l'aggiornamento", "Ok");
                

        }


        protected override void OnAppearing()
        {
            base.OnAppearing();
            UserTickets();
        }
    
    async void UserTickets()
    {
            
            try
            {
                // The token is checked on every appearance, so a user who logs out is redirected
                // the next time the page shows.
                Debugger(string.IsNullOrEmpty(App.token) ? "Token missing" : "Token present");
                if (App.token == null || App.token == "")
                {
                    await Shell.Current.GoToAsync("///ShopPage/NewUserPage");
                    return;
                }
                Debugger("Token present");

                aiLoader.IsVisible = true;
                // The user is identified by the token alone. The body is an empty object.
                BsTickets d = await HttpHelper.FetchPostAsync<BsTickets>(new HttpContent(new object(), App.token), $"{Constants.API_URL}/FetchUserTicketList");
                aiLoader.IsVisible = false;

                // The empty-list label shows only for a successful, empty reply. Any other reply
                // hides it.
                if (d?.Success == true && d?.Data?.Count == 0)
                {
                    NoRecords.IsVisible = true;
                }
                else
                {
                    NoRecords.IsVisible = false;
                }
                // All four lists are rebuilt from scratch on every appearance, so groups and
                // counts do not pile up across visits.
                Test_Numero = 0;
                usersticketslist.Clear();
                usertickets.Clear();
                totalTickets.Clear();
                ZoneLbls.Clear();

                // A null reply throws here. The catch below only logs the error, so the list keeps
                // its previous ItemsSource.
                foreach (UserTicketsModel item in d.Data)
                {
                    // Numbering starts at 1, in the order the server returned the tickets.
                    item.TicketCounter = $"Biglietti N {1 + Test_Numero}";
                    usersticketslist.Add(item);
                    Test_Numero++;
                }

                if (usersticketslist.Count > 0)
                {

                    usertickets.Add(new EventPurchasedTicketsModel
                    {
                        EventName = usersticketslist[0].EventName,
                        EventDate = usersticketslist[0].EventDate,
                        Tickets = new List<UserTicketsModel>()
                    });

                    int accumulatorOrig = 0;
                    // Grouping only compares each ticket with the current group, so tickets of one
                    // event must arrive next to each other. An event that shows up again after
                    // another event starts a second group.
                    for (int i = 0; i < usersticketslist.Count; i++)
                    {
                        // Groups are matched by EventName alone. EventDate is taken from the first
                        // ticket of each group.
                        if (usersticketslist[i].EventName == usertickets[accumulatorOrig].EventName)
                        {
                            usertickets[accumulatorOrig].Tickets.Add(usersticketslist[i]);
                        }
                        else
                        {
                            // Closes the group that is ending before the next one starts, so
                            // AddTickets always gets a group that is already complete.
                            AddTickets(accumulatorOrig);
                            accumulatorOrig++;
                            usertickets.Add(new EventPurchasedTicketsModel
                            {
                                EventName = usersticketslist[i].EventName,
                                EventDate = usersticketslist[i].EventDate,
                                Tickets = new List<UserTicketsModel>()
                            });

                            usertickets[accumulatorOrig].Tickets.Add(usersticketslist[i]);
                        }

                    }
                    // The last group never hits the else branch, so it is closed here.
                    AddTickets(accumulatorOrig);
                    TicketsList.ItemsSource = usertickets;

                }
            }

            catch(Exception ex)
            {
                Debugger(ex.Message);
            }
        }

        /// <summary>
        /// Finishes group o. With more than one entry it appends a summary row, trims EventDate and
        /// builds the per-sector count labels in ZoneLbls.
        /// </summary>
        void AddTickets(int o)
        {
            totalTicket = new UserTicketsModel();          
            // A group with a single ticket gets no summary row.
            if(usertickets[o].Tickets.Count > 1)
            {
                totalTicket.TicketCounter = "Totale accessi: " + usertickets[o].Tickets.Count;
                usertickets[o].Tickets.Add(totalTicket);
            }

            foreach(UserTicketsModel tkt in usertickets[o].Tickets)
            {
                // Drops the last three characters of each date. A date shorter than three
                // characters throws here.
                tkt.EventDate = tkt.EventDate.Remove(tkt.EventDate.Length - 3);
            }

            foreach(UserTicketsModel tkt1 in usertickets[o].Tickets)
            {
                Label l = new Label();
                foreach (TicketModel t in tkt1.Tickets)
                {
                    try
                    {

                        // Each label reads "Sector:    N". The count must stay the last
                        // whitespace-separated token, because it is read back with Split and
                        // int.Parse.
                        if (ZoneLbls.Count < 1)
                        {
                            l.Text = t.Sector + ":    " + tkt1.TicketCounter;
                            ZoneLbls.Add(l);
                        }
                        else
                        {
                            // Only the most recent label is checked, so a sector merges only with
                            // the sector just before it. Contains also matches when one sector
                            // name is inside another.
                            if (ZoneLbls[ZoneLbls.Count - 1].Text.Contains(t.Sector))
                            {
                                string[] splitted = ZoneLbls[ZoneLbls.Count - 1].Text.Split();
                                ZoneLbls[ZoneLbls.Count - 1].Text = t.Sector + ":    " + (int.Parse(splitted[splitted.Length - 1]) + 1);
                            }
                            else
                            {
                                l.Text = t.Sector + ":    " + tkt1.TicketCounter;
                                ZoneLbls.Add(l);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Debugger(ex.Message);
                    }
                }

                // ZoneLbls is cleared only once per load, so this sum also counts labels left by
                // earlier groups. For example, labels "A:    2" and "B:    1" give "Totale
                // accessi: 3".
                if (usertickets[o].Tickets.Count > 1)
                {
                    int ticketsTotFound = 0;
                    foreach (Label lbl in ZoneLbls)
                    {
                        string[] splitted = lbl.Text.Split();
                        ticketsTotFound += int.Parse(splitted[splitted.Length - 1]);
                    }

                    totalTicket.TicketCounter = "Totale accessi: " + ticketsTotFound;
                    // Overwrites the summary row appended above, so it stays the last item of the
                    // group.
                    usertickets[o].Tickets[usertickets[o].Tickets.Count - 1] = totalTicket;
                }
            }

            // Second pass over the same tickets. It stores "Sector:    1" on the entry and keeps
            // adding to the same ZoneLbls list.
            foreach(UserTicketsModel tkt2 in usertickets[o].Tickets)
            {
                foreach (TicketModel t in tkt2.Tickets)
                {
                    if (ZoneLbls.Count < 1)
                    {
                        tkt2.Sector = t.Sector + ":    1";
                        ZoneLbls.Add(new Label {Text = tkt2.Sector});
                    }
                    else
                    {
                        if (ZoneLbls[ZoneLbls.Count - 1].Text.Contains(t.Sector))
                        {
                            string[] splitted = ZoneLbls[ZoneLbls.Count - 1].Text.Split();
                            ZoneLbls[ZoneLbls.Count - 1].Text = t.Sector + ":    " + (int.Parse(splitted[splitted.Length - 1]) + 1);
                        }
                        else
                        {
                            tkt2.Sector = t.Sector + ":    1";
                            ZoneLbls.Add(new Label {Text = tkt2.Sector});                            
                        }
                    }                    
                }

            }

            if (usertickets[o].Tickets.Count > 1)
            {
                int ticketsTotFound = 0;
                foreach (Label lbl in ZoneLbls)
                {
                    string[] splitted = lbl.Text.Split();
                    ticketsTotFound += int.Parse(splitted[splitted.Length - 1]);
                }

                // The summary total goes into Sector here, and into TicketCounter in the first
                // pass.
                totalTicket.Sector = "Totale accessi: " + ticketsTotFound;
                usertickets[o].Tickets[usertickets[o].Tickets.Count - 1] = totalTicket;
            }
        }

        async void TicketsList_ItemTapped(object sender, Xamarin.Forms.ItemTappedEventArgs e)
        {
            Event selEvent = new Event();
            int tickets;
            showLoading = new PopUps.BsUpdateInfo(loadingAnim, "Elaborazione biglietto...", "");
            await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(showLoading);
            try
            {
                // While App.Test is 0, a tap sends the user to login and sets the flag to 1. The
                // next tap opens the details.
                if (App.Test != 0)
                {
                    if (e.Item == null)
                        return;

                    EventPurchasedTicketsModel eptmodel = (EventPurchasedTicketsModel)e.Item;
                    UserTicketsModel utmodel = (UserTicketsModel)e.Item;
                    selectedTicket = (UserTicketsModel)e.Item;
                    BsEvent r = await HttpHelper.FetchGetAsync<BsEvent>($"{Constants.API_URL}/GetEvent?Id=" + utmodel.EventId + "", Constants.API_TOKEN);
                    if (r?.Success == true)
                    {
                        var list = r.Data;
                        // If no event matches, selEvent stays a new, empty Event.
                        foreach (Event item in list)
                        {
                            if (item.EventId == utmodel.EventId)
                            {
                                selEvent = item;  
                            }
                        }
                    }
                    if (utmodel.TicketId == null)
                    {
                        //TICKETS COUNT
                        if(utmodel.Tickets != null)
                        {
                            tickets = utmodel.Tickets.Count;
                        }
                        else
                        {
                            // Entries without a Tickets list fall back to the number of sector
                            // labels built for the whole page.
                            tickets = ZoneLbls.Count;
                        }

                    }
                    else
                    {
                        BsSectors sr = await HttpHelper.FetchPostAsync<BsSectors>(new HttpContent(new { eventId = utmodel.EventId }, App.token), $"{Constants.API_URL}/FetchSector");
                        //TICKETS COUNT
                        if(utmodel.Tickets != null)
                        {
                            tickets = utmodel.Tickets.Count;
                        }
                        else
                        {
                            tickets = ZoneLbls.Count;
                        }
                    }

                    // The detail page reads these four keys by name. Renaming a key here means
                    // renaming it there too.
                    await Shell.Current.GoToAsync("UserTicketDetailsPage", true, new Dictionary<string, object>
                        {
                            {"EventUsrTickets", eptmodel},
                            {"UserTickets", utmodel},
                            {"PurchasedEvent", selEvent},
                            { "TicketCount", tickets}
                        });

                }
                else
                {
                    App.Test = 1;
                    await Shell.Current.GoToAsync("LoginPage", true);

                }
            }
            catch (Exception ex)
            {
                Debugger(ex.Message);
            }

            // Removes the loading popup pushed at the top, on both the success path and the error
            // path.
            await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAsync();
        }

        async void btnSearch_Clicked(object sender, EventArgs e)
        {
            // Dims and disables the list while the request runs, so taps cannot open items that
            // are about to be replaced.
            TicketsList.IsEnabled = false;
            TicketsList.Opacity = 0.4;
            aiLoader.IsVisible = true;
            // The card number is sent exactly as typed. Empty text is not checked here.
            BsTickets bs = await HttpHelper.FetchPostAsync<BsTickets>(new HttpContent(new { cardId = entryTicket.Text }, App.token), $"{Constants.API_URL}/FetchUserTickets");

            if(bs?.Success == true)
            {
                // Replaces the grouped list with the flat server result. Groups and totals come
                // back only on the next OnAppearing.
                usersticketslist.Clear();
                foreach (UserTicketsModel item in bs.Data)
                {
                    usersticketslist.Add(item);
                }

                TicketsList.ItemsSource = usersticketslist;
                if(usersticketslist.Count < 1)
                {
                    NoRecords.IsVisible = true;
                    await DisplayAlert("Errore", "Il biglietto non appartiene all'utente corrente.", "Ok");
                }
                else
                {
                    NoRecords.IsVisible = false;
                    await DisplayAlert("Biglietto", "Biglietto trovato e aggiunto alla lista.", "Ok");
                }
            }
            else
            {
                NoRecords.IsVisible = true;
                // The server message is shown as given and may be null.
                await DisplayAlert("Errore", bs?.Message, "Ok");
            }
            TicketsList.IsEnabled = true;
            TicketsList.Opacity = 1;
            aiLoader.IsVisible = false;

        }

        void InitializeComponent()
        {
            var primaryColor = (Color)Application.Current.Resources["PrimaryColor"];
            var boldFont = (string)Application.Current.Resources["HKBold"];

            var iosLogo = new Image
            {
                Source = "logo_topbar.png",
                Margin = new Thickness(-48, 5, 0, 5)
            };
            var iosTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            iosTap.Tapped += CloseView_Tapped;
            iosLogo.GestureRecognizers.Add(iosTap);

            var androidLogo = new Image
            {
                Source = "logo_topbar.png",
                Margin = new Thickness(-73, 5, 0, 5)
            };
            var androidTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            androidTap.Tapped += CloseView_Tapped;
            androidLogo.GestureRecognizers.Add(androidTap);

            var titleView = new OnPlatform<View>
            {
                iOS = iosLogo,
                Android = androidLogo
            };
            NavigationPage.SetTitleView(this, titleView);

            Title = new CustomLabelFontSize
            {
                TextColor = Color.White,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalTextAlignment = TextAlignment.Start,
                FontFamily = boldFont,
                FontSize = 35,
                Text = "Verifica abbonamento"
            };

            entryTicket = new Entry
            {
                FontFamily = boldFont,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                TextColor = primaryColor,
                BackgroundColor = Color.FromHex("#EEEEEE"),
                FontSize = 23
            };

            btnSearch = new CustomButtonFontSize
            {
                Text = "Cerca",
                BackgroundColor = Color.White,
                CornerRadius = 22,
                BorderWidth = 0,
                BorderColor = Color.White,
                WidthRequest = 85,
                TextColor = primaryColor,
                FontFamily = boldFont,
                FontSize = 16,
                Margin = new Thickness(10, 0, 0, 0),
                HorizontalOptions = LayoutOptions.End
            };
            btnSearch.Clicked += btnSearch_Clicked;

            Subtitle = new CustomLabelFontSize
            {
                Text = "LISTA",
                FontFamily = boldFont,
                Padding = new Thickness(0, 0, 0, 10),
                FontSize = 15,
                TextColor = Color.White,
                Opacity = 0.4
            };

            TicketsList = new ListView
            {
                SeparatorColor = Color.FromHex("#E3E3E3"),
                HasUnevenRows = true,
                SelectionMode = ListViewSelectionMode.None,
                BackgroundColor = primaryColor,
                VerticalScrollBarVisibility = ScrollBarVisibility.Never
            };
            TicketsList.ItemTapped += TicketsList_ItemTapped;

            aiLoader = new ActivityIndicator
            {
                IsRunning = true,
                Color = Color.White,
                TranslationX = -25,
                TranslationY = -25,
                IsVisible = false
            };

            NoRecords = new CustomLabelFontSize
            {
                TextColor = Color.White,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                FontFamily = boldFont,
                FontSize = 16,
                IsVisible = false,
                Text = "Nessun abbonamento in lista",
                TranslationY = 10
            };

            var listLayout = new RelativeLayout();
            listLayout.Children.Add(TicketsList,
                widthConstraint: Constraint.RelativeToParent(parent => parent.Width),
                heightConstraint: Constraint.RelativeToParent(parent => parent.Height));
            listLayout.Children.Add(aiLoader,
                Constraint.RelativeToParent(parent => parent.Width * 0.5),
                Constraint.RelativeToParent(parent => parent.Height * 0.5));
            listLayout.Children.Add(NoRecords,
                Constraint.RelativeToParent(parent => 0),
                Constraint.RelativeToParent(parent => 0));

            var listContainer = new StackLayout
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                Children = { listLayout }
            };

            var listSection = new StackLayout
            {
                Spacing = 0,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Children =
                {
                    Subtitle,
                    new BoxView
                    {
                        HeightRequest = 1,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        BackgroundColor = Color.White
                    },
                    listContainer
                }
            };

            var header = new StackLayout
            {
                VerticalOptions = LayoutOptions.Fill,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = primaryColor,
                Padding = new Thickness(0, 20, 0, 0),
                Orientation = StackOrientation.Vertical,
                Children = { Title }
            };

            var searchBar = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HeightRequest = 44,
                Padding = new Thickness(0, 20, 0, 20),
                Children = { entryTicket, btnSearch }
            };

            var mainLayout = new StackLayout
            {
                Spacing = 0,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(0, -19, 0, -19),
                Children = { header, searchBar, listSection }
            };

            Content = new Xamarin.Forms.PancakeView.PancakeView
            {
                CornerRadius = new CornerRadius(26, 26, 0, 0),
                Padding = new Thickness(26),
                BackgroundColor = primaryColor,
                Content = mainLayout
            };
        }
        
    }
}
