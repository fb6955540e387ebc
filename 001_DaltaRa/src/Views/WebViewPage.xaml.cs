/*
 * Displays a web page: the link string becomes the WebView source and nombre becomes the page
 * title.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DaltaRa.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WebViewPage : ContentPage
    {
        public WebViewPage(string link, string nombre)
        {
            InitializeComponent();
            WebViewContent.Source = link;
            this.Title = nombre;
        }
    }
}
