/*
 * Loads the company's home layout from the server when the page is built and on pull-to-refresh,
 * then builds three regions from its widget zones: a rotating news carousel at the top, a list of
 * message entries, and a two-column grid of link images. The top captions and like indicator
 * follow the rotator's selected index, and the like toggle changes the item locally before calling
 * the server. Tap handlers never navigate themselves; they send MessagingCenter messages such as
 * "PushPage" and "ActionSent" for other code to act on. The page also listens for
 * "RefrescarContenido" from news pages to mirror like changes, and for "ReloadImage" from the
 * profile page to reload the toolbar photo.
 */
using FFImageLoading.Forms;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using DaltaRa.Controls;
using DaltaRa.GraphicStructure;
using DaltaRa.Manager;
using DaltaRa.Resources;
using DaltaRa.StaticValues;
using DaltaRa.Structure;
using Syncfusion.SfRotator.XForms;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DaltaRa.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PortadaPage : ContentPage
    {
        /// <summary>
        /// Last home layout that loaded; it is replaced only when a fetch returns data, so a failed
        /// refresh keeps the previous content on screen.
        /// </summary>
        Portada portada;
        /// <summary>
        /// Zone named "Widget-Top"; its items are index-aligned with the rotator's items, which is
        /// why the like and tap handlers index it with rotator.SelectedIndex.
        /// </summary>
        WidgetZone topWidget;
        List<SfRotatorItem> collectionOfItems = new List<SfRotatorItem>();

        /// <summary>
        /// First zone of type "Lista Mensaje"; each MensajePage opened from the list receives this
        /// whole zone along with the tapped widget.
        /// </summary>
        WidgetZone bottomWidget;
        RespuestaLoginClass usuario;
        /// <summary>
        /// Set for the length of one like or unlike, including its server call, so repeated taps in
        /// that window are ignored.
        /// </summary>
        public bool likeBusy;

        public bool isPresented;

        public PortadaPage(RespuestaLoginClass usuario)
        {
            InitializeComponent();
            this.usuario = usuario;


            if (Device.RuntimePlatform == "iOS")
            {
                Title = AppResources.Portada;
            }
            // Both calls are async void, so the constructor returns before the content and photo
            // arrive; the regions fill in later.
            SetPortada();
            setPhoto();

            refreshView.RefreshCommand = new Command(OnRefresh);

            DependencyService.Get<IFirebaseAnalyticsService>()?.SetView("Portada", "");

            // Copies the new like count and state into the top item whose id matches, then redraws
            // the icon and count from whichever item the rotator currently shows.
            MessagingCenter.Subscribe<NoticiaPage, DaltaRa.Structure.Contenido>(this, "RefrescarContenido", (sender1, cont) =>
            {
                if (topWidget != null && topWidget.items != null)
                {
                    foreach (var item in topWidget.items)
                    {
                        if (item.idcontenido == cont.idContenido)
                        {
                            item.cantidadLikes = cont.cantidadLikes;
                            item.usuarioLike = cont.usuarioLike;
                            topLikeIcon.Source = topWidget.items[rotator.SelectedIndex].usuarioLike ? "like" : "dislike";
                            topCantidadLikes.Text = topWidget.items[rotator.SelectedIndex].cantidadLikes == 0 ? "" : topWidget.items[rotator.SelectedIndex].cantidadLikes.ToString();
                        }
                    }
                }
            });

            // Same update as the handler above, for changes sent by NoticiasRecientesPage.
            MessagingCenter.Subscribe<NoticiasRecientesPage, DaltaRa.Structure.Contenido>(this, "RefrescarContenido", (sender1, cont) =>
            {

                if (topWidget != null && topWidget.items != null)
                {
                    foreach (var item in topWidget.items)
                    {
                        if (item.idcontenido == cont.idContenido)
                        {
                            item.cantidadLikes = cont.cantidadLikes;
                            item.usuarioLike = cont.usuarioLike;
                            topLikeIcon.Source = topWidget.items[rotator.SelectedIndex].usuarioLike ? "like" : "dislike";
                            topCantidadLikes.Text = topWidget.items[rotator.SelectedIndex].cantidadLikes == 0 ? "" : topWidget.items[rotator.SelectedIndex].cantidadLikes.ToString();
                        }
                    }
                }

            });

            MessagingCenter.Subscribe<ProfilePage>(this, "ReloadImage", (sender) =>
            {
                setPhoto();

            });

        }

        /// <summary>
        /// Re-reads the user from FileManager so a photo changed on the profile page is picked up.
        /// On Android the photo is downloaded and turned into a toolbar icon through ISaveAndLoad,
        /// falling back to "user_icon" if that throws. On other platforms the icon is only set when
        /// there is no photo.
        /// </summary>
        private async void setPhoto()
        {
            usuario = FileManager.GetInfoUsuario();

            if (!string.IsNullOrEmpty(usuario?.loginUserInfo?.foto))
            {
                if (Device.RuntimePlatform == "Android")
                {
                    try
                    {
                        using (var httpClient = new HttpClient())
                        {
                            var imageBytes = await httpClient.GetByteArrayAsync(usuario.loginUserInfo.foto);
                            var uiIcon = DependencyService.Get<ISaveAndLoad>().setToolBarItem(imageBytes);

                            userIcon.IconImageSource = uiIcon.IconImageSource;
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

        public void OnRefresh()
        {
            SetPortada();

        }

        /// <summary>
        /// Stops the refresh spinner once the fetch finishes, success or not, and rebuilds the
        /// three regions only from a non-null result.
        /// </summary>
        async void SetPortada()
        {
            Portada portada = await ObtenerPortada();
            refreshView.IsRefreshing = false;

            if (portada != null)
            {
                this.portada = portada;
                SetTopWidget();
                SetBottomWidget();
                SetWidgetInferior();

            }

            // "Load" is sent even when the fetch failed and nothing was rebuilt.
            MessagingCenter.Send<PortadaPage>(this, "Load");
        }

        /// <summary>
        /// Requests API_URL + "Portadas/Mobile/{idEmpresa}/Hora/{local time as yyyy-MM-dd
        /// HH:mm:ss}"; for company 7 the path starts "Portadas/Mobile/7/Hora/". Only a 200 response
        /// is parsed, taking the "data" property of the JSON body; any other status gives null.
        /// </summary>
        async Task<Portada> ObtenerPortada()
        {
            var respuesta = await ServerClient.OperarMetodoGet(StaticData.API_URL + "Portadas/Mobile/" + usuario.loginUserInfo.idEmpresa.ToString() + "/Hora/" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));

            if (respuesta.statusCode == System.Net.HttpStatusCode.OK)
            {
                return JsonConvert.DeserializeObject<Portada>(JObject.Parse(respuesta.respuesta).GetValue("data").ToString(), StaticData.JSON_SETTINGS);
            }

            return null;
        }

        void SetTopWidget()
        {
            // Find returns null when no zone has this name, in which case the carousel is left as
            // it was.
            topWidget = portada.widgetZone.Find(w => w.widgetZoneNombre.Equals("Widget-Top"));

            if (topWidget != null)
            {
                // Only the "Carrusel" type rebuilds the rotator here.
                if (topWidget.tipoWidget.Equals("Carrusel"))
                {
                    SetCarousel(topWidget);
                }
                else if (topWidget.tipoWidget.Equals("Video"))
                {
                    SetVideo(topWidget);

                }
            }
        }

        void SetVideo(WidgetZone videoWidget)
        {
        }

        void SetWidgetInferior()
        {
            // The link grid is cleared even when the layout has no "Widget-Link" zone, so links
            // disappear rather than going stale.
            WidgetZone linksWidget = portada.widgetZone.Find(w => w.widgetZoneNombre.Equals("Widget-Link"));
            BottomLinks.Children.Clear();
            if (linksWidget != null)
            {
                // Places two images per row: item i goes to column 0 and item i+1 to column 1 of
                // row i/2. With 5 items, rows 0 and 1 are full and row 2 holds only item 4 in
                // column 0.
                for (int i = 0; i < linksWidget.items.Count; i += 2)
                {
                    Image image = GetImage(linksWidget.items[i]);
                    BottomLinks.Children.Add(image, 0, i / 2);

                    if (linksWidget.items.Count > i + 1)
                    {
                        Image image2 = GetImage(linksWidget.items[i + 1]);
                        BottomLinks.Children.Add(image2, 1, i / 2);

                    }
                }
            }
        }

        /// <summary>
        /// Builds a 100-unit-tall, aspect-fit link image whose tap logs an event with the widget's
        /// title and broadcasts "ActionSent" with the widget wrapped in an ItemInterno.
        /// </summary>
        Image GetImage(Widget widget)
        {
            Image img = new Image
            {
                Source = widget.imageUrl,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Aspect = Aspect.AspectFit,
                HeightRequest = 100
            };

            img.GestureRecognizers.Add(
                    new TapGestureRecognizer()
                    {
                        Command = new Command(() =>
                        {
                            AppCenterManager.setEvent("Clic Botón " + widget.titulo);
                            MessagingCenter.Send(Application.Current, "ActionSent", new ItemInterno(widget));

                        }),
                    });

            return img;
        }

        /// <summary>
        /// Rebuilds the rotator from scratch, adding one cached image and one white dot label per
        /// item, so the dot count always equals the item count. Selection is then reset to the
        /// first item, and the captions are written directly from it.
        /// </summary>
        void SetCarousel(WidgetZone carouselWidget)
        {
            collectionOfItems = new List<SfRotatorItem>();
            PointsContent.Children.Clear();
            foreach (Widget item in carouselWidget.items)
            {
                collectionOfItems.Add(new SfRotatorItem()
                {
                    ItemContent = new FFImageLoading.Forms.CachedImage()
                    {
                        Source = item.imageUrl,
                        HorizontalOptions = LayoutOptions.FillAndExpand,

                        HeightRequest = 250,
                        Aspect = Aspect.AspectFill

                    }
                });
                PointsContent.Children.Add(new Label() { Text = "●", TextColor = Color.White, FontSize = 14 });
            }
            rotator.ItemsSource = collectionOfItems;
            rotator.SelectedIndex = 0;
            TopTitle.Text = topWidget.items[rotator.SelectedIndex].titulo;
            // The month abbreviation follows the current culture.
            TopDate.Text = topWidget.items[rotator.SelectedIndex].fechaPublicacion.ToString("dd MMM - yyyy");
            topLikeIcon.Source = topWidget.items[rotator.SelectedIndex].usuarioLike ? "like" : "dislike";
            // A count of zero shows an empty label rather than "0".
            topCantidadLikes.Text = topWidget.items[rotator.SelectedIndex].cantidadLikes == 0 ? "" : topWidget.items[rotator.SelectedIndex].cantidadLikes.ToString();
        }


        void SetBottomWidget()
        {
            // Unlike the other zones, the message zone is chosen by widget type, not by zone name;
            // the list is cleared only when such a zone exists.
            bottomWidget = portada.widgetZone.Find(w => w.tipoWidget.Equals("Lista Mensaje"));

            if (bottomWidget != null)
            {
                ListaMensajesContent.Children.Clear();
                foreach (Widget widget in bottomWidget.items)
                {
                    AddMensaje(widget);
                }
            }


        }

        void AddMensaje(Widget widget)
        {
            // Each entry's tap logs the content id and asks for a MensajePage showing the tapped
            // message within its zone.
            MensajeStackLy mensajeStack = new MensajeStackLy(widget);
            mensajeStack.GestureRecognizers.Add(
                   new TapGestureRecognizer()
                   {
                       Command = new Command(() =>
                       {
                           AppCenterManager.setEvent("Clic Mensaje", widget.idcontenido);
                           MessagingCenter.Send<Application, Page>(Application.Current, "PushPage", new MensajePage(bottomWidget, widget,usuario));

                       })
                   });

            ListaMensajesContent.Children.Add(mensajeStack);
        }

        /// <summary>
        /// Refreshes the title, date and like display for the newly selected item when the index is
        /// within the top zone's items; any exception is caught and the captions stay as they were.
        /// </summary>
        void Rotator_SelectedIndexChanged(object sender, SelectedIndexChangedEventArgs e)
        {
            try
            {

                if (topWidget.items.Count > rotator.SelectedIndex)
                {
                    TopTitle.Text = topWidget.items[rotator.SelectedIndex].titulo;
                    TopDate.Text = topWidget.items[rotator.SelectedIndex].fechaPublicacion.ToString("dd MMM - yyyy");
                    topLikeIcon.Source = topWidget.items[rotator.SelectedIndex].usuarioLike ? "like" : "dislike";
                    topCantidadLikes.Text = topWidget.items[rotator.SelectedIndex].cantidadLikes == 0 ? "" : topWidget.items[rotator.SelectedIndex].cantidadLikes.ToString();

                }
            }
            catch (Exception)
            {

            }
        }

        private void BottomListView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            if (e != null)
            {
                // Tapped items that are not Widget instances are ignored.
                var widget = e.Item as Widget;
                if (widget != null)
                {
                    MessagingCenter.Send<Application, Page>(Application.Current, "PushPage", new MensajePage(bottomWidget, widget, usuario));
                    AppCenterManager.setEvent("Clic Mensaje", widget.idcontenido);
                }


            }
        }

        /// <summary>
        /// Opens the selected carousel item only when the rotator is visible and a top zone has
        /// loaded.
        /// </summary>
        private void TopWidget_Tapped(object sender, EventArgs e)
        {
            Widget widget = null;
            if (rotator.IsVisible && topWidget != null)
            {
                widget = topWidget.items[rotator.SelectedIndex];
            }

            if (widget != null)
            {
                MessagingCenter.Send<Application, Page>(Application.Current, "PushPage", new NoticiaPage(topWidget, widget, usuario));
                AppCenterManager.setEvent("Clic Noticia", widget.idcontenido);
            }
        }

        private void rotator_ItemTapped(object sender, EventArgs e)
        {
            try
            {
                Widget widget = null;
                if (rotator.IsVisible)
                {
                    widget = topWidget.items[rotator.SelectedIndex];

                }
                if (widget != null)
                {
                    MessagingCenter.Send<Application, Page>(Application.Current, "PushPage", new NoticiaPage(topWidget, widget, usuario));
                    AppCenterManager.setEvent("Clic Noticia", widget.idcontenido);
                }
            }
            catch
            {

            }
        }

        private void UserIcon_Clicked(object sender, EventArgs e)
        {
            AppCenterManager.setEvent("Clic Perfil");
            MessagingCenter.Send<Application, Page>(Application.Current, "PushPage", new ProfilePage(usuario));
        }

        private void Like_Tapped(object sender, EventArgs e)
        {
            SetLike();

        }

        /// <summary>
        /// Flips the like state and count of the selected top item locally first, then calls the
        /// server. For example, an item with 3 likes not liked by the user becomes 4 with the
        /// "like" icon and sends a POST; tapping again returns it to 3 with "dislike" and sends a
        /// DELETE. The index is captured before the await, so the server call and the broadcast use
        /// the item that was tapped even if the rotator moves meanwhile.
        /// </summary>
        private async void SetLike()
        {
            if (!likeBusy)
            {
                likeBusy = true;
                bool like = true;
                int selectedIndex = rotator.SelectedIndex;
                if (topWidget.items[selectedIndex].usuarioLike)
                {
                    AppCenterManager.setEvent("Clic Dislike Noticia", topWidget.items[selectedIndex].idcontenido);
                    topWidget.items[selectedIndex].cantidadLikes--;
                    like = false;

                }
                else
                {
                    AppCenterManager.setEvent("Clic Like Noticia", topWidget.items[selectedIndex].idcontenido);
                    topWidget.items[selectedIndex].cantidadLikes++;
                }

                topWidget.items[selectedIndex].usuarioLike = !topWidget.items[selectedIndex].usuarioLike;
                topLikeIcon.Source = topWidget.items[rotator.SelectedIndex].usuarioLike ? "like" : "dislike";
                topCantidadLikes.Text = topWidget.items[rotator.SelectedIndex].cantidadLikes == 0 ? "" : topWidget.items[rotator.SelectedIndex].cantidadLikes.ToString();

                // The server's response is not read, so the local state stays flipped whatever the
                // call returns.
                if (like)
                {
                    await ServerClient.OperarMetodoPost(StaticData.API_URL + "Comentarios/Like/Contenido/" + topWidget.items[selectedIndex].idcontenido.ToString(), "");
                }
                else
                {
                    await ServerClient.OperarMetodoDelete(StaticData.API_URL + "Comentarios/Like/Contenido/" + topWidget.items[selectedIndex].idcontenido.ToString());
                }
                // Sent with this page as sender; this page's own "RefrescarContenido"
                // subscriptions are typed to other sender pages, so they do not receive it.
                MessagingCenter.Send(this, "RefrescarContenido", topWidget.items[selectedIndex]);
                likeBusy = false;
            }


        }


        /// <summary>
        /// Asks for confirmation; the close service is called only when the "Cerrar" button is
        /// chosen.
        /// </summary>
        async void CerrarApp()
        {

            if (await DisplayAlert("¿Desea cerrar " + StaticData.NOMBE_APP + "?", "", "Cerrar", "Cancelar"))
            {
                DependencyService.Get<ICloseApplication>().closeApplication();
            }
        }

        /// <summary>
        /// Returning true consumes the back press so this page is never popped; leaving goes only
        /// through the confirmation dialog.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            CerrarApp();
            return true;
        }
    }
}
