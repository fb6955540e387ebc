/*
 * Builds the signed-in tabbed screen with four tabs, each created from the login response passed
 * to the constructor. The constructor sets colours, creates the tabs and subscribes to
 * MessagingCenter messages. Those messages let other pages and the Application switch tabs, push
 * pages onto this page's navigation stack, route "ActionSent" items to detail pages, or force a
 * logout. The tab fields are shared by the subscription handlers, the private helpers and the
 * page-change override, which compare against them by reference to set titles and log AppCenter
 * events.
 */
using System;
using DaltaRa.Manager;
using DaltaRa.Views.Solicitudes;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DaltaRa.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MainPage : TabbedPage
    {
        /// <summary>
        /// On iOS each tab field holds a NavigationPage wrapping the content page; on other
        /// platforms it holds the content page itself, so a type check sees the wrapper on iOS.
        /// </summary>
        private Page portadaPage;
        private Page calendarPage;
        private Page noticiasPage;
        private Page contactosPage;

        /// <summary>
        /// Login response kept for pages created after construction, such as those pushed by the
        /// "ActionSent" handler.
        /// </summary>
        private RespuestaLoginClass usuario;
        
        public MainPage(RespuestaLoginClass infoUsuario)
        {
            InitializeComponent();
            usuario = infoUsuario;



            this.BarBackgroundColor = Color.FromHex(DaltaRa.Resources.AppColors.botonera_inferior);
            
            this.SelectedTabColor = Color.White;
            this.UnselectedTabColor = Color.FromHex("#2A2A2A");

            // A "Logout" message from the Application clears the stored user info, shows the
            // expiry alert, awaits SignOut and only then replaces the app's MainPage; any
            // exception in that sequence is swallowed.
            MessagingCenter.Subscribe<Application>(this, "Logout", (sender1) => {
            Device.BeginInvokeOnMainThread(async () => {
                try {
                    
                   
                    FileManager.WriteInfoUsuario("");
                    await DisplayAlert("Su sesión ha expirado", "Favor vuelva a iniciar sesión", "Ok");
                    await ((App)Application.Current).SignOut();
               
                      
                    if (Device.RuntimePlatform == Device.iOS)
                    {
                        // On iOS PublicMasterPage becomes the root directly; elsewhere it is
                        // wrapped in a NavigationPage.
                        App.Current.MainPage = new PublicMasterPage();
                    }
                    else
                    {
                        App.Current.MainPage = new NavigationPage(new PublicMasterPage());
                    }
                    
                } catch (Exception) {}

            });
            }
            );

            // Sets the title from the selected child's runtime type, so only children whose type
            // is exactly one of these four get a title here.
            this.CurrentPageChanged += (object o, EventArgs e) => {
                if (this.CurrentPage.GetType() == typeof(PortadaPage)) { this.Title = "Portada"; }
                if (this.CurrentPage.GetType() == typeof(CalendarPage)) { this.Title = "Calendario"; }
                if (this.CurrentPage.GetType() == typeof(NoticiasRecientesPage)) { this.Title = "Mensajes Recientes"; }
                if (this.CurrentPage.GetType() == typeof(ContactosPage)) { this.Title = "Contactos"; }
            };

            // Hides the outer navigation bar on iOS, where each tab gets its own NavigationPage
            // instead.
            if (Device.RuntimePlatform == Device.iOS)
            {
                NavigationPage.SetHasNavigationBar(this, false);
            }

            this.Title = "Portada";
            if (Device.RuntimePlatform == Device.iOS)
            {
                portadaPage = new NavigationPage(new PortadaPage(infoUsuario));
                calendarPage = new NavigationPage(new CalendarPage(infoUsuario));
                noticiasPage = new NavigationPage(new PortadaMensajesPage(infoUsuario));
                contactosPage = new NavigationPage(new ContactosPage(infoUsuario));
            }
            else
            {
                portadaPage = new PortadaPage(infoUsuario);
                calendarPage = new CalendarPage(infoUsuario);
                noticiasPage = new PortadaMensajesPage(infoUsuario);
                contactosPage = new ContactosPage(infoUsuario);
            }
            

            // The icon is set on the object added to Children, which is the wrapper on iOS, so the
            // tab bar shows it on every platform.
            portadaPage.IconImageSource = "tabbed_home.png";
            calendarPage.IconImageSource = "tabbed_calendar.png";
            noticiasPage.IconImageSource = "tabbed_noticias.png";
            contactosPage.IconImageSource = "tabbed_contacts.png";

            // Tabs are added in the order portada, contactos, noticias, calendar, which differs
            // from the order they were built.
            Children.Add(portadaPage);
            Children.Add(contactosPage);
            Children.Add(noticiasPage);
            Children.Add(calendarPage);
            SelectedItem = portadaPage;

             // Selecting portada first means the final assignment to the target tab is always a
             // change: if the target was already current, selection moves away and back, so the
             // page-change handling still runs.
             MessagingCenter.Subscribe<MensajePage>(this, "EnviarANoticiasRecientes", (sender1) =>
            {
                SelectedItem = portadaPage;
                SelectedItem = noticiasPage;
            });
            MessagingCenter.Subscribe<MasterPage>(this, "EnviarANoticiasRecientes", (sender1) =>
            {
                SelectedItem = portadaPage;
                SelectedItem = noticiasPage;
            });
            MessagingCenter.Subscribe<NoticiaPage>(this, "EnviarANoticiasRecientes", (sender1) =>
            {
                SelectedItem = portadaPage;
                SelectedItem = noticiasPage;
            });

            MessagingCenter.Subscribe<PortadaPage>(this, "EnviarAContactos", (sender1) =>
            {
                SelectedItem = portadaPage;
                SelectedItem = contactosPage;
            });

            // Pushes a page supplied by the Application onto this page's stack. The parent is
            // cleared first so a page already attached elsewhere can be pushed. Failures are
            // ignored.
            MessagingCenter.Subscribe<Application, Xamarin.Forms.Page>(this, "PushPage", (sender1, page) => {
                Device.BeginInvokeOnMainThread(async () => {
                    try{
                        page.Parent = null;
                        await Navigation.PushAsync(page, true);
                    }catch(Exception){}
                });
            });

            // Routes an item by tipoItem and funcionalidad. Several if blocks are checked in turn,
            // not an else-if chain, but each code matches at most one block. A null tipoItem, or a
            // link that Int32.Parse cannot read, throws inside the try and is swallowed, so
            // nothing opens.
            MessagingCenter.Subscribe<Application, ItemInterno>(this, "ActionSent", (sender1, item) =>
            {
                Device.BeginInvokeOnMainThread(async () => 
                {
                    try {
                        if(item.tipoItem.Equals("Interno"))
                        {
                            if(item.funcionalidad == 2)
                            {
                                EnviarNoticiasRecientes();
                            }
                            // Code 10 opens the message list when link is empty, or one
                            // NoticiaPage when link holds a numeric id.
                            if(item.funcionalidad == 10 && string.IsNullOrEmpty(item.link))
                            {
                                PushNewPage(new PortadaMensajesPage(usuario));
                            }
                            if(item.funcionalidad == 10 && !string.IsNullOrEmpty(item.link))
                            {
                                PushNewPage(new NoticiaPage(Int32.Parse(item.link), usuario));
                            }
                            if(item.funcionalidad == 20 && !string.IsNullOrEmpty(item.link))
                            {
                                PushNewPage(new PaginaPage(usuario, Int32.Parse(item.link)));
                            }
                            if(item.funcionalidad == 30 && !string.IsNullOrEmpty(item.link))
                            {
                                PushNewPage(new CalendarPage(usuario, Int32.Parse(item.link)));
                            }
                            if(item.funcionalidad == 40 && !string.IsNullOrEmpty(item.link))
                            {
                                EnviarContactos();
                            }
                            // Code 60 is one of the few cases that do not require a link; it
                            // passes only the item name.
                            if(item.funcionalidad == 60)
                            {
                                PushNewPage(new DocumentosPage(usuario, item.nombre));
                            }
                            if(item.funcionalidad == 70 && !string.IsNullOrEmpty(item.link))
                            {
                                PushNewPage(new BukPage(usuario, item.link, item.nombre));
                            }
                            if(item.funcionalidad == 80 && !string.IsNullOrEmpty(item.link))
                            {
                                PushNewPage(new NoticiasPorCategoriaPage(usuario, Int32.Parse(item.link), item.nombre));
                            }
                            if(item.funcionalidad == 100 && !string.IsNullOrEmpty(item.link))
                            {
                                PushNewPage(new ImagePage(usuario, item.link, item.nombre));
                            }
                            if(item.funcionalidad == 400 )
                            {
                                PushNewPage(new ListadoTicketsPage(usuario));
                            }
                            if(item.funcionalidad == 500 )
                            {
                                PushNewPage(new TiposSolicitudesPage(usuario));

                            }
                            if(item.funcionalidad == 501 )
                            {
                                PushNewPage(new ListaSolicitudesJefaturaPage(usuario));
                            
                            }
                            if(item.funcionalidad == 502 )
                            {
                                PushNewPage(new ListaSolicitudesPage(usuario));

                            }

                        }
                        else 
                        {
                            // Non-internal items open in a WebViewPage only when the lower-cased
                            // link contains "http"; other links are ignored.
                            if(item.link != null && item.link.ToLower().Contains("http"))
                            {
                                PushNewPage(new WebViewPage(item.link, item.nombre));
                            }
                        }
                    }
                        catch(Exception) { }
                });
            });
            // The view is logged only when the current platform has registered an analytics
            // implementation.
            IFirebaseAnalyticsService instancia = DependencyService.Get<IFirebaseAnalyticsService>();
            if (instancia != null)
                instancia.SetView("Portada", "");
        }
        /// <summary>
        /// Switches tabs only when the noticias tab is itself a NoticiasRecientesPage; otherwise a
        /// new NoticiasRecientesPage is pushed onto the stack.
        /// </summary>
        private void EnviarNoticiasRecientes()
        {
            if (noticiasPage.GetType() == typeof(NoticiasRecientesPage))
            {
                SelectedItem = portadaPage;
                SelectedItem = noticiasPage;
            }
            else 
            {
                PushNewPage(new NoticiasRecientesPage(usuario));
            }
        }

        /// <summary>
        /// Uses the same select-portada-then-target sequence as the "EnviarAContactos"
        /// subscription.
        /// </summary>
        private void EnviarContactos()
        {
            SelectedItem = portadaPage;
            SelectedItem = contactosPage;
        }

        /// <summary>
        /// Returns to the caller at the first await, so a failure inside PushAsync is not caught by
        /// the callers' try blocks.
        /// </summary>
        private async void PushNewPage(Page page)
        {
            page.Parent = null;
            await Navigation.PushAsync(page, true);
        }

        /// <summary>
        /// Compares CurrentPage to the stored tab objects by reference, so on iOS it matches the
        /// NavigationPage wrappers. Each tab logs its own AppCenter event.
        /// </summary>
        protected override void OnCurrentPageChanged()
        {
            base.OnCurrentPageChanged();
            IFirebaseAnalyticsService instanciaAnalytics = DependencyService.Get<IFirebaseAnalyticsService>();
                
            if(CurrentPage == portadaPage){

                AppCenterManager.setEvent("Carga Portada");

            } else if ( CurrentPage == noticiasPage){

                AppCenterManager.setEvent("Clic Botonera Mensajes Recientes");

            } else if ( CurrentPage == calendarPage){

                AppCenterManager.setEvent("Clic Botonera Calendario");

            } else if ( CurrentPage == contactosPage){

                AppCenterManager.setEvent("Clic Botonera Contactos");

            }

            // On Android the title is set here by reference, in addition to the type-based handler
            // registered in the constructor.
            if (Device.RuntimePlatform == Device.Android)
            {
                if (CurrentPage == portadaPage) { this.Title = "Portada"; }
                else if (CurrentPage == noticiasPage) { this.Title = "Mensajes Recientes"; }
                else if (CurrentPage == calendarPage) { this.Title = "Calendario"; }
                else if (CurrentPage == contactosPage) { this.Title = "Contactos"; }
            }
        }

        /// <summary>
        /// Each time the tabbed page appears, any media playing through MediaManager is stopped;
        /// errors from Stop are ignored.
        /// </summary>
        protected override void OnAppearing()
        {
            try{
                MediaManager.CrossMediaManager.Current.Stop();
            }catch(Exception){}
            
        }
    }
}
