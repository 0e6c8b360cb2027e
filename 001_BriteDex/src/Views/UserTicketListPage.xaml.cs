/*
 * Shows a page where the user enters a subscription number, checks it with the server, and keeps a
 * list of the tickets found, with each ticket shown as a cell that can be tapped to remove it. The
 * constructor builds the controls in code, then sets their texts from configurable labels, and
 * OnAppearing fills the list once from the shared Globals.Tickets. Adding or removing a ticket
 * changes Globals.Tickets, saves it as JSON under the "UserTickets" application property, and
 * rebuilds the cells through LoadData. This keeps the stored list, the shared list and the
 * displayed list in step. Tapping the logo sends two MessagingCenter messages rather than
 * navigating itself.
 */
using BriteDex.Classes;
using BriteDex.Controls;
using BriteDex.Models;
using Nancy.Json;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BriteDex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UserTicketListPage : ContentPage
    {
        /// <summary>
        /// Lets OnAppearing fill the list only on the first appearance. After that, the list
        /// changes only through LoadData calls from the add and remove handlers.
        /// </summary>
        bool isFirstTime = true;
        /// <summary>
        /// Each label field holds the entry whose Key matches, as looked up in the constructor. A
        /// null field means no such entry exists, and every use then falls back to the Italian text
        /// written beside it.
        /// </summary>
        Labels TitleTicketLabel;
        Labels SubtitleTicketLabel;
        Labels CercaTicketLabel;
        Labels CodiceTicketLabel;
        Labels StatoTicketLabel;
        Labels TransitiTicketLabel;
        Labels TipoTicketLabel;
        Labels ViabilitaTicketLabel;
        Labels NumeroTicketNonCorrettoLabel;
        Labels NumeroTicketNonTrovatoLabel;
        Labels NumeroTicketGiaListaLabel;
        Labels NumeroTicketEliminareLabel;
        Labels AttenzioneLabel;
        Labels NoConnessioneLabel;
        Labels AnnullaLabel;

        /// <summary>
        /// Serves directly as the ListView's ItemsSource. LoadData replaces it with a fresh list
        /// when asked to clear, then reassigns ItemsSource.
        /// </summary>
        List<TicketCell> ticketCellList = new List<TicketCell>();
        /// <summary>
        /// Turns Globals.Tickets into the JSON string stored under "UserTickets" after every add or
        /// remove.
        /// </summary>
        JavaScriptSerializer js = new JavaScriptSerializer();

        /// <summary>
        /// The new modifier hides the page's own string Title property, so inside this class Title
        /// refers to this label control.
        /// </summary>
        new CustomLabelFontSize Title;
        /// <summary>
        /// These controls are created in InitializeComponent, so they are null until it has run.
        /// </summary>
        Entry entryTicket;
        CustomButtonFontSize btnSearch;
        CustomLabelFontSize Subtitle;
        ListView TicketsList;
        ActivityIndicator aiLoader;
        CustomLabelFontSize NoRecords;

        public UserTicketListPage()
        {
            // Must come first, because the three Text assignments below use controls that
            // InitializeComponent creates.
            InitializeComponent();

            //LABELS
            if (Globals.Settings.labels != null && Globals.Settings.labels.Count > 0)
            {
                // Each lookup runs once here. Labels added to Globals.Settings after construction
                // are not seen by this page.
                TitleTicketLabel = Globals.Settings.labels.Find(l => l.Key == "TitleTicket");
                SubtitleTicketLabel = Globals.Settings.labels.Find(l => l.Key == "SubtitleTicket");
                CercaTicketLabel = Globals.Settings.labels.Find(l => l.Key == "CercaTicket");
                CodiceTicketLabel = Globals.Settings.labels.Find(l => l.Key == "CodiceTicket");
                StatoTicketLabel = Globals.Settings.labels.Find(l => l.Key == "StatoTicket");
                TransitiTicketLabel = Globals.Settings.labels.Find(l => l.Key == "TransitiTicket");
                TipoTicketLabel = Globals.Settings.labels.Find(l => l.Key == "TipoTicket");
                ViabilitaTicketLabel = Globals.Settings.labels.Find(l => l.Key == "ViabilitaTicket");
                NumeroTicketNonCorrettoLabel = Globals.Settings.labels.Find(l => l.Key == "NumeroTicketNonCorretto");
                NumeroTicketNonTrovatoLabel = Globals.Settings.labels.Find(l => l.Key == "NumeroTicketNonTrovato");
                NumeroTicketGiaListaLabel = Globals.Settings.labels.Find(l => l.Key == "NumeroTicketGiaLista");
                NumeroTicketEliminareLabel = Globals.Settings.labels.Find(l => l.Key == "NumeroTicketEliminare");
                AttenzioneLabel = Globals.Settings.labels.Find(l => l.Key == "Attenzione");
                NoConnessioneLabel = Globals.Settings.labels.Find(l => l.Key == "NoConnessione");
                AnnullaLabel = Globals.Settings.labels.Find(l => l.Key == "Annulla");
            }

            // Without a matching label, the texts set in InitializeComponent are written again
            // with the same defaults.
            Title.Text = TitleTicketLabel != null ? TitleTicketLabel.Value : "Verifica abbonamento";
            btnSearch.Text = CercaTicketLabel != null ? CercaTicketLabel.Value : "Cerca";
            Subtitle.Text = SubtitleTicketLabel != null ? SubtitleTicketLabel.Value : "LISTA";
        }

        protected override void OnAppearing()
        {

            base.OnAppearing();

            //first time, load cell
            if (isFirstTime)
            {
                // LoadData is skipped when there are no tickets, so the block below must set the
                // empty-state view itself. With tickets, LoadData has already set it, and this
                // block sets the same values again.
                if (Globals.Tickets != null && Globals.Tickets.Count > 0)
                    LoadData(Globals.Tickets, false);

                // Cleared after the first load so that returning to the page does not append the
                // same tickets to ticketCellList a second time.
                isFirstTime = false;

                //message when no data
                if (ticketCellList != null && ticketCellList.Count > 0)
                {
                    NoRecords.IsVisible = false;
                    TicketsList.Opacity = 1;
                }
                else
                {
                    NoRecords.IsVisible = true;
                    TicketsList.Opacity = 0;
                }
            }
        }

        //Load data in cells
        void LoadData(List<Ticket> tickets, bool clear)
        {
            // With clear false, as on first load, new cells are appended to whatever
            // ticketCellList already holds.
            if (clear)
            {
                ticketCellList.Clear();
                ticketCellList = new List<TicketCell>();
            }

            foreach (var t in tickets)
            {
                TicketCell ticketCell = MapTicketCellObj(t);
                ticketCellList.Add(ticketCell);
            }

            // Reverses the cells, not Globals.Tickets, so the most recently added ticket shows
            // first. For example, tickets [A, B, C] produce cells [C, B, A].
            ticketCellList.Reverse();

            // Assigning the reversed list makes the ListView redraw, since a List raises no change
            // notifications of its own.
            TicketsList.ItemsSource = ticketCellList;

            //message when no data
            if (ticketCellList != null && ticketCellList.Count > 0)
            {
                NoRecords.IsVisible = false;
                TicketsList.Opacity = 1;
            }
            else
            {
                NoRecords.IsVisible = true;
                TicketsList.Opacity = 0;
            }
        }

        //button: check ticket
        async void btnSearch_Clicked(System.Object sender, System.EventArgs e)
        {
            // Disabling the button and showing the loader blocks a second tap while the server
            // call is awaited.
            btnSearch.IsEnabled = false;
            aiLoader.IsVisible = true;

            // Empty text skips every check and goes straight to resetting the controls at the end.
            if (!string.IsNullOrEmpty(entryTicket.Text))
            {
                long abbNumber = 0;

                try
                {
                    // TryParse leaves 0 on failure. So "abc", "-5" and "0" all reach the "not
                    // correct" alert through the check below, while "0123" becomes 123.
                    long.TryParse(entryTicket.Text, out abbNumber);
                }
                catch
                {

                }

                if (abbNumber > 0)
                {
                    // The connection is checked before the duplicate test, so a duplicate number
                    // entered while offline gets the no-connection alert.
                    if (BriteDex.Classes.Utils.AppIsOnline())
                    {
                        var addCheckTicket = true;

                        //check if already exist in list
                        if(Globals.Tickets != null && Globals.Tickets.Count > 0)
                        {
                            // Scans every ticket with no early exit. Any match with the same
                            // Abbonamento marks the number as already listed and skips the server
                            // call.
                            foreach(var t in Globals.Tickets)
                            {
                                if(t.Abbonamento == abbNumber)
                                {
                                    addCheckTicket = false;
                                }
                            }
                        }

                        if (addCheckTicket)
                        {
                            var ticketRequest = new CheckTicket
                            {
                                Ticket = abbNumber
                            };

                            // Sends the current culture name, such as "it-IT", with the request. A
                            // null result is treated as "not found".
                            var t = await ApiCalls.TicketAsync(ticketRequest, System.Globalization.CultureInfo.CurrentCulture.Name);

                            //if exist, add to list
                            if (t != null)
                            {
                                // Globals.Tickets is changed first and then saved, so the stored
                                // JSON and the in-memory list hold the same tickets.
                                Globals.Tickets.Add(t);

                                //save list
                                var newTickets = js.Serialize(Globals.Tickets);
                                Application.Current.Properties["UserTickets"] = newTickets;
                                // Writes the properties dictionary to storage now, so the list
                                // survives an app restart.
                                await Application.Current.SavePropertiesAsync();

                                // Rebuilds the cells from scratch so the new ticket appears first
                                // after the reversal.
                                LoadData(Globals.Tickets, true);
                            }
                            else
                            {
                                //alert, ticket not find
                                await DisplayAlert(AttenzioneLabel != null ? AttenzioneLabel.Value : "Attenzione",
                                                    NumeroTicketNonTrovatoLabel != null ? NumeroTicketNonTrovatoLabel.Value : "Il numero dell'abbonamento inserito non è stato trovato.",
                                                    "Ok");
                            }
                        }
                        else
                        {
                            await DisplayAlert(AttenzioneLabel != null ? AttenzioneLabel.Value : "Attenzione",
                                                NumeroTicketGiaListaLabel != null ? NumeroTicketGiaListaLabel.Value : "Il numero dell'abbonamento inserito è già presente in lista.",
                                                "Ok");
                        }
                    }
                    else
                    {
                        //alert, no internet connection
                        await DisplayAlert(AttenzioneLabel != null ? AttenzioneLabel.Value : "Attenzione",
                                            NoConnessioneLabel != null ? NoConnessioneLabel.Value : "Il dispositivo non è connesso ad internet. La richiesta non può essere inoltrata.",
                                            "Ok");

                    }
                }
                else
                {
                    //alert, ticket number not correct
                    await DisplayAlert(AttenzioneLabel != null ? AttenzioneLabel.Value : "Attenzione",
                                        NumeroTicketNonCorrettoLabel != null ? NumeroTicketNonCorrettoLabel.Value : "Il numero dell'abbonamento inserito non è corretto.",
                                        "Ok");
                }
            }

            // Runs after whichever branch was taken, once its alert or save has been awaited. It
            // clears the entry and undoes the busy state set at the top.
            entryTicket.Text = "";
            btnSearch.IsEnabled = true;
            aiLoader.IsVisible = false;
        }

        //remove ticket from list
        async void TicketsList_ItemTapped(System.Object sender, Xamarin.Forms.ItemTappedEventArgs e)
        {
            //alert, sure remove?
            bool res = await DisplayAlert(AttenzioneLabel != null ? AttenzioneLabel.Value : "Attenzione",
                                NumeroTicketEliminareLabel != null ? NumeroTicketEliminareLabel.Value : "Vuoi eliminare l'abbonamento dalla lista?",
                                "Ok",
                                AnnullaLabel != null ? AnnullaLabel.Value : "Annulla");

            // DisplayAlert returns true only for the "Ok" (accept) button. "Annulla" leaves the
            // list unchanged.
            if (res)
            {
                var item = (TicketCell)e.Item;

                if (Globals.Tickets != null && Globals.Tickets.Count > 0)
                {
                    long abbNumber = 0;

                    try
                    {
                        // The cell holds the number as text produced by ToString in
                        // MapTicketCellObj, so parsing it gives back the same long value.
                        long.TryParse(item.Abbonamento, out abbNumber);
                    }
                    catch
                    {

                    }

                    if (abbNumber > 0)
                    {
                        // Find returns the first ticket with that number. The add handler refuses
                        // duplicates, so this is the only one.
                        var ticketToRemove = Globals.Tickets.Find(x => x.Abbonamento == abbNumber);

                        if (ticketToRemove != null)
                        {
                            // newList is the same object as Globals.Tickets, so Remove changes the
                            // shared list directly, and the assignment stores the same reference.
                            var newList = Globals.Tickets;
                            newList.Remove(ticketToRemove);
                            Globals.Tickets = newList;

                            // Saves and reloads in the same order as the add handler, so storage
                            // and display match the shortened list.
                            var newTickets = js.Serialize(Globals.Tickets);
                            Application.Current.Properties["UserTickets"] = newTickets;
                            await Application.Current.SavePropertiesAsync();

                            LoadData(Globals.Tickets, true);
                        }
                    }
                }
            }

        }

        //close view
        async void CloseView_Tapped(System.Object sender, System.EventArgs e)
        {
            // Both messages use the App instance as sender and an empty payload, and go out in
            // this order. Any reloading or navigation is left to their subscribers.
            MessagingCenter.Send<App, string>((Application.Current as App), "ReloadViews", "");
            MessagingCenter.Send<App, string>((Application.Current as App), "GoToMainPage", "");
        }

        //cell mapping
        TicketCell MapTicketCellObj(Ticket t)
        {
            // Pairs each value with a caption built from its label plus a colon; for example, a
            // label value "Stato" becomes "Stato:". Dates use dd/MM/yyyy, where "/" is replaced by
            // the current culture's date separator, and the two dates are joined by " - ".
            return new TicketCell
            {
                Abbonamento = t.Abbonamento.ToString(),
                AbbonamentoString = (CodiceTicketLabel != null ? CodiceTicketLabel.Value + ":" : "Codice:"),
                Status = t.Status,
                StatusString = (StatoTicketLabel != null ? StatoTicketLabel.Value + ":" : "Stato:"),
                TransitiDisponibili = t.TransitiDisponibili.ToString(),
                TransitiDisponibiliString = (TransitiTicketLabel != null ? TransitiTicketLabel.Value + ":" : "Transiti disponibili:"),
                Tipo = t.TipoTitolo,
                TipoString = (TipoTicketLabel != null ? TipoTicketLabel.Value + ":" : "Tipo:"),
                Validita = t.ValidoDal.ToString("dd/MM/yyyy") + " - " + t.ValidoAl.ToString("dd/MM/yyyy"),
                ValiditaString = (ViabilitaTicketLabel != null ? ViabilitaTicketLabel.Value + ":" : "Validità:")
            };
        }

        /// <summary>
        /// Display-only model for one ListView row, with every field already a string. The property
        /// names are the binding paths used in CreateTicketItemTemplate, so renaming one means
        /// changing the matching string there too.
        /// </summary>
        public class TicketCell
        {
            public string Abbonamento { get; set; }
            public string AbbonamentoString { get; set; }

            public string Status { get; set; }
            public string StatusString { get; set; }

            public string TransitiDisponibili { get; set; }
            public string TransitiDisponibiliString { get; set; }

            public string Tipo { get; set; }
            public string TipoString { get; set; }

            public string Validita { get; set; }
            public string ValiditaString { get; set; }
        }

        /// <summary>
        /// Builds the row layout: five equal rows of caption and value in a star-width column, and
        /// a fixed 50-unit column for an icon. The template's factory runs once per cell the
        /// ListView creates, so each row gets its own controls.
        /// </summary>
        private DataTemplate CreateTicketItemTemplate()
        {
            return new DataTemplate(() =>
            {
                var grid = new Grid
                {
                    ColumnSpacing = 0,
                    RowSpacing = 0,
                    Padding = new Thickness(0, 0, 0, 12.5)
                };
                // One row for each of the five captioned TicketCell fields added below.
                for (int row = 0; row < 5; row++)
                    grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(50) });

                AddTicketRow(grid, 0, "AbbonamentoString", "Abbonamento");
                AddTicketRow(grid, 1, "StatusString", "Status");
                AddTicketRow(grid, 2, "TransitiDisponibiliString", "TransitiDisponibili");
                AddTicketRow(grid, 3, "TipoString", "Tipo");
                AddTicketRow(grid, 4, "ValiditaString", "Validita");

                // InputTransparent lets a tap on the icon pass through to the cell, so it still
                // raises ItemTapped and starts removal.
                var iconButton = new CustomButtonFontSize
                {
                    InputTransparent = true,
                    Text = "\uE809",
                    FontFamily = FindResource<string>("IconFont"),
                    FontSize = 10,
                    WidthRequest = 44,
                    HeightRequest = 44,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center,
                    Margin = new Thickness(0, 0, 0, 10),
                    CornerRadius = 22,
                    BackgroundColor = FindResource<Color>("DarkPrimary"),
                    TextColor = Color.White
                };
                // Spanning all five rows centres the icon vertically against the whole ticket in
                // the narrow second column.
                Grid.SetRowSpan(iconButton, 5);
                Grid.SetColumn(iconButton, 1);
                grid.Children.Add(iconButton);

                return new ViewCell { View = grid };
            });
        }

        /// <summary>
        /// Adds one horizontal caption-and-value pair to the given grid row in column 0. Both
        /// labels are bound by path to the cell's TicketCell object.
        /// </summary>
        private void AddTicketRow(Grid grid, int row, string captionPath, string valuePath)
        {
            var rowLayout = new StackLayout
            {
                Margin = new Thickness(0, 10, 0, 0),
                HeightRequest = 20,
                Orientation = StackOrientation.Horizontal
            };
            // Only column 0 is used, which keeps column 1 free for the icon.
            Grid.SetRow(rowLayout, row);
            Grid.SetColumn(rowLayout, 0);

            // The caption is smaller, dimmed to 0.4 opacity, and bottom-aligned so it lines up
            // with the 15-point value beside it.
            var caption = new CustomLabelFontSize
            {
                FontFamily = FindResource<string>("HKBold"),
                FontSize = 13,
                TextColor = Color.White,
                Opacity = 0.4,
                VerticalTextAlignment = TextAlignment.End
            };
            caption.SetBinding(Label.TextProperty, captionPath);
            rowLayout.Children.Add(caption);

            var value = new CustomLabelFontSize
            {
                FontFamily = FindResource<string>("HKBold"),
                FontSize = 15,
                TextColor = Color.White
            };
            value.SetBinding(Label.TextProperty, valuePath);
            rowLayout.Children.Add(value);

            grid.Children.Add(rowLayout);
        }

        /// <summary>
        /// Looks in the page's own Resources first and falls back to the application resources.
        /// This serves the keys "IconFont", "DarkPrimary" and "HKBold" used by the row template.
        /// </summary>
        private T FindResource<T>(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var resource))
                return (T)resource;
            // The application dictionary indexer throws for an unknown key; an OnPlatform value
            // (the fonts) is read for this platform, and any other cast throws if it is not a T.
            var value = Application.Current.Resources[key];
            return value is OnPlatform<T> onPlatform ? (T)onPlatform : (T)value;
        }

        /// <summary>
        /// Builds the whole page in code and wires its events: the logo tap to CloseView_Tapped,
        /// the search button and the list tap. It reads "PrimaryColor" and "HKBold" straight from
        /// the application resources. It stacks a header, a search bar and a list section inside a
        /// panel with rounded top corners. The list, loader and empty-state label share a
        /// RelativeLayout, so the label and the centred loader overlay the list rather than pushing
        /// it down.
        /// </summary>
        void InitializeComponent()
        {
            var primaryColor = (Color)Application.Current.Resources["PrimaryColor"];
            string boldFont = (OnPlatform<string>)Application.Current.Resources["HKBold"];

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
            TicketsList.ItemTemplate = CreateTicketItemTemplate();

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
