// Stand-in for MediaManager's VideoView (MediaManager.Forms): a Label with its source and the state of the shared
// player (CrossMediaManager.Current), followed while the view is on a page.
using System;
using Xamarin.Forms;

namespace MediaManager.Forms
{
    public class VideoView : ContentView
    {
        public static readonly BindableProperty SourceProperty = BindableProperty.Create(nameof(Source), typeof(string), typeof(VideoView),
            propertyChanged: (b, o, n) => ((VideoView)b).Show());
        /// <summary>
        /// ShowControls is only stored: this stub draws no playback controls, which MediaManager's
        /// VideoView shows or hides by this flag.
        /// </summary>
        public static readonly BindableProperty ShowControlsProperty = BindableProperty.Create(nameof(ShowControls), typeof(bool), typeof(VideoView), true);

        readonly Label label = new Label();

        public VideoView()
        {
            Content = label;
            Show();
        }

        public string Source { get => (string)GetValue(SourceProperty); set => SetValue(SourceProperty, value); }
        public bool ShowControls { get => (bool)GetValue(ShowControlsProperty); set => SetValue(ShowControlsProperty, value); }

        protected override void OnParentSet()
        {
            base.OnParentSet();
            CrossMediaManager.Current.StateChanged -= StateChanged;
            if (Parent != null)
                CrossMediaManager.Current.StateChanged += StateChanged;
        }

        void StateChanged(object sender, EventArgs e) => Show();

        void Show() => label.Text = $"Video {Source}: {CrossMediaManager.Current.State}";
    }
}
