/*
 * Playback states and the status and duration that a video player controller exposes.
 */
using System;

namespace FormsVideoLibrary
{
    public enum VideoStatus
    {
        NotReady,
        Playing,
        Paused
    }

    public interface IVideoPlayerController
    {
        VideoStatus Status { get; set; }
        TimeSpan Duration { get; set; }
    }
}
