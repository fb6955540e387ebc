/*
 * Holds a string in the bindable Path property, so this video source can be set from XAML or
 * through binding; it has no default value.
 */
using Xamarin.Forms;

namespace DaltaRa.FormsVideoLibrary
{
    public class ResourceVideoSource : VideoSource
    {
        public static readonly BindableProperty PathProperty =
            BindableProperty.Create(nameof(Path), typeof(string), typeof(ResourceVideoSource));

        public string Path
        {
            get { return (string)GetValue(PathProperty); }
            set { SetValue(PathProperty, value); }
        }
    }
}
