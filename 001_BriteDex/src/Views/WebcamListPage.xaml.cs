/*
 * Shows three webcam thumbnails, each with a last-update time, for one of two border sides, and
 * opens a modal WebcamDetailPage with the matching video when a thumbnail is tapped. The
 * constructor looks up localized labels, picks which container is visible, and calls setView.
 * setView fills the video, image and date fields for the chosen side. OnAppearing and
 * ChangeSideClicked then copy the image fields into the thumbnails, so setView must run first. A
 * one-second loader covers the content on first appearance and on every side switch.
 */
using BriteDex.Controls;
using BriteDex.Models;
using System;
using System.Globalization;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BriteDex.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class WebcamListPage : ContentPage
	{
		/// <summary>
		/// Found by key in Globals.Settings.labels. Each stays null when the list is null or empty
		/// or the key is missing, and the text setters then fall back to fixed default strings.
		/// </summary>
		Labels TrafficoAggiornamentoLabel;
		Labels WebcamPortaleLabel;
		Labels WebcamPedaggioLabel;
		Labels WebcamAreaLabel;

		/// <summary>
		/// setView fills these from the chosen side's webcam settings. The video URLs go to
		/// WebcamDetailPage, and the image sources are assigned to the thumbnails later.
		/// </summary>
		string source1Video = "";
		string source2Video = "";
		string source3Video = "";
		string source1Img = "";
		string source2Img = "";
		string source3Img = "";
		/// <summary>
		/// "camit" selects the Italian settings in setView, and any other value selects the French
		/// ones.
		/// </summary>
		string _border = "";
		/// <summary>
		/// Limits the loader delay in OnAppearing to the first appearance, so returning from the
		/// modal detail page shows content at once.
		/// </summary>
		bool isFirstTime = true;

		public WebcamListPage(string border, bool isArea)
		{
			InitializeComponent();

			if ((Globals.Settings.labels != null) && (Globals.Settings.labels.Count > 0))
			{
				TrafficoAggiornamentoLabel = Globals.Settings.labels.Find(l => l.Key == "TrafficoAggiornamento");
				WebcamPortaleLabel = Globals.Settings.labels.Find(l => l.Key == "WebcamPortale");
				WebcamPedaggioLabel = Globals.Settings.labels.Find(l => l.Key == "WebcamPedaggio");
				WebcamAreaLabel = Globals.Settings.labels.Find(l => l.Key == "WebcamArea");
			}

			// isArea shows slContArea and hides slContPasso; otherwise the reverse.
			if (isArea)
			{
				slContPasso.IsVisible = false;
				slContArea.IsVisible = true;
			}
			else
			{
				slContPasso.IsVisible = true;
				slContArea.IsVisible = false;
			}

			_border = border;

			LabelPortale.Text = WebcamPortaleLabel != null ? WebcamPortaleLabel.Value : "Portale";
			LabelCasello.Text = WebcamPedaggioLabel != null ? WebcamPedaggioLabel.Value : "Pedaggio";
			LabelArea.Text = WebcamAreaLabel != null ? WebcamAreaLabel.Value : "Area di regolazione";

			setView(_border == "camit");
		}

		protected override async void OnAppearing()
		{
			base.OnAppearing();

            // Reassigned on every appearance from the fields set by the constructor's setView
            // call.
            this.thumb1.Source = source1Img;
            this.thumb2.Source = source2Img;
            this.thumb3.Source = source3Img; 

			if (isFirstTime)
			{
				await Task.Delay(1000);
				this.aiLoaderContainer.IsVisible = false;
				this.slContainer.IsVisible = true;
				isFirstTime = false;
			}
		}

		private void setView(bool isIta)
		{
			// The Italian side reads "Italia" for it-IT, "Italie" for fr-FR, else "Italy". The
			// French side reads "Francia" for it-IT and "France" otherwise, including fr-FR.
			this.Side.Text = (isIta ? (CultureInfo.CurrentCulture.Name == "it-IT" ? "Italia" : CultureInfo.CurrentCulture.Name == "fr-FR" ? "Italie" : "Italy") : CultureInfo.CurrentCulture.Name == "it-IT" ? "Francia" : "France");

			source1Video = (isIta ? Globals.Settings.webcams.it.portale : Globals.Settings.webcams.fr.portale);
			source2Video = (isIta ? Globals.Settings.webcams.it.pedaggio : Globals.Settings.webcams.fr.pedaggio);
			source3Video = (isIta ? Globals.Settings.webcams.it.area : Globals.Settings.webcams.fr.area);

			source1Img = (isIta ? Globals.Settings.webcams.it.portaleImage : Globals.Settings.webcams.fr.portaleImage);
			source2Img = (isIta ? Globals.Settings.webcams.it.pedaggioImage : Globals.Settings.webcams.fr.pedaggioImage);
			source3Img = (isIta ? Globals.Settings.webcams.it.areaImage : Globals.Settings.webcams.fr.areaImage);

			// The format needs exactly two fractional-second digits. A null value or any other
			// shape throws, the empty catch swallows it, and the default DateTime is what gets
			// displayed.
			DateTime date1 = new DateTime();
			try
			{
				date1 = DateTime.ParseExact((isIta ? Globals.Settings.webcams.it.portaleDatetime : Globals.Settings.webcams.fr.portaleDatetime), "yyyy-MM-ddTHH:mm:ss.ff", CultureInfo.InvariantCulture);
			}
			catch { }
			DateTime date2 = new DateTime();
			try
			{
				date2 = DateTime.ParseExact((isIta ? Globals.Settings.webcams.it.pedaggioDatetime : Globals.Settings.webcams.fr.pedaggioDatetime), "yyyy-MM-ddTHH:mm:ss.ff", CultureInfo.InvariantCulture);
			}
			catch { }
			DateTime date3 = new DateTime();
			try
			{
				date3 = DateTime.ParseExact((isIta ? Globals.Settings.webcams.it.areaDatetime : Globals.Settings.webcams.fr.areaDatetime), "yyyy-MM-ddTHH:mm:ss.ff", CultureInfo.InvariantCulture);
			}
			catch { }

			// The date is formatted with the current culture, so month abbreviations follow the
			// device language.
			dateThumb1.Text = (TrafficoAggiornamentoLabel != null ? (TrafficoAggiornamentoLabel.Value + ": ") : "Ultimo aggiornamento: ") + date1.ToString("d MMM yyyy HH:mm:ss");
			dateThumb2.Text = (TrafficoAggiornamentoLabel != null ? (TrafficoAggiornamentoLabel.Value + ": ") : "Ultimo aggiornamento: ") + date2.ToString("d MMM yyyy HH:mm:ss");
			dateThumb3.Text = (TrafficoAggiornamentoLabel != null ? (TrafficoAggiornamentoLabel.Value + ": ") : "Ultimo aggiornamento: ") + date3.ToString("d MMM yyyy HH:mm:ss");
		}

		private async void Thumb1_Clicked(System.Object sender, EventArgs e)
		{
			await Navigation.PushModalAsync(new WebcamDetailPage(source1Video));
		}

		private async void Thumb2_Clicked(System.Object sender, EventArgs e)
		{
			await Navigation.PushModalAsync(new WebcamDetailPage(source2Video));
		}

		private async void Thumb3_Clicked(System.Object sender, EventArgs e)
		{
			await Navigation.PushModalAsync(new WebcamDetailPage(source3Video));
		}

		/// <summary>
		/// Shows the loader and makes every thumbnail element visible. It then flips _border
		/// between "camit" and "camfr" and reloads the fields through setView. Finally it reassigns
		/// the thumbnails and waits one second before revealing the content.
		/// </summary>
		private async void ChangeSideClicked(System.Object sender, System.EventArgs e)
		{
			this.aiLoaderContainer.IsVisible = true;
			this.slContainer.IsVisible = false;
			this.thumb1.IsVisible = true;
			this.thumb2.IsVisible = true;
			this.thumb3.IsVisible = true;

			this.playThumb1.IsVisible = true;
			this.playThumb2.IsVisible = true;
			this.playThumb3.IsVisible = true;
			this.dateThumb1.IsVisible = true;
			this.dateThumb2.IsVisible = true;
			this.dateThumb3.IsVisible = true;
			this.alPortale.IsVisible = true;
			this.alCasello.IsVisible = true;
			this.alArea.IsVisible = true;

			if (_border != "camit")
			{
				_border = "camit";
				setView(true);
			}
			else
			{
				_border = "camfr";
				setView(false);
			}

            this.thumb1.Source = this.source1Img;
            this.thumb2.Source = this.source2Img;
            this.thumb3.Source = this.source3Img;

			await Task.Delay(1000);

			this.aiLoaderContainer.IsVisible = false;
			this.slContainer.IsVisible = true;
		}

        private async void CloseView_Tapped(Object sender, EventArgs e) 
        {
            // Broadcasts ReloadViews with the App as sender; this handler does not pop the page
            // itself.
            MessagingCenter.Send((Xamarin.Forms.Application.Current as App), "ReloadViews", "");
		}

		protected override async void OnDisappearing()
		{
			base.OnDisappearing();

			// Sending before unsubscribing lets current subscribers still receive the close
			// notice. The unsubscribe then drops the CloseWebcamListPage subscription held by
			// Application.Current.
			MessagingCenter.Send((Xamarin.Forms.Application.Current as App), "CloseWebcamListPage", "");

			MessagingCenter.Unsubscribe<App, string>(Xamarin.Forms.Application.Current, "CloseWebcamListPage");
		}
	}
}
