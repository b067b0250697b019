// Stand-in for InTheHand.Forms: MediaElement (state only: Play/Stop set CurrentState).
using System;
using Xamarin.Forms;

namespace InTheHand.Forms
{
    public enum MediaElementState { Closed, Opening, Buffering, Playing, Paused, Stopped }

    public class MediaElement : View
    {
        public Uri Source { get; set; }

        public bool AutoPlay { get; set; }

        public bool IsLooping { get; set; }

        public bool ShowsPlaybackControls { get; set; }

        public MediaElementState CurrentState { get; private set; } = MediaElementState.Closed;

        /// <summary>
        /// This stub only records the state; the library's control plays media.
        /// </summary>
        public void Play() => CurrentState = MediaElementState.Playing;

        public void Stop() => CurrentState = MediaElementState.Stopped;
    }
}
