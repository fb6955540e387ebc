// Stand-in for MediaManager's CrossMediaManager (namespace MediaManager): one player that keeps its state. Play(url)
// makes the url the current item and plays it, Play() resumes it, Pause pauses, Stop stops; each change raises
// MediaItemChanged, StateChanged and PropertyChanged. Nothing is decoded or heard, so Duration stays zero.
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using MediaManager.Library;
using MediaManager.Player;

namespace MediaManager
{
    public static class CrossMediaManager
    {
        public static MediaManagerImplementation Current { get; } = new MediaManagerImplementation();
    }

    public class MediaManagerImplementation : INotifyPropertyChanged
    {
        IMediaItem item;
        MediaPlayerState state = MediaPlayerState.Stopped;

        public event EventHandler StateChanged;
        public event EventHandler MediaItemChanged;
        public event PropertyChangedEventHandler PropertyChanged;

        public bool AutoPlay { get; set; } = true;
        public TimeSpan Duration => TimeSpan.Zero;
        public MediaPlayerState State => state;

        public Task<IMediaItem> Play(string uri)
        {
            item = new MediaItem();
            MediaItemChanged?.Invoke(this, EventArgs.Empty);
            SetState(MediaPlayerState.Playing);
            return Task.FromResult(item);
        }

        public Task Play()
        {
            if (item != null)
                SetState(MediaPlayerState.Playing);
            return Task.CompletedTask;
        }

        public Task Pause()
        {
            if (state == MediaPlayerState.Playing)
                SetState(MediaPlayerState.Paused);
            return Task.CompletedTask;
        }

        public Task Stop()
        {
            SetState(MediaPlayerState.Stopped);
            return Task.CompletedTask;
        }

        void SetState(MediaPlayerState value)
        {
            if (state == value)
                return;
            state = value;
            StateChanged?.Invoke(this, EventArgs.Empty);
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(State)));
        }

        class MediaItem : IMediaItem
        {
        }
    }
}
