/*
 * Declares a video player controller contract with a readable, settable status and duration.
 */
using System;
using TalveTia.Controls;

namespace TalveTia.Interfaces
{
    public interface IVideoPlayerController
    {
        VideoStatus Status { get; set; }
        TimeSpan Duration { get; set; }
    }
}
