/*
 * Builds an HR page that fetches a list of boxes for the logged-in user's company and identifier,
 * shows each box as a view, and opens an entry's link in the system browser when it is tapped. The
 * constructor shows today's date as a caption and then starts the load without waiting for it.
 * When the response arrives, its title replaces that caption. On a non-OK status the page shows an
 * alert and removes itself from the navigation stack.
 */
using System;
using System.Net;
using System.Net.Http;
using DaltaRa.GraphicStructure;
using DaltaRa.Manager;
using DaltaRa.Structure;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using static DaltaRa.StaticValues.StaticData;

namespace DaltaRa.Views
{
    [Xamarin.Forms.Internals.Preserve(AllMembers = true)]
    public class BukResponse
    {
        public String titulo { get; set; }
        public System.Collections.Generic.List<BukItem> cajas { get; set; }
    }

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BukPage : ContentPage
    {

        BukResponse bukItems = new BukResponse();

        public BukPage(RespuestaLoginClass usuario, string link, string titulo)
        {
            InitializeComponent();
            Title = titulo;
            fechaText.Text = "Al " + DateTime.Now.ToString("dd/MM/yyyy");
            // GetItems is async void, so the constructor returns before any data arrives.
            GetItems(link, usuario);
            DependencyService.Get<IFirebaseAnalyticsService>()?.SetView("RRRHH " + link, titulo);
        }

        private async void GetItems(string link, RespuestaLoginClass usuario)
        {
            ProgressDialog.IsVisible = true;
            // The path is link, company id and rut joined by slashes; for example, link "x" and
            // company 5 give API_RRHH + "x/5/" + rut.
            var resp = await ServerClient.OperarMetodoGet(API_RRHH + link + "/" + usuario.loginUserInfo.idEmpresa.ToString() +"/" + usuario.loginUserInfo.rut);
            // The spinner is hidden before the status check, so it is cleared on both paths.
            ProgressDialog.IsVisible = false;
            if (resp.statusCode == HttpStatusCode.OK)
            {
                bukItems = Newtonsoft.Json.JsonConvert.DeserializeObject<BukResponse>(resp.respuesta, JSON_SETTINGS);
                fechaText.Text = bukItems.titulo;
                foreach (var item in bukItems.cajas)
                {
                    AddBukItem(item);
                }
            }
            else
            {
                await DisplayAlert("No se encontraron resultados.", "Cont\u00e1ctate con el \u00e1rea correspondiente.", "Ok");              
                await Navigation.PopAsync();
            }
        }

        private void AddBukItem(BukItem bukItem)
        {
            var itemView = new BukItemView(bukItem);
            itemView.itemClicked += async (s, o) =>
            {
                // The sender is cast to BukDetalleItem, and a null or empty link is ignored.
                if (!string.IsNullOrEmpty(((BukDetalleItem)s).link))
                {
                    await Browser.OpenAsync(((BukDetalleItem)s).link, BrowserLaunchMode.SystemPreferred); ;
                }
            };
            itemsContent.Children.Add(itemView);
        }

    }
}
