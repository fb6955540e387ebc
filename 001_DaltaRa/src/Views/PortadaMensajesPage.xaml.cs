/*
 * Shows the recent messages for the logged-in user's company. It loads a list of widgets from the
 * API and binds it as the page's BindingContext, and pull-to-refresh reruns the same loader. The
 * toolbar icon shows the user's photo and is reloaded when ProfilePage sends "ReloadImage".
 * Tapping an item sends a MensajePage for it on the "PushPage" message.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using FFImageLoading.Forms;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using DaltaRa.Controls;
using DaltaRa.Manager;
using DaltaRa.StaticValues;
using DaltaRa.Structure;
using Xamarin.Forms;

namespace DaltaRa.Views
{
    public partial class PortadaMensajesPage : ContentPage
    {
        private RespuestaLoginClass usuario;

        public PortadaMensajesPage(RespuestaLoginClass usuario)
        {
            InitializeComponent();
            this.usuario = usuario;
            this.Title = "Mensajes Recientes";
            // SetMensajes is async void, so the constructor goes on without waiting, and the list
            // binds whenever the request completes.
            SetMensajes();

            setPhoto();
            NoticiasListView.RefreshCommand = new Command(() =>
            {
                NoticiasListView.IsRefreshing = true;
                SetMensajes();
            });

            DependencyService.Get<IFirebaseAnalyticsService>()?.SetView("Portada Mensajes", usuario.loginUserInfo.userId);
            MessagingCenter.Subscribe<ProfilePage>(this, "ReloadImage", (sender) =>
            {
                setPhoto();
            });
        }

        private async void setPhoto()
        {
            // Replaces the usuario given to the constructor with the one FileManager returns, so
            // later pages receive that value.
            usuario = FileManager.GetInfoUsuario();
            if (!string.IsNullOrEmpty(usuario?.loginUserInfo?.foto))
            {
                // On other platforms with a photo set, the icon is left as it was.
                if (Device.RuntimePlatform == "Android")
                {
                    try
                    {
                        using (HttpClient httpClient = new HttpClient())
                        {
                            // If the download or the icon conversion throws, the default icon is
                            // shown instead.
                            var imageBytes = await httpClient.GetByteArrayAsync(usuario.loginUserInfo.foto);
                            RoundToolbarItem item = DependencyService.Get<ISaveAndLoad>().setToolBarItem(imageBytes);
                            userIcon.IconImageSource = item.IconImageSource;
                        }
                    }
                    catch (Exception)
                    {
                        userIcon.IconImageSource = "user_icon";
                    }
                }
            }
            else
            {
                userIcon.IconImageSource = "user_icon";
            }
        }

        private void UserIcon_Clicked(object sender, EventArgs e)
        {
            AppCenterManager.setEvent("Click Perfil");
            MessagingCenter.Send<Application, Page>(Application.Current, "PushPage", new ProfilePage(usuario));
        }

        private async void SetMensajes()
        {
            try
            {
                var lista = await GetMensajesAsync();
                // A status other than OK makes GetMensajesAsync return null, which then becomes
                // the BindingContext.
                BindingContext = lista;
                NoticiasListView.IsRefreshing = false;
            }
            catch (Exception)
            {
                // The exception is dropped, so the previously bound list stays while the refresh
                // spinner stops.
                NoticiasListView.IsRefreshing = false;
            }
        }

        private async Task<List<Widget>> GetMensajesAsync()
        {
            ProgressDialog.IsVisible = true;
            // The URL combines the company id from the user info with the content type segment.
            RespuestaServer respuestaServer = await ServerClient.OperarMetodoGet(StaticData.API_URL + "Contenidos/Mobile/Empresa/" + usuario.loginUserInfo.idEmpresa + "/TipoContenido/3");
            ProgressDialog.IsVisible = false;
            if (respuestaServer.statusCode == System.Net.HttpStatusCode.OK)
            {
                var json = JObject.Parse(respuestaServer.respuesta);

                // Only the "data" member of the response is turned into widgets.
                return JsonConvert.DeserializeObject<List<Widget>>(json.GetValue("data").ToString(), StaticData.JSON_SETTINGS);
            }
            return null;
        }

        private void NoticiasListView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            Widget widget = (Widget)e.Item;
            if (widget != null)
            {
                // The page is passed on "PushPage" rather than pushed here.
                MessagingCenter.Send<Application, Page>(Application.Current, "PushPage", new MensajePage(widget.idcontenido, usuario));
                AppCenterManager.setEvent("Clic Mensaje", widget.idcontenido);
            }
        }
    }
}
