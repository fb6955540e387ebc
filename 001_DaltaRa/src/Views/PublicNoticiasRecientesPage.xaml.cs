/*
 * Shows a public, unauthenticated list of recent news for the configured company and offers ways
 * to sign in. The constructor loads items from the public news endpoint into the page's
 * BindingContext and wires pull-to-refresh to reload them. It also listens for "PushPage" messages
 * and pushes the pages they carry onto this page's navigation stack. Tapping an item opens its
 * detail page, and the login button pushes the login page. ClaveUnica runs a web authentication,
 * posts the returned run to a login service, stores the user info and replaces the application's
 * main page.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Text;
using DaltaRa.Interfaces;
using DaltaRa.Manager;
using DaltaRa.Resources;
using DaltaRa.StaticValues;
using DaltaRa.Structure;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using IdentityModel.Client;
using Microsoft.IdentityModel.Tokens;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using DaltaRa.Helpers;
using DaltaRa.Models;

namespace DaltaRa.Views
{
    public partial class PublicNoticiasRecientesPage : ContentPage
    {
        private IdentityService identityService;
        private AuthorizeResponse authorizeResponse;

        public PublicNoticiasRecientesPage()
        {
            InitializeComponent();

            identityService = new IdentityService(new RequestProvider());
            Title = AppResources.Noticias_Recientes;

            // SetContenidos is async void, so the constructor does not wait for it and the list
            // fills in once the request finishes.
            SetContenidos();
            MessagingCenter.Subscribe<Application, Page>(this, "PushPage", (sender1, page) =>
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    try
                    {
                        // Clearing Parent detaches the page from any earlier parent before it is
                        // pushed here; any exception from the push is swallowed.
                        page.Parent = null;
                        await Navigation.PushAsync(page, true);
                    }
                    catch (Exception) { }
                });
            });

            // Pull-to-refresh reruns the same load that the constructor starts.
            this.refreshView.RefreshCommand = new Command(SetContenidos);

            // analitycs
            var analytics = DependencyService.Get<IFirebaseAnalyticsService>(); 
            analytics?.SetView("Noticias Recientes Publico");

            textoInferior.Text = "Ingresa acá para acceder a todos los contenidos de "+ StaticData.NOMBE_APP +".";  
        }

        public async Task ClaveUnica()
        {
            try
            {
                string authorizeUrl = identityService.CreateAuthorizationRequest();
                var result = await DependencyService.Get<ISaveAndLoad>().GetWebAuth().AuthenticateAsync(new Uri(authorizeUrl), new Uri(Constants.RedirectUri));

                // Indexing Properties throws if "run" or "access_token" is missing, and the catch
                // below then shows the same login error as an empty value does.
                if (!string.IsNullOrEmpty(result.Properties["run"].ToString()) && !string.IsNullOrEmpty(result.Properties["access_token"].ToString()))
                {

                    string run = "";
                    result.Properties.TryGetValue("run", out run);
                    string token = result.Properties["access_token"].ToString();

                    var client = new HttpClient();
                    JObject json = new JObject();

                    client.DefaultRequestHeaders.Add("apiKey", StaticData.API_KEY);

                    json.Add("Rut", run);
                    json.Add("IdEmpresa", StaticData.ID_EMPRESA);

                    // The progress dialog is shown only around the login POST, and the catch block
                    // hides it again if the request throws.
                    ProgressDialog.IsVisible = true;

                    HttpResponseMessage httpResponse = await client.PostAsync("https://login-service.example/api/v1/Login", new StringContent(json.ToString(), Encoding.UTF8, "application/json"));
                    ProgressDialog.IsVisible = false;


                    if (httpResponse.StatusCode == HttpStatusCode.OK)
                    {
                        var content = await httpResponse.Content.ReadAsStringAsync();
                        RespuestaLoginClass respuesta = JsonConvert.DeserializeObject<RespuestaLoginClass>(content, StaticData.JSON_SETTINGS);

                        // The response is written back out as JSON so the signed-in user's info is
                        // stored before the main page is replaced.
                        FileManager.WriteInfoUsuario(JsonConvert.SerializeObject(respuesta));

                        // Redirigir
                        if (Device.RuntimePlatform == "iOS")
                        {
                            Application.Current.MainPage = new MasterPage(respuesta);
                        }
                        else
                        {
                            Application.Current.MainPage = new NavigationPage(new MasterPage(respuesta));
                        }
                    }
                    else
                    {
                        await DisplayAlert(AppResources.error_inicio_sesion, "", "Ok");
                    }
                }
                else
                {
                    await DisplayAlert(AppResources.error_inicio_sesion, "", "Ok");
                }
            }
            catch (Exception ex)
            {
                var mensaje = ex.Message;

                ProgressDialog.IsVisible = false;
                await DisplayAlert(AppResources.error_inicio_sesion, "", "Ok");
            }
        }

        private async void MostrarLogin()
        {
            await Navigation.PushAsync(new LoginPage());
        }

        private async void SetContenidos()
        {
            try
            {
                var contenidos = await GetContenidosAsync();
                // GetContenidosAsync returns null for any non-OK status, so the BindingContext
                // becomes null and no error alert is shown; only thrown exceptions reach the
                // catch.
                BindingContext = contenidos;

                NoticiasListView.IsRefreshing = false;
                this.refreshView.IsRefreshing = false;
            }
            catch (Exception)
            {
                this.refreshView.IsRefreshing = false;
                NoticiasListView.IsRefreshing = false;
                await DisplayAlert("Se ha producido un error inesperado", "Favor vuelva a intentarlo más tarde", "Ok");
            }
        }

        async Task<List<Contenido>> GetContenidosAsync()
        {
            // This dialog is hidden again only after the GET returns, so an exception from the
            // request leaves it visible.
            ProgressDialog.IsVisible = true;

            RespuestaServer respuesta = await ServerClient.OperarMetodoGetNoAuth(StaticData.API_URL + "LadoPublico/Mobile/Empresa/" + StaticData.ID_EMPRESA + "/Noticias");

            ProgressDialog.IsVisible = false;

            if (respuesta.statusCode == HttpStatusCode.OK)
            {
                // The list sits under the "data" property of the response object, so that property
                // is extracted as text and then deserialized into Contenido items.
                string data = JObject.Parse(respuesta.respuesta).GetValue("data").ToString();
                return JsonConvert.DeserializeObject<List<Contenido>>(data, StaticData.JSON_SETTINGS);
            }

            return null;
        }

        private void NoticiasListView_ItemTapped(object sender, ItemTappedEventArgs e)
        {

            Contenido noticia = (Contenido)e.Item;

            // A null tapped item is ignored.
            if (noticia != null)
            {

                // The push is not awaited, so the handler returns before the detail page's
                // navigation completes.
                Navigation.PushAsync(new PublicNoticiaPage(noticia), true);

            }
        }

        private void LoginButton_Clicked(object sender, EventArgs e)
        {
            MostrarLogin();
        }
    }
}
