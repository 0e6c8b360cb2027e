/*
 * Plays a video from a given URI full-screen and loops it. The constructor hides the navigation
 * bar, sends AllowLandscape and starts playback, while the close button and device back both stop
 * the video, send PreventLandscape and pop the modal page.
 */
#pragma warning disable 1591

using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BriteDex.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class WebcamDetailPage : ContentPage
	{
		
		private string _sourceVideo = "";

		public WebcamDetailPage(string sourceVideo)
		{
			InitializeComponent();
			NavigationPage.SetHasNavigationBar(this, false);
			MessagingCenter.Send(this, "AllowLandscape");
			_sourceVideo = sourceVideo;
			Load();
		}
		private async void Load()
		{
			slLoader.Opacity = 1;
			aiLoader.IsVisible = true;
			video.Source = new Xam.Forms.VideoPlayer.UriVideoSource
			{
				Uri = _sourceVideo
			};
			video.Play();
			// The loading overlay stays up for a fixed second, not until playback actually starts.
			await Task.Delay(1000);
			aiLoader.IsVisible = false;
			slLoader.Opacity = 0;
		}
		protected override void OnAppearing()
		{
			base.OnAppearing();
			NavigationPage.SetHasNavigationBar(this, false);
		}
		protected override void OnDisappearing()
		{
			base.OnDisappearing();
			NavigationPage.SetHasNavigationBar(this, true);
		}
		private async void CloseButton_Clicked(object sender, EventArgs e)
		{
			video.Stop();
			MessagingCenter.Send(this, "PreventLandscape");
			await Navigation.PopModalAsync();
		}

		// The device back button closes the page as the close button does.
		protected override bool OnBackButtonPressed()
		{
			CloseButton_Clicked(this, EventArgs.Empty);
			// Returning true cancels the default back navigation, so the close handler's pop is
			// the only one.
			return true;
		}

		private void video_PlayCompletion(object sender, EventArgs e)
		{
			// Restarting on completion makes the video loop.
			video.Play();
		}
	}
}
