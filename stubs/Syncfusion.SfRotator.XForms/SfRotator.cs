// Stand-in for Syncfusion's SfRotator (Syncfusion.SfRotator.XForms): shows the selected item's content as its
// Content, raises SelectedIndexChanged when SelectedIndex changes and ItemTapped when the shown item is tapped.
// Auto-play, looping, navigation delay and the dots are kept as set; the rotator moves only by SelectedIndex.
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace Syncfusion.SfRotator.XForms
{
    public enum DotPlacement { Default, None }

    public class SfRotatorItem
    {
        public View ItemContent { get; set; }
    }

    public class SelectedIndexChangedEventArgs : EventArgs { }

    public class SfRotator : ContentView
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable<SfRotatorItem>), typeof(SfRotator),
            propertyChanged: (b, o, n) => { ((SfRotator)b).CoerceValue(SelectedIndexProperty); ((SfRotator)b).ShowSelected(); });
        public static readonly BindableProperty SelectedIndexProperty = BindableProperty.Create(nameof(SelectedIndex), typeof(int), typeof(SfRotator), 0, BindingMode.TwoWay,
            coerceValue: (b, v) => ((SfRotator)b).Clamp((int)v),
            propertyChanged: (b, o, n) => ((SfRotator)b).OnSelectedIndexChanged());
        /// <summary>
        /// Syncfusion's rotator moves through its items by itself when auto-play is on, waiting
        /// NavigationDelay between moves, and lets the user swipe; this stub starts no timer and
        /// reads none of these values.
        /// </summary>
        public static readonly BindableProperty EnableAutoPlayProperty = BindableProperty.Create(nameof(EnableAutoPlay), typeof(bool), typeof(SfRotator), false);
        public static readonly BindableProperty EnableLoopingProperty = BindableProperty.Create(nameof(EnableLooping), typeof(bool), typeof(SfRotator), true);
        public static readonly BindableProperty NavigationDelayProperty = BindableProperty.Create(nameof(NavigationDelay), typeof(int), typeof(SfRotator), 0);
        public static readonly BindableProperty DotPlacementProperty = BindableProperty.Create(nameof(DotPlacement), typeof(DotPlacement), typeof(SfRotator), DotPlacement.Default);
        public static readonly BindableProperty DotsBorderColorProperty = BindableProperty.Create(nameof(DotsBorderColor), typeof(Color), typeof(SfRotator), Color.Default);
        public static readonly BindableProperty SelectedDotColorProperty = BindableProperty.Create(nameof(SelectedDotColor), typeof(Color), typeof(SfRotator), Color.Default);
        public static readonly BindableProperty UnselectedDotColorProperty = BindableProperty.Create(nameof(UnselectedDotColor), typeof(Color), typeof(SfRotator), Color.Default);

        public SfRotator() => GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => ItemTapped?.Invoke(this, EventArgs.Empty)) });

        public event EventHandler<SelectedIndexChangedEventArgs> SelectedIndexChanged;
        public event EventHandler ItemTapped;

        public IEnumerable<SfRotatorItem> ItemsSource { get => (IEnumerable<SfRotatorItem>)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        public int SelectedIndex { get => (int)GetValue(SelectedIndexProperty); set => SetValue(SelectedIndexProperty, value); }
        public bool EnableAutoPlay { get => (bool)GetValue(EnableAutoPlayProperty); set => SetValue(EnableAutoPlayProperty, value); }
        public bool EnableLooping { get => (bool)GetValue(EnableLoopingProperty); set => SetValue(EnableLoopingProperty, value); }
        public int NavigationDelay { get => (int)GetValue(NavigationDelayProperty); set => SetValue(NavigationDelayProperty, value); }
        public DotPlacement DotPlacement { get => (DotPlacement)GetValue(DotPlacementProperty); set => SetValue(DotPlacementProperty, value); }
        public Color DotsBorderColor { get => (Color)GetValue(DotsBorderColorProperty); set => SetValue(DotsBorderColorProperty, value); }
        public Color SelectedDotColor { get => (Color)GetValue(SelectedDotColorProperty); set => SetValue(SelectedDotColorProperty, value); }
        public Color UnselectedDotColor { get => (Color)GetValue(UnselectedDotColorProperty); set => SetValue(UnselectedDotColorProperty, value); }

        int Clamp(int index)
        {
            var count = ItemsSource?.Count() ?? 0;
            return count == 0 ? index : Math.Max(0, Math.Min(index, count - 1));
        }

        void OnSelectedIndexChanged()
        {
            ShowSelected();
            SelectedIndexChanged?.Invoke(this, new SelectedIndexChangedEventArgs());
        }

        void ShowSelected() => Content = ItemsSource?.ElementAtOrDefault(SelectedIndex)?.ItemContent;
    }
}
