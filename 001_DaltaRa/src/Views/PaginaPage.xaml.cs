/*
 * Loads one content item from the server for a page id and shows it: the main link picks either an
 * image rotator or a top video, and the item becomes the page's binding context. Both constructors
 * start loading at once and point the pull-to-refresh command back to the same loader.
 * GetContenidoAsync shows the progress dialog around a GET request and deserializes the response's
 * "data" member. Tapping the play icon toggles audio, with the audioPlay field tracking the
 * current state between taps.
 */
using FFImageLoading;
using FFImageLoading.Forms;
using HtmlAgilityPack;
using MediaManager;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using DaltaRa.Manager;
using DaltaRa.Structure;
using Refractored.XamForms.PullToRefresh;
using Syncfusion.SfRotator.XForms;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DaltaRa.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PaginaPage : ContentPage
    {
        bool audioPlay = false;
        Contenido contenido;
        RespuestaLoginClass usuario;
        /// <summary>
        /// Stays 0 when the one-argument constructor is used, so that request path ends in
        /// "Contenidos/Mobile/0".
        /// </summary>
        int paginaId;

        public PaginaPage(RespuestaLoginClass usuario)
        {
            InitializeComponent();
            this.usuario = usuario;
            // GetContenido is async void, so the constructor returns before the content arrives.
            GetContenido();

            Command refreshCommand = new Command(() => OnRefresh());
            refreshView.RefreshCommand = refreshCommand;
        }

        public PaginaPage(RespuestaLoginClass usuario, int paginaId)
        {
            InitializeComponent();
            this.usuario = usuario;
            this.paginaId = paginaId;
            // paginaId is assigned before loading starts because the request URL is built from it.
            GetContenido();

            Command refreshCommand = new Command(() => OnRefresh());
            refreshView.RefreshCommand = refreshCommand;
        }

        public void OnRefresh()
        {
            GetContenido();
        }

        public async void GetContenido()
        {
            try
            {
                contenido = await GetContenidoAsync();
                // The refresh indicator is cleared even when the result is null; a null result
                // leaves the current view unchanged.
                refreshView.IsRefreshing = false;
                if (contenido != null)
                {
                    var link = contenido.GetLinkPrincipal();
                    // No main link hides the whole header area; an image link fills the rotator,
                    // and a video link shows TopVideo instead. Any other link type leaves
                    // visibility as it was.
                    if (link == null)
                    {
                        rotator.IsVisible = false;
                        TopVideo.IsVisible = false;
                        MainLinkContent.IsVisible = false;
                    }
                    else if (link.idTipoLink == StaticValues.TipoLink.IMAGEN)
                    {
                        AddItemsToRotator(contenido);
                        rotator.IsVisible = true;
                        TopVideo.IsVisible = false;
                    }
                    else if (link.idTipoLink == StaticValues.TipoLink.VIDEO)
                    {
                        rotator.IsVisible = false;
                        TopVideo.IsVisible = true;
                        TopVideo.Source = link.valor;
                    }
                    contenido.link.Find(l => l.idTipoLink == StaticValues.TipoLink.AUDIO);
                    BindingContext = contenido;
                    var doc = new HtmlDocument();
                    doc.LoadHtml(contenido.cuerpo);
                    IFirebaseAnalyticsService firebaseAnalyticsService = DependencyService.Get<IFirebaseAnalyticsService>();
                    // The service can be null when the platform has no registered implementation,
                    // so analytics is optional.
                    if (firebaseAnalyticsService != null)
                    {
                        firebaseAnalyticsService.SetView("Mensaje", contenido.titulo);
                    }
                }
            }
            catch (Exception)
            {
                refreshView.IsRefreshing = false;
                await DisplayAlert("Se ha producido un error inesperado", "Favor vuelva a intentarlo más tarde", "Ok");
            }
        }

        /// <summary>
        /// Builds one full-width, 250-unit-high image item for each image link, in the order the
        /// links appear.
        /// </summary>
        void AddItemsToRotator(Contenido contenido)
        {
            List<SfRotatorItem> rotatorItems = new List<SfRotatorItem>();
            var enlacesImagenes = contenido.link.FindAll((l) => l.idTipoLink == StaticValues.TipoLink.IMAGEN);
            foreach (var item in enlacesImagenes)
            {
                rotatorItems.Add(new SfRotatorItem
                {
                    ItemContent = new Image
                    {
                        Source = item.valor,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        HeightRequest = 250,
                        Aspect = Aspect.AspectFill
                    }
                });
            }
            rotator.ItemsSource = rotatorItems;

            // With zero or one image, there is nothing to cycle through, so autoplay and the dot
            // indicators are turned off.
            if (enlacesImagenes.Count <= 1)
            {
                rotator.EnableAutoPlay = false;
                rotator.DotPlacement = DotPlacement.None;
            }

        }

        private async Task<Contenido> GetContenidoAsync()
        {
            ProgressDialog.IsVisible = true;
            RespuestaServer respuesta = await ServerClient.OperarMetodoGet(StaticValues.StaticData.API_URL + "Contenidos/Mobile/" + paginaId);
            ProgressDialog.IsVisible = false;

            // Only a 200 status is parsed; any other status returns null. JObject.GetValue returns
            // null when "data" is absent, and the ToString call then throws.
            if (respuesta.statusCode == HttpStatusCode.OK)
            {
                JObject json = JObject.Parse(respuesta.respuesta);

                return JsonConvert.DeserializeObject<Contenido>(json.GetValue("data").ToString(), StaticValues.StaticData.JSON_SETTINGS);
            }
            else
            {
                return null;
            }
        }

        private async void PlayIcon_Tapped(object sender, EventArgs e)
        {
            // The icon shows the action the next tap will take. If audio is playing, it switches
            // to play and pauses; otherwise it switches to pause and starts playback.
            PlayIcon.Source = audioPlay ? "play_icon" : "pause_icon";
            if (audioPlay)
                await CrossMediaManager.Current.Pause();
            else
                await CrossMediaManager.Current.Play("https://media.example/content/audio.mp3");
            // The flag flips only after the media call has completed.
            audioPlay = !audioPlay;
        }
    }
}
