// Stand-in for Octane's VideoPlayer (Octane.Xamarin.Forms.VideoPlayer): a player that keeps its state, shown in a
// Label with its source. A new source stops it; Play (or AutoPlay with a source) plays, Pause pauses, each change
// raising PlayerStateChanged. Nothing is decoded, so CurrentTime stays zero.
using System;
using Octane.Xamarin.Forms.VideoPlayer.Events;
using Xamarin.Forms;

namespace Octane.Xamarin.Forms.VideoPlayer
{
    public class VideoPlayer : ContentView
    {
        public static readonly BindableProperty SourceProperty = BindableProperty.Create(nameof(Source), typeof(string), typeof(VideoPlayer),
            propertyChanged: (b, o, n) => ((VideoPlayer)b).OnSourceChanged());
        public static readonly BindableProperty AutoPlayProperty = BindableProperty.Create(nameof(AutoPlay), typeof(bool), typeof(VideoPlayer), false,
            propertyChanged: (b, o, n) => { if ((bool)n) ((VideoPlayer)b).Play(); });

        enum PlayerState { Idle, Playing, Paused }

        readonly Label label = new Label();
        PlayerState state;

        public VideoPlayer()
        {
            Content = label;
            Show();
        }

        public event EventHandler<VideoPlayerStateChangedEventArgs> PlayerStateChanged;

        public string Source { get => (string)GetValue(SourceProperty); set => SetValue(SourceProperty, value); }
        public bool AutoPlay { get => (bool)GetValue(AutoPlayProperty); set => SetValue(AutoPlayProperty, value); }
        public TimeSpan CurrentTime => TimeSpan.Zero;

        public void Play()
        {
            if (!string.IsNullOrEmpty(Source))
                SetState(PlayerState.Playing);
        }

        public void Pause()
        {
            if (state == PlayerState.Playing)
                SetState(PlayerState.Paused);
        }

        void OnSourceChanged()
        {
            SetState(PlayerState.Idle);
            if (AutoPlay)
                Play();
            Show();
        }

        void SetState(PlayerState value)
        {
            if (state == value)
                return;
            state = value;
            Show();
            PlayerStateChanged?.Invoke(this, new VideoPlayerStateChangedEventArgs());
        }

        void Show() => label.Text = $"Video {Source}: {state}";
    }
}

namespace Octane.Xamarin.Forms.VideoPlayer.Events
{
    public class VideoPlayerEventArgs : EventArgs { }

    public class VideoPlayerStateChangedEventArgs : VideoPlayerEventArgs { }
}
