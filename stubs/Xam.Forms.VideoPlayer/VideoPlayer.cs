// Stand-in for Xam.Forms.VideoPlayer: remembers its source and whether it plays; nothing is decoded.
using System;

namespace Xam.Forms.VideoPlayer
{
    /// <summary>
    /// PlayCompletion is never raised in this stub, because Play and Stop only set IsPlaying and
    /// nothing is played.
    /// </summary>
    public abstract class VideoSource
    {
    }

    public class UriVideoSource : VideoSource
    {
        public string Uri { get; set; }
    }

    public class VideoPlayer : Xamarin.Forms.View
    {
        public static readonly Xamarin.Forms.BindableProperty SourceProperty = Xamarin.Forms.BindableProperty.Create(nameof(Source), typeof(VideoSource), typeof(VideoPlayer));

        public VideoSource Source
        {
            get => (VideoSource)GetValue(SourceProperty);
            set => SetValue(SourceProperty, value);
        }

        public bool IsPlaying { get; private set; }

        public event EventHandler PlayCompletion;

        public void Play() => IsPlaying = true;

        public void Stop() => IsPlaying = false;
    }
}
