/*
 * Shows a popup explaining six traffic colour codes, one description label per colour. The
 * constructor builds the XAML layout, then looks up each colour's text by key in the shared
 * settings label list and falls back to built-in Italian text when no entry is found. The
 * lifecycle and animation overrides only forward to the base popup behaviour, and CloseClicked
 * dismisses the popup through the plugin's navigation service.
 */
using System;
using System.Threading.Tasks;

using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Animations;
using Rg.Plugins.Popup.Enums;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using BriteDex.Models;

namespace BriteDex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ReservationInfoPopup : PopupPage
    {
        /// <summary>
        /// Each field holds the settings entry for one colour, or stays null when the settings list
        /// is null or empty or has no entry with that key.
        /// </summary>
        Labels PrenotazionePopupVerdeLabel;
        Labels PrenotazionePopupGialloLabel;
        Labels PrenotazionePopupRossoLabel;
        Labels PrenotazionePopupNeroLabel;
        Labels PrenotazionePopupBiancoLabel;
        Labels PrenotazionePopupGrigioLabel;

        public ReservationInfoPopup()
        {
            // Must run before the description labels below are set, because the XAML-named
            // elements exist only after it runs.
            InitializeComponent();

            // Checking for null first avoids an exception on a missing list; when the check fails,
            // every field stays null and all six defaults are used.
            if (Globals.Settings.labels != null && Globals.Settings.labels.Count > 0)
            {
                // Find returns the first entry whose Key matches exactly, so a duplicate key
                // resolves to its earliest entry and an absent key gives null.
                PrenotazionePopupVerdeLabel = Globals.Settings.labels.Find(l => l.Key == "PrenotazionePopupVerde");
                PrenotazionePopupGialloLabel = Globals.Settings.labels.Find(l => l.Key == "PrenotazionePopupGiallo");
                PrenotazionePopupRossoLabel = Globals.Settings.labels.Find(l => l.Key == "PrenotazionePopupRosso");
                PrenotazionePopupNeroLabel = Globals.Settings.labels.Find(l => l.Key == "PrenotazionePopupNero");
                PrenotazionePopupBiancoLabel = Globals.Settings.labels.Find(l => l.Key == "PrenotazionePopupBianco");
                PrenotazionePopupGrigioLabel = Globals.Settings.labels.Find(l => l.Key == "PrenotazionePopupGrigio");
            }

            // Only a missing entry triggers the fallback: an entry found with a null or empty
            // Value is still shown as is, leaving that description blank.
            GreenDescription.Text = PrenotazionePopupVerdeLabel != null ? PrenotazionePopupVerdeLabel.Value : "Traffico fluido";
            YellowDescription.Text = PrenotazionePopupGialloLabel != null ? PrenotazionePopupGialloLabel.Value : "Traffico sostenuto\n(previsione di attesa superiore a 30’)";
            RedDescription.Text = PrenotazionePopupRossoLabel != null ? PrenotazionePopupRossoLabel.Value : "Traffico intenso\n(previsione di attesa superiore a 1h)";
            BlackDescription.Text = PrenotazionePopupNeroLabel != null ? PrenotazionePopupNeroLabel.Value : "Traffico intenso\n(previsione di attesa superiore a 2h)";
            WhiteDescription.Text = PrenotazionePopupBiancoLabel != null ? PrenotazionePopupBiancoLabel.Value : "Traforo chiuso alla circolazione di tutti i veicoli (lavori di manutenzione o esercitazioni di sicurezza)";
            GreyDescription.Text = PrenotazionePopupGrigioLabel != null ? PrenotazionePopupGrigioLabel.Value : "Circolazione a senso unico alternato";
        }

        #region Override Methods

        /// <summary>
        /// These overrides add nothing to the base behaviour and act only as hooks for later
        /// changes.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }

        protected override void OnAppearingAnimationBegin()
        {
            base.OnAppearingAnimationBegin();
        }

        protected override void OnAppearingAnimationEnd()
        {
            base.OnAppearingAnimationEnd();
        }

        protected override void OnDisappearingAnimationBegin()
        {
            base.OnDisappearingAnimationBegin();
        }

        protected override void OnDisappearingAnimationEnd()
        {
            base.OnDisappearingAnimationEnd();
        }

        protected override Task OnAppearingAnimationBeginAsync()
        {
            return base.OnAppearingAnimationBeginAsync();
        }

        protected override Task OnAppearingAnimationEndAsync()
        {
            return base.OnAppearingAnimationEndAsync();
        }

        protected override Task OnDisappearingAnimationBeginAsync()
        {
            return base.OnDisappearingAnimationBeginAsync();
        }

        protected override Task OnDisappearingAnimationEndAsync()
        {
            return base.OnDisappearingAnimationEndAsync();
        }

        protected override bool OnBackButtonPressed()
        {
            // Return true if you don't want to close this popup page when a back button is pressed
            return base.OnBackButtonPressed();
        }

        protected override bool OnBackgroundClicked()
        {
           // Return false if you don't want to close this popup page when a background of the popup page is clicked
           return base.OnBackgroundClicked();
        }

        /// <summary>
        /// The handler is async void because event handlers must return void; PopAsync(true)
        /// animates the removal of the topmost popup on the navigation stack.
        /// </summary>
        private async void CloseClicked(object sender, EventArgs e)
        {
            await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAsync(true);
        }
        #endregion
    }
}
