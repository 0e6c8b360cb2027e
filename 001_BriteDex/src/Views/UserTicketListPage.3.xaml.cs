#pragma warning disable CS0168

using BriteDex.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BriteDex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UserTicketListPage : ContentPage
    {
        public UserTicketListPage()
        {
            // Loads the XAML layout; named elements are null until this runs.
            InitializeComponent();
        }

        /// <summary>
        /// One row of the pass list; each field comes as a pair, a value and a matching ...String
        /// text, so the page can show label and value side by side.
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
    }
}
