/*
 * Shows one content item fetched from the server by its id: a header image rotator or video,
 * optional audio played through the shared CrossMediaManager player, a "see more" link, a PDF
 * link, the comment list and a like toggle. Each constructor stores idContenido and usuario and
 * calls GetContenido. Each then subscribes to the "RefreshComentarios" message to reload, wires
 * pull-to-refresh to OnRefresh and attaches the media manager handlers. GetContenido replaces the
 * contenido field on every load and shows or hides each section from the item's links; the tap
 * handlers then read that field. OnDisappearing detaches the handlers and the subscription once
 * the page has left the navigation stack.
 */
using QRCoder;
using DaltaRa.Controls;
using DaltaRa.GraphicStructure;
using DaltaRa.Manager;
using DaltaRa.Resources;
using DaltaRa.Structure;
using DaltaRa.StaticValues;
using Refractored.XamForms.PullToRefresh;
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;
using HtmlAgilityPack;
using MediaManager;
using MediaManager.Library;
using MediaManager.Player;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Syncfusion.SfRotator.XForms;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Shapes;
using Xamarin.Forms.Xaml;

namespace DaltaRa.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NoticiaPage : ContentPage
	{
        Widget widget;
		/// <summary>
		/// Tracks whether the audio is playing; State_CHanged sets it from the player state on
		/// Android and iOS, and PlayIcon_Tapped flips it.
		/// </summary>
		bool audioPlay = true;
		bool esVideo;
        DaltaRa.Structure.Contenido contenido;
		bool videoPlay = true;
		bool isPresented = true;
        RespuestaLoginClass usuario;
        Link audioLink;
        Link linkPdf;
        int idContenido;
        /// <summary>
        /// Set while a like or unlike request is in flight so repeated taps are ignored until it
        /// finishes.
        /// </summary>
        public bool likeBusy = false;
        public IMediaItem mediaItem;                
        Link linkPrincipal;

        /// <summary>
        /// Takes the content id from widget.idcontenido; the content itself is always fetched from
        /// the server.
        /// </summary>
        public NoticiaPage(WidgetZone widgetZone, Widget widget, RespuestaLoginClass usuario)
        {
            try
            {
                InitializeComponent();
                this.widget = widget;
                this.usuario = usuario;
                idContenido = widget.idcontenido;
                // GetContenido is async void and returns at its first await, so the subscriptions
                // below are attached before the content arrives, and its errors are handled by its
                // own catch, not this one.
                GetContenido();
                // NuevoComentarioPage sends this message after posting, and a full reload makes
                // the new comment appear.
                Xamarin.Forms.MessagingCenter.Subscribe<NuevoComentarioPage>(this, "RefreshComentarios", (sender1) =>
                {
                    GetContenido();
                });
                Command refresh = new Command(OnRefresh);
                refreshView.RefreshCommand = refresh;
                // CrossMediaManager.Current is one shared player, so these handlers must be
                // removed in OnDisappearing or they keep firing for this page.
                CrossMediaManager.Current.StateChanged += State_CHanged;
				CrossMediaManager.Current.PropertyChanged += Current_MediaItemChanged;
                CrossMediaManager.Current.MediaItemChanged += Current_MediaItemChanged;
            }
            catch (Exception e)
            {

            }
        }

        /// <summary>
        /// The passed contenido is only a starting value: GetContenido re-fetches the item by
        /// idContenido and overwrites the field when the request completes.
        /// </summary>
        public NoticiaPage(DaltaRa.Structure.Contenido contenido, RespuestaLoginClass usuario)
        {
            try
            {
                InitializeComponent();
                this.contenido = contenido;
                idContenido = contenido.idContenido;
                this.usuario = usuario;
                HtmlDocument doc = new HtmlDocument();
                doc.LoadHtml(contenido.cuerpo);
                GetContenido();
                Xamarin.Forms.MessagingCenter.Subscribe<NuevoComentarioPage>(this, "RefreshComentarios", (sender1) =>
                {
                    GetContenido();
                });
                Command refresh = new Command(OnRefresh);
                refreshView.RefreshCommand = refresh;
                
                CrossMediaManager.Current.PropertyChanged += Current_MediaItemChanged;
                CrossMediaManager.Current.MediaItemChanged += Current_MediaItemChanged;
                CrossMediaManager.Current.StateChanged += State_CHanged;
            }
            catch (Exception e)
            {

            }
        }

        /// <summary>
        /// Used by VerMas_Tapped to open a related item from its numeric id.
        /// </summary>
        public NoticiaPage(int contenidoId, RespuestaLoginClass usuario)
        {
            try
            {
                InitializeComponent();
                idContenido = contenidoId;
                this.usuario = usuario;                
                GetContenido();
                Xamarin.Forms.MessagingCenter.Subscribe<NuevoComentarioPage>(this, "RefreshComentarios", (sender1) =>
                {
                    GetContenido();
                });
                Command refresh = new Command(OnRefresh);
                refreshView.RefreshCommand = refresh;
                
                CrossMediaManager.Current.PropertyChanged += Current_MediaItemChanged;
                CrossMediaManager.Current.MediaItemChanged += Current_MediaItemChanged;
                CrossMediaManager.Current.StateChanged += State_CHanged;
            }
            catch (Exception e)
            {

            }
        }

        /// <summary>
        /// Only on Android and iOS is the play icon synced to the real player state. The duration
        /// is split into minutes and seconds, e.g. 125 s gives Floor(125/60)=2 and Floor(125%60)=5,
        /// shown as "2 min 5 seg"; a zero duration leaves the previous text.
        /// </summary>
        private void State_CHanged(object sender, EventArgs e)
        {
            try
            {
                if (Device.RuntimePlatform == "Android" || Device.RuntimePlatform == "iOS")
                {
                    if (CrossMediaManager.Current.State == MediaPlayerState.Playing)
                    {
                        audioPlay = true;
                        PlayIcon.Source = "pause_icon";
                    }
                    else
                    {
                        audioPlay = false;
                        PlayIcon.Source = "play_icon";
                    }
                }
                var timeSpan = CrossMediaManager.Current.Duration.TotalSeconds;
                var minutes = Math.Floor(timeSpan / 60);
                var seconds = Math.Floor(timeSpan % 60);
                if (timeSpan > 0)
                {
                    TiempoText.Text = minutes.ToString() + " min " + seconds.ToString() + " seg";
                }
            }
            catch (Exception ex)
            {

            }
        }

		/// <summary>
		/// Attached to both PropertyChanged and MediaItemChanged, so it runs on any player property
		/// change and refreshes the duration text with the same formatting as State_CHanged.
		/// </summary>
		private void Current_MediaItemChanged(object sender, EventArgs e)
		{            
            var timeSpan = CrossMediaManager.Current.Duration.TotalSeconds;            
            var minutes = Math.Floor(timeSpan / 60);
            var seconds = Math.Floor(timeSpan % 60);
            if (timeSpan > 0)
            {
                TiempoText.Text = minutes.ToString() + " min " + seconds.ToString() + " seg";
            }
        }
        
        /// <summary>
        /// Pull-to-refresh command; GetContenido clears IsRefreshing once the request returns.
        /// </summary>
        public void OnRefresh()
        {
            GetContenido();
        }

        #region pagina_completa
        /// <summary>
        /// Fills the header rotator with the item's image links, each shown 250 high and cropped to
        /// fill.
        /// </summary>
        void AddItemsToRotator(Contenido contenido)
        {
            List<SfRotatorItem> items = new List<SfRotatorItem>();
            List<Link> imagenes = contenido.link.FindAll(l => l.idTipoLink == TipoLink.IMAGEN);
            // The image with orden 1 is left out unless it is the only one: images with orden 1,
            // 2, 3 give a rotator of 2 and 3, while a single image of orden 1 is kept.
            List<Link> linkImage = imagenes.FindAll(l => l.orden != 1 || imagenes.Count == 1);

            foreach (Link link in linkImage)
            {
                items.Add(new Syncfusion.SfRotator.XForms.SfRotatorItem
                {
                    ItemContent = new Image
                    {
                        Source = link.valor,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        HeightRequest = 250,
                        Aspect = Xamarin.Forms.Aspect.AspectFill
                    }
                });
            }

            rotator.ItemsSource = items;

            // With zero or one items there is nothing to cycle, so autoplay and the page dots are
            // turned off.
            if (linkImage.Count <= 1)
            {
                rotator.EnableAutoPlay = false;
                rotator.DotPlacement = DotPlacement.None;
            }
        }

        /// <summary>
        /// Decides whether the "see more" section shows, using the first external or internal link,
        /// and sets its button text as a side effect. External links always show; internal links
        /// show only for the mime codes VerMas_Tapped can act on.
        /// </summary>
        bool VerMasContentVisibible()
        {
            Link Vermas = contenido.link?.Find(l => l.idTipoLink == TipoLink.LINK_EXTERNO || l.idTipoLink == TipoLink.LINK_INTERNO);
            if (Vermas != null)
            {
                if (Vermas.nombreLink != null)
                {
                    VerMasText.Text = Vermas.nombreLink;
                }
                if (Vermas.idTipoLink == TipoLink.LINK_EXTERNO)
                {
                    return true;
                }
                else
                {
                    // mime is compared with Equals, so a null mime throws here; inside
                    // GetContenido that lands in its catch and the error alert.
                    if (Vermas.mime.Equals("") && !String.IsNullOrEmpty(Vermas.valor))
                    {
                        return true;                        
                    }
                    if (Vermas.mime.Equals("10"))
                    {
                        return true;
                    }
                    if (Vermas.mime.Equals("2"))
                    {
                        return true;                        
                    }
                    if (Vermas.mime.Equals("20") && !String.IsNullOrEmpty(Vermas.valor))
                    {
                        return true;
                    }
                    if (Vermas.mime.Equals("30") && !String.IsNullOrEmpty(Vermas.valor))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Loads the item, then sets up the page: header media, audio, see-more, PDF, binding,
        /// comments and analytics. A null result or any exception ends in the same error alert.
        /// </summary>
        public async void GetContenido()
        {
            try
            {
                contenido = await GetContenidoAsync();
                // Cleared right after the request so the pull-to-refresh spinner stops whether or
                // not data came back.
                refreshView.IsRefreshing = false;
                esVideo = false;
                if (contenido != null)
                {                                    
                    linkPrincipal = contenido.GetLinkPrincipal();
                    audioLink = contenido.link.Find(l => l.idTipoLink == TipoLink.AUDIO);                        
                    // The main link picks the header: none hides both rotator and video, an image
                    // fills the rotator, a video goes to the TopVideo player with autoplay on.
                    if (linkPrincipal == null)
                    {                        
                        rotator.IsVisible = false;
                        TopVideo.IsVisible = false;
                    }                    
                    else if (linkPrincipal.idTipoLink == TipoLink.IMAGEN)
                    {                        
                        AddItemsToRotator(contenido);
                        rotator.IsVisible = true;
                        TopVideo.IsVisible = false;
                    }
                    else if (linkPrincipal.idTipoLink == TipoLink.VIDEO)
                    {                                                
						CrossMediaManager.Current.AutoPlay = true;
                        rotator.IsVisible = false;
						TopVideo.IsVisible = true;
						TopVideo.Source = DaltaRa.FormsVideoLibrary.VideoSource.FromUri(linkPrincipal.valor);
                    }
                    // Audio starts playing as soon as the item loads, and again on each reload;
                    // the remaining sections are only set after Play returns.
                    if (audioLink != null)
                    {                        
                        await CrossMediaManager.Current.Play(audioLink.valor);
                        AudioContent.IsVisible = true;
                    }

                    VerMasContent.IsVisible = VerMasContentVisibible();

                    // The PDF section is visible exactly when a PDF link exists, which Pdf_Tapped
                    // relies on.
                    linkPdf = contenido.link?.Find(l => l.idTipoLink == TipoLink.PDF);
                    PdfContent.IsVisible = linkPdf != null;
                    if (linkPdf?.nombreLink != null)
                    {
                        ArchivoText.Text = linkPdf.nombreLink;
                    }
                    
                    // Setting BindingContext here lets the XAML bindings read the freshly loaded
                    // item.
                    BindingContext = contenido;
                    HtmlDocument doc = new HtmlDocument();
                    doc.LoadHtml(contenido.cuerpo);
                    // Comments are rebuilt from contenido.comentario, and the counter shows how
                    // many there are.
                    AddComentarios();
                    CantidadComentarios.Text = contenido.comentario.Count.ToString();
                    IFirebaseAnalyticsService fbAnalyticsService = DependencyService.Get<IFirebaseAnalyticsService>();
                    fbAnalyticsService?.SetView("Noticia", contenido.titulo);
                }
                else
                {
                    IFirebaseAnalyticsService fbAnalyticsService = DependencyService.Get<IFirebaseAnalyticsService>();
                    fbAnalyticsService?.SetView("Noticia", "");
                    await DisplayAlert("Se ha producido un error inesperado", "Favor vuelva a intentarlo más tarde", "Ok");
                }
            }
            catch(Exception e)
            {
                // The progress dialog is hidden here because an exception thrown during the
                // request skips the hide in GetContenidoAsync.
                refreshView.IsRefreshing = false;
                ProgressDialog.IsVisible = false;
                IFirebaseAnalyticsService fbAnalyticsService = DependencyService.Get<IFirebaseAnalyticsService>();
                fbAnalyticsService?.SetView("Noticia", "");
                await DisplayAlert("Se ha producido un error inesperado", "Favor vuelva a intentarlo más tarde", "Ok");
            }
        }

        /// <summary>
        /// Clears the container first so a reload replaces the comments instead of appending
        /// duplicates.
        /// </summary>
        void AddComentarios()
        {
            ComentariosContent.Children.Clear();
            foreach (Comentario comentario in contenido.comentario)
            {
                AddComentario(comentario);
            }
        }

        void  AddComentario(Comentario comentario)
        {
            ComentarioStackLy comentarioItemStackLy = new ComentarioStackLy(comentario);
            ComentariosContent.Children.Add(comentarioItemStackLy);
        }

        /// <summary>
        /// Fetches only the comment list for the current item, reads the response's "data"
        /// property, and redraws the counter and comments.
        /// </summary>
        async void RefreshComentarios()
        {
            RespuestaServer respuesta = await ServerClient.OperarMetodoGet(StaticData.API_URL + "Comentarios/Contenidos/" + contenido.idContenido);
            if (respuesta.statusCode == HttpStatusCode.OK)
            {
                JObject parseJSON = JObject.Parse(respuesta.respuesta);
                contenido.comentario = JsonConvert.DeserializeObject<List<Comentario>>(parseJSON.GetValue("data").ToString(), StaticData.JSON_SETTINGS);
                CantidadComentarios.Text = contenido.comentario.Count.ToString();
                AddComentarios();
            }
        }

        /// <summary>
        /// Shows the progress dialog around the request. The server wraps the item in a "data"
        /// property, which is deserialized; any non-OK status yields null.
        /// </summary>
        async Task<Contenido> GetContenidoAsync()
        {
            ProgressDialog.IsVisible = true;
            RespuestaServer respuesta = await ServerClient.OperarMetodoGet(StaticData.API_URL + "Contenidos/Mobile/" + idContenido);
            ProgressDialog.IsVisible = false;
            if (respuesta.statusCode == HttpStatusCode.OK)
            {                                
                JObject parseJSON = JObject.Parse(respuesta.respuesta);
                return JsonConvert.DeserializeObject<Contenido>(parseJSON.GetValue("data").ToString(), StaticData.JSON_SETTINGS);
            }
            return null;
        }

        /// <summary>
        /// The icon is flipped from audioPlay before acting, while the action itself is chosen from
        /// the player's real state: pause if playing, otherwise play the audio link.
        /// </summary>
        private async void PlayIcon_Tapped(object sender, EventArgs e)
        {
            try
            {
                if (audioLink != null)
                {
                    PlayIcon.Source = audioPlay ? "play_icon" : "pause_icon";
                    if (CrossMediaManager.Current.State == MediaPlayerState.Playing)
                    {
                        await CrossMediaManager.Current.Pause();
                    }
                    else
                    {
                        await CrossMediaManager.Current.Play(audioLink.valor);
                    }
                    // On Android and iOS, State_CHanged then resets audioPlay and the icon from
                    // the actual player state.
                    audioPlay = !audioPlay;
                }
            }
            catch (Exception ess)
            {

            }
        }

        /// <summary>
        /// Parent is null only once the page has been removed, not when another page is pushed over
        /// it. This keeps the subscriptions alive while NuevoComentarioPage is open so its refresh
        /// message still arrives.
        /// </summary>
        protected override void OnDisappearing()
        {
            isPresented = false;
            if (Parent == null)
            {
                MessagingCenter.Unsubscribe<NuevoComentarioPage>(this, "RefreshComentarios");
                CrossMediaManager.Current.StateChanged -= State_CHanged;
                CrossMediaManager.Current.PropertyChanged -= Current_MediaItemChanged;
                CrossMediaManager.Current.MediaItemChanged -= Current_MediaItemChanged;
            }
        }

        /// <summary>
        /// Does nothing until the content has loaded.
        /// </summary>
        private void NuevoComentario_Tapped(object sender, EventArgs e)
        {
            if (contenido != null)
            {
                Navigation.PushAsync(new NuevoComentarioPage(contenido, usuario));
            }
        }

        private void MainLink_Tapped(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Relies on linkPdf being set; the PDF section is only visible when it is.
        /// </summary>
        private void Pdf_Tapped(object sender, EventArgs e)
        {
			Navigation.PushAsync(new PdfPage(contenido, linkPdf.valor));
        }

        /// <summary>
        /// Uses the same lookup as VerMasContentVisibible, so the first external or internal link
        /// decides the target. External links open in the system browser when esExterno is set,
        /// otherwise in an in-app WebViewPage.
        /// </summary>
        private async void VerMas_Tapped(object sender, EventArgs e)
        {
            Link Vermas = contenido?.link?.Find(l => l.idTipoLink == TipoLink.LINK_EXTERNO || l.idTipoLink == TipoLink.LINK_INTERNO);
            if (Vermas != null)
            {
                if (Vermas.idTipoLink == TipoLink.LINK_EXTERNO)
                {
                    if (Vermas.esExterno)
                    {
                        await Browser.OpenAsync(Vermas.valor);
                    }
                    else
                    {
                        await Navigation.PushAsync(new WebViewPage(Vermas.valor, contenido.titulo));
                    }
                }
                else
                {
                    // Internal links route by mime: "2" signals recent news and pops back, ""
                    // opens a message, "10" another item or the message list, "20" a page, "30" a
                    // calendar. int.Parse throws on a non-numeric valor.
                    if (Vermas.mime.Equals("2"))
                    {
                        MessagingCenter.Send(this, "EnviarANoticiasRecientes");
                        await Navigation.PopAsync();
                    }
                    if (Vermas.mime.Equals("") && !String.IsNullOrEmpty(Vermas.valor))
                    {
                        await Navigation.PushAsync(new MensajePage(int.Parse(Vermas.valor), usuario));
                    }
                    if (Vermas.mime.Equals("10") && !String.IsNullOrEmpty(Vermas.valor))
                    {
                        await Navigation.PushAsync(new NoticiaPage(int.Parse(Vermas.valor), usuario));
                    }
                    if (Vermas.mime.Equals("10") && String.IsNullOrEmpty(Vermas.valor))
                    {
                        await Navigation.PushAsync(new PortadaMensajesPage(usuario));
                    }
                    if (Vermas.mime.Equals("20") && !String.IsNullOrEmpty(Vermas.valor))
                    {
                        await Navigation.PushAsync(new PaginaPage(usuario, int.Parse(Vermas.valor)));
                    }
                    if (Vermas.mime.Equals("30") && !String.IsNullOrEmpty(Vermas.valor))
                    {
                        await Navigation.PushAsync(new CalendarPage(usuario, int.Parse(Vermas.valor)));
                    }
                }
            }            
        }
        #endregion

        private void TopVideo_Paused(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Shows the video's remaining time, TimeToEnd, in the same "min"/"seg" format as the audio
        /// duration.
        /// </summary>
        private void TopVideo_BindingContextChanged(object sender, EventArgs e)
        {
			var videoDuration = TopVideo.TimeToEnd;
			var timeSpan = TopVideo.TimeToEnd.TotalSeconds;
			var minutes = Math.Floor(timeSpan / 60);
			var seconds = Math.Floor(timeSpan % 60);
            if (timeSpan > 0)
            {
                TiempoText.Text = minutes.ToString() + " min " + seconds.ToString() + " seg";
            }                     
        }


        private void Like_Tapped(object sender, EventArgs e)
        {
            SetLike();
        }

        /// <summary>
        /// Updates the count and the user's like flag before the request: usuarioLike false with 4
        /// likes becomes true with 5 and sends a POST. A liked item drops back and sends a DELETE.
        /// </summary>
        private async void SetLike()
        {
            if (!likeBusy && contenido != null)
            {
                likeBusy = true;
                bool postLike = true;
                if (contenido.usuarioLike)
                {
                    AppCenterManager.setEvent("Clic Dislike Noticia", contenido.idContenido);
                    contenido.cantidadLikes--;
                    postLike = false;
                }
                else
                {
                    AppCenterManager.setEvent("Clic Like Noticia", contenido.idContenido);
                    contenido.cantidadLikes++;
                }
                contenido.usuarioLike = !contenido.usuarioLike;
                if (postLike)
                {
                    await ServerClient.OperarMetodoPost(StaticData.API_URL + "Comentarios/Like/Contenido/"+contenido.idContenido, "");
                }
                else
                {
                    await ServerClient.OperarMetodoDelete(StaticData.API_URL + "Comentarios/Like/Contenido/" + contenido.idContenido);
                }
                // Broadcasts the updated item so other pages showing it can refresh their like
                // state.
                MessagingCenter.Send(this, "RefrescarContenido", contenido);
                likeBusy = false;
            }
        }

        private void TopVideo_Completed(object sender, Octane.Xamarin.Forms.VideoPlayer.Events.VideoPlayerEventArgs e)
        {
        }
    }
}
