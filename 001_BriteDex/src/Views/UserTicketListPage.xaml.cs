using BriteDex.Classes;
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
        bool isFirstTime = true;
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

        List<TicketCell> ticketCellList = new List<TicketCell>();
        JavaScriptSerializer js = new JavaScriptSerializer();

        public UserTicketListPage()
        {
            InitializeComponent();

            //LABELS
            if (Globals.Settings.labels != null && Globals.Settings.labels.Count > 0)
            {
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

            // Each text falls back to Italian when its label key is missing or no labels were
            // loaded.
            Title.Text = TitleTicketLabel != null ? TitleTicketLabel.Value : "Verifica abbonamento";
            btnSearch.Text = CercaTicketLabel != null ? CercaTicketLabel.Value : "Cerca";
            Subtitle.Text = SubtitleTicketLabel != null ? SubtitleTicketLabel.Value : "LISTA";
        }

        protected override void OnAppearing()
        {

            base.OnAppearing();

            //first time, load cell
            if (isFirstTime == true)
            {
                if (Globals.Tickets != null && Globals.Tickets.Count > 0)
                    LoadData(Globals.Tickets, false);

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
            if (clear)
            {
                ticketCellList.Clear();
                // A new list instance means ItemsSource is handed a different reference from the
                // one it already holds, not the same object that was just emptied.
                ticketCellList = new List<TicketCell>();
            }

            foreach (var t in tickets)
            {
                TicketCell ticketCell = MapTicketCellObj(t);
                ticketCellList.Add(ticketCell);
            }

            // Passes are appended to Globals.Tickets in the order they were added. Reversing shows
            // the most recently added pass at the top.
            ticketCellList.Reverse();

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
            // The button stays disabled while the lookup is awaited, so a second tap cannot send
            // another request or add the same pass twice.
            btnSearch.IsEnabled = false;
            aiLoader.IsVisible = true;

            if (!string.IsNullOrEmpty(entryTicket.Text))
            {
                long abbNumber = 0;

                try
                {
                    // TryParse leaves abbNumber at 0 when the text is not a number or is too large
                    // for a long. Such input, and zero or negative numbers, all fail the "> 0"
                    // check below and get the "not correct" alert.
                    long.TryParse(entryTicket.Text, out abbNumber);
                }
                catch
                {

                }

                if (abbNumber > 0)
                {
                    if (BriteDex.Classes.Utils.AppIsOnline())
                    {
                        var addCheckTicket = true;

                        //check if already exist in list
                        if(Globals.Tickets != null && Globals.Tickets.Count > 0)
                        {
                            foreach(var t in Globals.Tickets)
                            {
                                // Duplicates are matched on the pass number only. The loop does
                                // not stop at the first match, but the result is the same.
                                if(t.Abbonamento == abbNumber)
                                {
                                    addCheckTicket = false;
                                }
                            }
                        }

                        if (addCheckTicket)
                        {
                            var obj = new CheckTicket
                            {
                                Ticket = abbNumber
                            };

                            // The current culture name, such as "it-IT", is sent with the request.
                            var t = await ApiCalls.TicketAsync(obj, System.Globalization.CultureInfo.CurrentCulture.Name);

                            //if exist, add to list
                            if (t != null)
                            {
                                // The pass is added to the shared list before saving, so the
                                // stored JSON and the list on screen both include it.
                                Globals.Tickets.Add(t);

                                //save list
                                var newTickets = js.Serialize(Globals.Tickets);
                                // The whole list is stored as one JSON string under "UserTickets".
                                // Adding and removing both overwrite that same key.
                                Application.Current.Properties["UserTickets"] = newTickets;
                                // Setting Application.Current.Properties alone does not write to
                                // storage. SavePropertiesAsync persists it now rather than at the
                                // app's next lifecycle save.
                                await Application.Current.SavePropertiesAsync();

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

            // This runs on every path, including an empty entry. The field is cleared and the
            // button re-enabled even when nothing was searched.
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

            if (res == true)
            {
                // Cells hold the pass number as text, so it is parsed back into a long to find the
                // matching Ticket.
                var item = (TicketCell)e.Item;

                if (Globals.Tickets != null && Globals.Tickets.Count > 0)
                {
                    long abbNumber = 0;

                    try
                    {
                        // Abbonamento was produced by long.ToString in MapTicketCellObj, so for a
                        // mapped cell this parse gets back the original number.
                        long.TryParse(item.Abbonamento, out abbNumber);
                    }
                    catch
                    {

                    }

                    if (abbNumber > 0)
                    {
                        // Find returns the first pass with this number. The add path refuses
                        // duplicates, so there is at most one to remove.
                        var ticketToRemove = Globals.Tickets.Find(x => x.Abbonamento == abbNumber);

                        if (ticketToRemove != null)
                        {
                            // newList is the same object as Globals.Tickets, not a copy. Remove
                            // changes the shared list directly, and the assignment on the next
                            // line keeps the same reference.
                            var newList = Globals.Tickets;
                            newList.Remove(ticketToRemove);
                            Globals.Tickets = newList;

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
            // ReloadViews is sent before GoToMainPage, so listeners refresh before the main page
            // is shown.
            MessagingCenter.Send<App, string>((Application.Current as App), "ReloadViews", "");
            MessagingCenter.Send<App, string>((Application.Current as App), "GoToMainPage", "");
        }

        //cell mapping
        TicketCell MapTicketCellObj(Ticket t)
        {
            // Caption labels get a trailing ":" added here, so the label values themselves carry
            // no colon.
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

    }
}
