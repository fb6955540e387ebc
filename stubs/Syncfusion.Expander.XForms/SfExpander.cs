// Stand-in for Syncfusion's SfExpander (Syncfusion.Expander.XForms): shows its header, and below it its content
// while expanded; tapping the header toggles IsExpanded.
using Xamarin.Forms;

namespace Syncfusion.XForms.Expander
{
    public class SfExpander : StackLayout
    {
        public static readonly BindableProperty HeaderProperty = BindableProperty.Create(nameof(Header), typeof(View), typeof(SfExpander),
            propertyChanged: (b, o, n) => ((SfExpander)b).header.Content = (View)n);
        public static readonly BindableProperty ContentProperty = BindableProperty.Create(nameof(Content), typeof(View), typeof(SfExpander),
            propertyChanged: (b, o, n) => ((SfExpander)b).ShowContent());
        public static readonly BindableProperty IsExpandedProperty = BindableProperty.Create(nameof(IsExpanded), typeof(bool), typeof(SfExpander), false, BindingMode.TwoWay,
            propertyChanged: (b, o, n) => ((SfExpander)b).ShowContent());
        public static readonly BindableProperty HeaderBackgroundColorProperty = BindableProperty.Create(nameof(HeaderBackgroundColor), typeof(Color), typeof(SfExpander), Color.Default,
            propertyChanged: (b, o, n) => ((SfExpander)b).header.BackgroundColor = (Color)n);

        readonly ContentView header = new ContentView();

        public SfExpander()
        {
            Spacing = 0;
            header.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => IsExpanded = !IsExpanded) });
            Children.Add(header);
        }

        public View Header { get => (View)GetValue(HeaderProperty); set => SetValue(HeaderProperty, value); }
        public View Content { get => (View)GetValue(ContentProperty); set => SetValue(ContentProperty, value); }
        public bool IsExpanded { get => (bool)GetValue(IsExpandedProperty); set => SetValue(IsExpandedProperty, value); }
        public Color HeaderBackgroundColor { get => (Color)GetValue(HeaderBackgroundColorProperty); set => SetValue(HeaderBackgroundColorProperty, value); }

        /// <summary>
        /// Content is added or removed at once, with no animation and no expand icon; Syncfusion's
        /// SfExpander animates the change and draws an icon in its header.
        /// </summary>
        void ShowContent()
        {
            while (Children.Count > 1)
                Children.RemoveAt(1);
            if (IsExpanded && Content != null)
                Children.Add(Content);
        }
    }
}
