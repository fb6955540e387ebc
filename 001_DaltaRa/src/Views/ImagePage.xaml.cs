/*
 * Shows one image whose address comes from a format template filled in with the logged-in user's
 * rut, and titles the page.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DaltaRa.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ImagePage : ContentPage
    {
        public ImagePage(RespuestaLoginClass usuario, string url, string titulo)
        {
            InitializeComponent();
            this.Title = titulo;
            // Any {0} in url is replaced by the rut; the resulting string becomes an ImageSource
            // by implicit conversion.
            image.Source = string.Format(url, usuario.loginUserInfo.rut);
        }        
    }
}
