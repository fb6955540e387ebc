/*
 * Contract exposing a video player's readable and writable status and duration.
 */
using System;

namespace DaltaRa.FormsVideoLibrary
{
    public interface IVideoPlayerController
    {
        VideoStatus Status { set; get; }

        TimeSpan Duration { set; get; }
    }
}
