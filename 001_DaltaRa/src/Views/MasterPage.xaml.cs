/*
 * Sets up the signed-in user's flyout shell. The constructor stores the login result and shows a
 * blank detail page, then starts async requests that save the user's profile attributes and the
 * current year's holidays to local storage. When the device has internet access, the detail
 * becomes a navigation page over MainPage, the menu is fetched and drawn, the push token is sent
 * to the server, and a MessagingCenter subscription turns opened notifications into pages sent
 * through the "PushPage" message. Menu taps are broadcast as "ActionSent" messages instead of
 * navigating here, and without internet the user can retry or close the app.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Plugin.FirebasePushNotification;
using DaltaRa.Controls;
using DaltaRa.GraphicStructure;
using DaltaRa.Manager;
using DaltaRa.StaticValues;
using DaltaRa.Structure;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DaltaRa.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MasterPage : MasterDetailPage
    {
        /// <summary>
        /// Login result given to the constructor; its loginUserInfo supplies the user id and
        /// company id for every request here, and getAtributosUsuario writes fetched attributes
        /// back into it before saving it.
        /// </summary>
        RespuestaLoginClass usuario;
        /// <summary>
        /// Every top-level row built by AddItem, in creation order; expand taps walk this list to
        /// collapse every row except the tapped one.
        /// </summary>
        List<BottomMenuItem> listaMenu = new List<BottomMenuItem>();

 

        public MasterPage(RespuestaLoginClass infoUsuario)
        {
            InitializeComponent();
      
            usuario = infoUsuario;

            NavigationPage.SetHasNavigationBar(this, false);

            // A blank page fills the detail area until CheckInternetConnection puts the real
            // navigation page in its place.
            Detail = new Page();
            Title = "Portada";


            DependencyService.Get<IFirebaseAnalyticsService>().SetUserId(usuario.loginUserInfo.userId);

            // When online this method has no await of its own, so the menu request starts and the
            // notification subscription exists before the constructor returns; when offline it
            // returns at the alert.
            CheckInternetConnection();

            // This call and the next are not awaited, so the constructor carries on from their
            // first await and their results land later, in either order.
            getAtributosUsuario();

            getListaFeriados();


            // Joins version and build, e.g. version 1.4 and build 12 show as "1.4 (12)".
            versionText.Text = VersionTracking.CurrentVersion + " (" + VersionTracking.CurrentBuild + ")";
        }

        async void getListaFeriados()
        {
            // The holiday endpoint takes the current year appended to its base URL and is called
            // without authentication.
            var respuesta = await ServerClient.OperarMetodoGetNoAuth(StaticData.FERIADOS_URL + DateTime.Now.Year.ToString());
            if (respuesta.statusCode == System.Net.HttpStatusCode.OK)
            {
                // Only an OK response is deserialized and handed to FileManager; any other status
                // makes this method write nothing.
                FileManager.WriteListFeriados(JsonConvert.DeserializeObject<List<FechaFeriado>>(respuesta.respuesta,StaticData.JSON_SETTINGS));
            }
        }


        async void getAtributosUsuario()
        {
            // Request body is a single property, {"IdUsuario": userId}.
            JObject body = new JObject();
            body.Add("IdUsuario", usuario.loginUserInfo.userId);
            var respuesta = await ServerClient.OperarMetodoPost(StaticData.API_CASINO + "PerfilUsuario/GetAll", body.ToString());
            if (respuesta.statusCode == System.Net.HttpStatusCode.OK)
            {
                JObject dato = JObject.Parse(respuesta.respuesta);
                // The attribute list sits under the response's "data" property, the same envelope
                // ObtenerMenu reads.
                var extraccion = dato.GetValue("data");

                List<Atributo> atributos = JsonConvert.DeserializeObject<List<Atributo>>(extraccion.ToString());

                // An empty list leaves the attributes that came with the login in place and skips
                // the save.
                if (atributos.Count > 0)
                {
                    usuario.loginUserInfo.atributos = atributos;

                    // The whole login object is stored again with the new attributes, so later
                    // loads of the user info include them.
                    FileManager.WriteInfoUsuario(JsonConvert.SerializeObject(usuario));
                }
            }
        }


        async void CheckInternetConnection()
        {            
            // Only full internet access counts; local or constrained access goes to the retry
            // alert.
            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                Detail = new NavigationPage(new MainPage(usuario));

                GetMenu();
           
                SetFirebase();

                // Keyed to sender type App and the message name; OnDisappearing removes it with
                // the same pair.
                MessagingCenter.Subscribe<App, Notificacion>(this, "NotificacionAbierta", async (sender, notificacion) =>
                {
                    if (notificacion != null)
                    {
                        if (notificacion.funcionalidad.Equals("2"))//Noticias
                        {
                            MessagingCenter.Send(this, "EnviarANoticiasRecientes");
                        }

                        // Code "10" splits on link: an empty link opens the message list, a
                        // non-empty one must parse as an integer message id, e.g. "57" opens
                        // message 57.
                        if (notificacion.funcionalidad.Equals("10") && string.IsNullOrEmpty(notificacion.link)) //Mensajes 
                        {                               
                           MessagingCenter.Send<Application, Page>(Application.Current, "PushPage", new PortadaMensajesPage(usuario));
                        }
                        if (notificacion.funcionalidad.Equals("10") && !string.IsNullOrEmpty(notificacion.link))//Mensajes link
                        {
                             AppCenterManager.setEvent("Notificación Mensaje ", int.Parse(notificacion.link));

                             MessagingCenter.Send<Application, Page>(Application.Current, "PushPage", new MensajePage(int.Parse(notificacion.link), usuario));
                        }


                        // Code "20" needs a link holding a news id; without one, nothing is
                        // opened.
                        if (notificacion.funcionalidad.Equals("20") && !string.IsNullOrEmpty(notificacion.link)) //Noticias
                        {                                
                            AppCenterManager.setEvent("Notificación Noticia ", int.Parse(notificacion.link));
                            MessagingCenter.Send<Application, Page>(Application.Current, "PushPage", new NoticiaPage(int.Parse(notificacion.link), usuario));
                        }
                        // Code "30" opens the calendar with the integer taken from link.
                        if (notificacion.funcionalidad.Equals("30") && !string.IsNullOrEmpty(notificacion.link))
                        {
                            MessagingCenter.Send<Application, Page>(Application.Current, "PushPage", new CalendarPage(usuario, int.Parse(notificacion.link)));
                        }

                    }
                });
            }
            else
            {
                // DisplayAlert returns true for "Reintentar", which runs the whole check again
                // and, if still offline, shows another alert; "Cerrar" closes the app through the
                // platform service.
                if (await DisplayAlert("No hay conexión a internet", "Conéctese a una red y luego vuelva a intentarlo", "Reintentar", "Cerrar"))
                    CheckInternetConnection();
                else
                    DependencyService.Get<ICloseApplication>().closeApplication();
   
            }
        }
        void SetFirebase()
        {
            try
            {               
                // The handler is attached before registering, so a token refresh raised during
                // registration is still sent.
                CrossFirebasePushNotification.Current.OnTokenRefresh += OnTokenUpdated;
                CrossFirebasePushNotification.Current.RegisterForPushNotifications();

                // A token the plugin already holds is sent at once, since no refresh event may
                // come for it.
                if (CrossFirebasePushNotification.Current.Token != null)
                {
                   ActualizarToken(CrossFirebasePushNotification.Current.Token);
                }        
            }
            catch (Exception)
            {
            }             
        }       

        async void GetMenu()
        {
            // ObtenerMenu returns null for any non-OK status, leaving the menu area empty.
            List<ItemMenu> menu = await ObtenerMenu();


            if (menu != null)
            {
                foreach (ItemMenu item in menu)
                {
                    // Only root items (parent id 0) get their own row, in the order the server
                    // sent them; children are drawn inside the parent's row by AddItem.
                    if(item.menuIdPadre == 0){
                        AddItem(item, menu);
                    }
                }
            }
        }

        void BuscarNotificacion()
        {
            try
            {
                // Reads a notification stored through ISaveAndLoad and routes it by its code, like
                // the subscription handler.
                Notificacion notificacion = DependencyService.Get<ISaveAndLoad>().GetNotificacion();

                if (notificacion != null)
                {
                    if (notificacion.funcionalidad.Equals("2"))//Noticias
                    {
                        MessagingCenter.Send(this, "EnviarANoticiasRecientes");
                    }

                    if (notificacion.funcionalidad.Equals("10") && string.IsNullOrEmpty(notificacion.link)) //Mensajes 
                    {
                        MessagingCenter.Send(Application.Current, "PushPage", new PortadaMensajesPage(usuario));
                    }
                    if (notificacion.funcionalidad.Equals("10") && !string.IsNullOrEmpty(notificacion.link))//Mensajes link
                    {
                        MessagingCenter.Send(Application.Current, "PushPage", new NoticiaPage(int.Parse(notificacion.link), usuario));
                    }


                    if (notificacion.funcionalidad.Equals("20") && !string.IsNullOrEmpty(notificacion.link)) //Noticias
                    {
                        MessagingCenter.Send(Application.Current, "PushPage", new NoticiaPage(int.Parse(notificacion.link), usuario));
                    }
                    if (notificacion.funcionalidad.Equals("30") && !string.IsNullOrEmpty(notificacion.link))
                    {
                        MessagingCenter.Send(Application.Current, "PushPage", new CalendarPage(usuario, int.Parse(notificacion.link)));
                    }
                }
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Builds one top-level row, wires its taps, records it in listaMenu and appends it to
        /// ItemsContent.
        /// </summary>
        void AddItem(ItemMenu item, List<ItemMenu> menu)
        {
            BottomMenuItem lyItem = new BottomMenuItem(item, menu);


            if (lyItem.itemsHijos != null && lyItem.itemsHijos.Count > 0)
            {
                //Se agrega el evento para expandir los hijos en caso de que los tenga


                TapGestureRecognizer tap = new TapGestureRecognizer();
                tap.Command = new Command(() =>
                {
                    lyItem.hijosContent.IsVisible = !lyItem.hijosContent.IsVisible;
                    // The icon follows the new state: "compress_icon" when children are shown,
                    // "expand_icon" when hidden.
                    lyItem.img.Source = lyItem.hijosContent.IsVisible ? "compress_icon" : "expand_icon";


                    foreach(BottomMenuItem lyItemAux in listaMenu)
                    {
                        // Rows are matched by menuId, so the tapped row keeps the state it just
                        // toggled while all others close.
                        if(lyItemAux.item.menuId != item.menuId)
                        {
                            lyItemAux.hijosContent.IsVisible = false;
                            lyItemAux.img.Source = "expand_icon";
                        }
                    }
                });

                lyItem.img.GestureRecognizers.Add(tap);


            }

            //Se agrega el evento para "accionar" el item


            TapGestureRecognizer tap2 = new TapGestureRecognizer();
            tap2.Command = new Command(() =>
            {
                // A row with children only expands or collapses, so the parent item itself never
                // sends ActionSent.
                if (lyItem.itemsHijos != null && lyItem.itemsHijos.Count > 0)
                {
                    lyItem.hijosContent.IsVisible = !lyItem.hijosContent.IsVisible;
                    lyItem.img.Source = lyItem.hijosContent.IsVisible ? "compress_icon" : "expand_icon";


                    foreach (BottomMenuItem lyItemAux in listaMenu)
                    {
                        if (lyItemAux.item.menuId != item.menuId)
                        {
                            lyItemAux.hijosContent.IsVisible = false;
                            lyItemAux.img.Source = "expand_icon";
                        }
                    }
                }
                else
                {
                    DependencyService.Get<IFirebaseAnalyticsService>()?.SetAction("Menu", item.nombre);
                    // The flyout is closed before the action is broadcast, so the chosen page
                    // appears without the menu covering it.
                    IsPresented = false;
                 
                     
                    AppCenterManager.setEvent("Clic Menu " + item.nombre);
                
             
                       // Navigation is left to whatever subscribes to "ActionSent" on the
                       // Application; ItemInterno wraps the chosen menu item.
                       MessagingCenter.Send(Application.Current, "ActionSent", new ItemInterno(item));
                }
            });
            lyItem.GestureRecognizers.Add(tap2);

            listaMenu.Add(lyItem);


            //Se agregan los hijos
            if (lyItem.itemsHijos != null && lyItem.itemsHijos.Count > 0)
            {
                foreach (ItemMenu itemHijo in lyItem.itemsHijos)
                {
                    // Only one level of children is drawn, because AddItemHijo builds a plain
                    // label row and does not recurse.
                    AddItemHijo(itemHijo, lyItem);
                }
            }

            //Se adjunta el item grafico al menu
            ItemsContent.Children.Add(lyItem);

           

        }

        /// <summary>
        /// Adds a child as a label row inside the parent's hijosContent; tapping it logs the click,
        /// closes the flyout and broadcasts the same ActionSent message as a top-level leaf.
        /// </summary>
        void AddItemHijo(ItemMenu hijo, BottomMenuItem lyItem)
        {
            StackLayout ly = new StackLayout();
            ly.Margin = new Thickness(0, 8, 0, 8);
            ly.Orientation = StackOrientation.Horizontal;
            ly.HorizontalOptions = LayoutOptions.FillAndExpand;
            ly.Children.Add(new Label { Text = hijo.nombre, FontSize = 17, TextColor = Color.White, HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.Center });

            TapGestureRecognizer tap = new TapGestureRecognizer();

            tap.Command = new Command(() =>
            {
              
                AppCenterManager.setEvent("Clic Menu " + hijo.nombre);
                IsPresented = false;
               

                MessagingCenter.Send(Application.Current, "ActionSent", new ItemInterno(hijo));
                
            });
            ly.GestureRecognizers.Add(tap);

            lyItem.hijosContent.Children.Add(ly);
        }

        
        /// <summary>
        /// Requests the left-hand mobile menu for the user's company, e.g. idEmpresa 3 gives the
        /// path ending in "Empresa/3", and returns the flat list of parents and children, or null
        /// on any non-OK status.
        /// </summary>
        async Task<List<ItemMenu>> ObtenerMenu()
        {
            var respuesta = await ServerClient.OperarMetodoGet(StaticData.API_URL + "Menus/Mobile/Left/Empresa/" + usuario.loginUserInfo.idEmpresa.ToString());
            if (respuesta.statusCode == System.Net.HttpStatusCode.OK)
            {
                JObject dato = JObject.Parse(respuesta.respuesta);
                var extraccion = dato.GetValue("data");

                return JsonConvert.DeserializeObject<List< ItemMenu>>(extraccion.ToString(), StaticData.JSON_SETTINGS);
            }

            return null;
        }

        /// <summary>
        /// Each social icon opens a fixed external address in the system's default handler.
        /// </summary>
        void YoutubeIcon_Clicked(object sender, EventArgs e)
        {
            Device.OpenUri(new Uri("https://www.youtube.com/user/ExampleOrganization"));
        }

        void LinkedinIcon_Clicked(object sender, EventArgs e)
        {
            Device.OpenUri(new Uri("https://www.linkedin.com/company/example-organization/"));
        }

        void FlickrIcon_Clicked(object sender, EventArgs e)
        {
            Device.OpenUri(new Uri("https://www.flickr.com/photos/exampleorganization/"));
        }

        void TwitterIcon_Clicked(object sender, EventArgs e)
        {
            Device.OpenUri(new Uri("https://twitter.com/exampleorganization"));
        }



        /// <summary>
        /// Logs the token locally, then posts {UserId, DeviceToken} so the server can address
        /// pushes to this device; the response is not read.
        /// </summary>
        async void ActualizarToken(string newToken)
        {
            DependencyService.Get<ISaveAndLoad>().LogText("Token: " + newToken);

            JObject body = new JObject();
            body.Add("UserId", usuario.loginUserInfo.userId);
            body.Add("DeviceToken", newToken);
            var respuesta = await ServerClient.OperarMetodoPost(StaticData.API_URL + "Usuarios/UpdateToketDevice", body.ToString());

        }
        async void OnTokenUpdated(Object o, FirebasePushNotificationTokenEventArgs p)
        {
            
            // Null tokens from the plugin are skipped, so the server only receives actual token
            // values.
            if (p.Token != null)
            {
                ActualizarToken(p.Token);
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // It also disappears while the app is in the background; its push handlers go only when
            // a sign-out or an expired session puts another page in its place.
            if (Application.Current.MainPage == this || Application.Current.MainPage == Parent) return;
            // CrossFirebasePushNotification.Current is a static instance, so without this removal
            // it would keep calling this page's handler for the previous user.
            CrossFirebasePushNotification.Current.OnTokenRefresh -= OnTokenUpdated;
            MessagingCenter.Unsubscribe<App, Notificacion>(this, "NotificacionAbierta");
        }
    }
}
