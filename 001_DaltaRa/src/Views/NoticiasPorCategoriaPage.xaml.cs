/*
 * Shows one category's content items as an endlessly scrolling list, loaded page by page from the
 * server. SetContenidos drives every load: the constructor, pull-to-refresh and LoadMore all call
 * it, and it appends what GetContenidosAsync fetches to the shared contenidos collection.
 * numeroPagina and cantidadPaginas hold the paging state, and the server's pagination block
 * overwrites both after each successful request. Indicator2 doubles as a busy flag, so a next page
 * is requested only after the previous one has returned. Taps and the profile button open other
 * pages through the "PushPage" message.
 */
namespace DaltaRa.Views
{
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using DaltaRa.Manager;
    using DaltaRa.Resources;
    using DaltaRa.Structure;
    using System;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Threading.Tasks;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NoticiasPorCategoriaPage : ContentPage
    {
        int numeroPagina = 1;
        private RespuestaLoginClass usuario;
        private double previousScrollPosition;
        private int idCategoria;
        /// <summary>
        /// Zero until the first response arrives, so LoadMore asks for nothing before then.
        /// </summary>
        private int cantidadPaginas;
        public ObservableCollection<Contenido> contenidos = new ObservableCollection<Contenido>();
        public NoticiasPorCategoriaPage(RespuestaLoginClass usuario, int idCategoria, string nombreVista)
        {
            InitializeComponent();
            this.usuario = usuario;
            this.idCategoria = idCategoria;
            Title = nombreVista;
            ProgressDialog.IsVisible = true;           
            SetContenidos();

            NoticiasListView.RefreshCommand = new Command(RefreshContenidos);

        }

        /// <summary>
        /// Pull-to-refresh: clearing the list and going back to page 1 makes the reload replace the
        /// list instead of appending duplicates.
        /// </summary>
        private void RefreshContenidos()
        {
            ProgressDialog.IsVisible = true;
            contenidos.Clear();
            numeroPagina = 1;
            SetContenidos();
        }

        private void LoadMore()
        {
            if (!Indicator2.IsVisible)
            {
                // Example: after page 2 of 3, page 3 is loaded; at page 3 of 3 nothing more is
                // requested.
                if (numeroPagina < cantidadPaginas)
                {
                    Indicator2.IsVisible = true;
                    numeroPagina = numeroPagina + 1;
                    SetContenidos();
                }
            }
        }

        /// <summary>
        /// async void, so callers do not wait for it; any failure, including a null result from
        /// GetContenidosAsync that makes the loop throw, ends in the catch with the indicators
        /// hidden and an alert.
        /// </summary>
        private async void SetContenidos()
        {
            try
            {
                var cContenidos = await GetContenidosAsync();     
                foreach (var item in cContenidos)
                {
                    contenidos.Add(item);
                }
                BindingContext = contenidos;
                NoticiasListView.IsRefreshing = false;
            }
            catch (Exception)
            {
                NoticiasListView.IsRefreshing = false;
                ProgressDialog.IsVisible = false;
                Indicator2.IsVisible = false;
                await DisplayAlert("Se ha producido un error inesperado", "Favor vuelva a intentarlo más tarde", "Ok");
            }
        }

        private async Task<ObservableCollection<Contenido>> GetContenidosAsync()
        {
            RespuestaServer respuesta = await ServerClient.OperarMetodoGet(StaticValues.StaticData.API_URL + "ContenidosPorPagina/Mobile/Empresa/"+ usuario.loginUserInfo.idEmpresa.ToString() + "/TipoContenido/1/NumeroPagina/" + numeroPagina.ToString() + "/IdCategoria/" + idCategoria.ToString());
            // Both indicators are hidden as soon as the server answers, whatever its status, which
            // reopens the guard in LoadMore.
            ProgressDialog.IsVisible = false;
            Indicator2.IsVisible = false;
            if (respuesta.statusCode == System.Net.HttpStatusCode.OK)
            {
                JObject json = JObject.Parse(respuesta.respuesta);
                PaginacionClass paginationData = JsonConvert.DeserializeObject<PaginacionClass>(json.GetValue("pagination").ToString(), StaticValues.StaticData.JSON_SETTINGS);
                cantidadPaginas = paginationData.pageTotal;
                // The page number is taken back from the server, so local paging follows its
                // answer rather than the value that was requested.
                numeroPagina = paginationData.pageNumber;
                return JsonConvert.DeserializeObject<ObservableCollection<Contenido>>(json.GetValue("data").ToString(), StaticValues.StaticData.JSON_SETTINGS);
            }
            else
            {
                return null;
            }
        }

        private void NoticiasListView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            Contenido selectedContent = e.Item as Contenido;
            if (selectedContent != null)
            {
                AppCenterManager.setEvent("Clic Noticia", selectedContent.idContenido);
                MessagingCenter.Send<Application, Page>(Application.Current, "PushPage", new NoticiaPage(selectedContent, usuario));
            }
        }

        private void UserIcon_Clicked(object sender, EventArgs e)
        {
            AppCenterManager.setEvent("Clic Perfil");
            MessagingCenter.Send<Application, Page>(Application.Current, "PushPage", new ProfilePage(usuario));
        }

        protected override void OnAppearing()
        {
            // The null-conditional call skips analytics when no service is registered on the
            // platform.
            DependencyService.Get<IFirebaseAnalyticsService>()?.SetView("Noticias Por Categoria", Title);
        }

        void OnScrolled(object sender, ScrolledEventArgs e)
        {
        }

        private void NoticiasListView_ItemAppearing(object sender, ItemVisibilityEventArgs e)
        {
            try
            {
                // Reaching the last item triggers the next page; Last throws on an empty list, and
                // the empty catch ignores that.
                if (e.Item == NoticiasListView.ItemsSource.OfType<Contenido>().Last())
                {

                    LoadMore();
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
