/*
 * Holds a string in the bindable File property, so this video source can be set from XAML or
 * through data binding; it has no default value.
 */
using Xamarin.Forms;

namespace DaltaRa.FormsVideoLibrary
{
    public class FileVideoSource : VideoSource
    {
        public static readonly BindableProperty FileProperty =
            BindableProperty.Create(nameof(File), typeof(string), typeof(FileVideoSource));

        public string File
        {
            get { return (string)GetValue(FileProperty); }
            set { SetValue(FileProperty, value); }
        }
    }
}
