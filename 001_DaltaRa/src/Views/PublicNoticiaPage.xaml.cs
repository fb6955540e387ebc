/*
 * Shows one public news item fetched by id, with an image rotator or a video at the top, an
 * optional audio track, and a minutes/seconds time label. The constructor starts the first load,
 * subscribes to the comment refresh message, and hooks three events of the static media player.
 * OnDisappearing detaches all of these once the page has no parent. GetContenido fetches through
 * GetContenidoAsync, then picks the header view from the main link's type and prepares audio. Play
 * state lives in the audioPlay and videoPlay flags, which the tap handlers flip and, on Android,
 * the player state event overwrites.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using DaltaRa.GraphicStructure;
using DaltaRa.Manager;
using DaltaRa.StaticValues;
using DaltaRa.Structure;
using Syncfusion.SfRotator.XForms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DaltaRa.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PublicNoticiaPage : ContentPage
    {
        private Widget widget;
        /// <summary>
        /// Tracks whether the audio is playing, and picks the icon in PlayIcon_Tapped. On Android,
        /// State_CHanged rewrites it from the real player state.
        /// </summary>
        private bool audioPlay = false;
        private bool esVideo = false;
        /// <summary>
        /// Starts true, so the first tap on the main link pauses.
        /// </summary>
        private bool videoPlay = true;
        private bool isPresented = true;

        /// <summary>
        /// Replaced on every fetch, including with null when the fetch fails.
        /// </summary>
        Contenido contenido;
        /// <summary>
        /// The first AUDIO link of the current content, or null when there is none. PlayIcon_Tapped
        /// does nothing while it is null.
        /// </summary>
        Link audioLink = null;

        /// <summary>
        /// Copied once here, so every refresh requests the same item.
        /// </summary>
        int idContenido;

        public PublicNoticiaPage(Structure.Contenido contenido)
        {
            try
            {
                InitializeComponent();
                this.contenido = contenido;
                idContenido = contenido.idContenido;
                // GetContenido is async void, so the constructor does not wait and the page
                // appears before the data arrives.
                GetContenido();
                // Any "RefreshComentarios" message from NuevoComentarioPage reloads the whole
                // item. It is removed in OnDisappearing.
                MessagingCenter.Subscribe<NuevoComentarioPage>(this, "RefreshComentarios", (sender1) =>
                {
                    GetContenido();
                });

                Command refreshCommand = new Command(this.OnRefresh);
                refreshView.RefreshCommand = refreshCommand;

                // These handlers sit on a static player shared by the app. PropertyChanged is
                // routed to the same duration handler, so any property change refreshes the time
                // label. They are removed in OnDisappearing.
                MediaManager.CrossMediaManager.Current.PropertyChanged += Current_MediaItemChanged;
                MediaManager.CrossMediaManager.Current.MediaItemChanged += Current_MediaItemChanged;
                MediaManager.CrossMediaManager.Current.StateChanged += State_CHanged;

                var _firebaseAnalyticsService = DependencyService.Get<IFirebaseAnalyticsService>();
                if (_firebaseAnalyticsService != null)
                {
                    _firebaseAnalyticsService.SetView("Noticia Lado Publico", idContenido.ToString() ?? "");
                }
            }
            catch (Exception ex)
            {
            }

        }

        private void State_CHanged(object sender, EventArgs e)
        {
            try
            {
                // On iOS, any change into Playing on the shared player is stopped at once.
                // Playback there goes through TopVideo instead (see PlayIcon_Tapped).
                if (Device.RuntimePlatform == "iOS")
                {
                    if (MediaManager.CrossMediaManager.Current.State == MediaManager.Player.MediaPlayerState.Playing)
                    {
                        MediaManager.CrossMediaManager.Current.Stop();
                    }
                }

                // On Android, the flag and the icon follow the player's real state, not the taps.
                if (Device.RuntimePlatform == "Android")
                {
                    if (MediaManager.CrossMediaManager.Current.State == MediaManager.Player.MediaPlayerState.Playing)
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

                var totalSeconds = MediaManager.CrossMediaManager.Current.Duration.TotalSeconds;

                // For example, 125 seconds gives 2 min 5 seg.
                var minutes = Math.Floor(totalSeconds / 60);
                var seconds = Math.Floor(totalSeconds % 60);

                // A zero or unknown duration leaves the previous text in place.
                if (totalSeconds > 0)
                {
                    TiempoText.Text = minutes.ToString() + " min " + seconds.ToString() + " seg";
                }
            }
            catch (Exception ex)
            {
            }


        }

        /// <summary>
        /// Uses the same formatting as State_CHanged, but without the try/catch.
        /// </summary>
        private void Current_MediaItemChanged(object sender, EventArgs e)
        {
            var totalSeconds = MediaManager.CrossMediaManager.Current.Duration.TotalSeconds;

            var minutes = Math.Floor(totalSeconds / 60);
            var seconds = Math.Floor(totalSeconds % 60);

            if (totalSeconds > 0)
            {
                TiempoText.Text = minutes.ToString() + " min " + seconds.ToString() + " seg";
            }
        }

        public void OnRefresh()
        {
            GetContenido();
        }

        /// <summary>
        /// Builds one slide per IMAGEN link, in list order. Each slide is a 250-high, aspect-filled
        /// image loaded from link.valor. ItemsSource is replaced, so refreshes do not pile up
        /// slides.
        /// </summary>
        private void AddItemsToRotator(Contenido contenido)
        {
            var rotatorItems = new List<SfRotatorItem>();
            List<Link> imageLinks = contenido.link.FindAll(l => l.idTipoLink == TipoLink.IMAGEN);

            foreach (Link link in imageLinks)
            {
                rotatorItems.Add(new SfRotatorItem()
                {
                    ItemContent = new Image()
                    {
                        Source = link.valor,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        HeightRequest = 250,
                        Aspect = Aspect.AspectFill
                    }
                });
            }

            rotator.ItemsSource = rotatorItems;

            // With zero or one image there is nothing to rotate, so autoplay and the dots are
            // turned off.
            if (imageLinks.Count <= 1)
            {
                rotator.EnableAutoPlay = false;
                rotator.DotPlacement = DotPlacement.None;
            }
        }

        public async void GetContenido()
        {
            try
            {
                // This is null on any non-OK response, which leads to the alert below.
                this.contenido = await GetContenidoAsync();

                refreshView.IsRefreshing = false;
                esVideo = false;
                if (contenido != null)
                {
                    // The main link decides the header. Link types other than image or video leave
                    // the previous visibility as it was.
                    Structure.Link link = contenido.GetLinkPrincipal();
                    if (link == null)
                    {
                        rotator.IsVisible = false;
                        TopVideo.IsVisible = false;
                    }
                    else if (link.idTipoLink == DaltaRa.StaticValues.TipoLink.IMAGEN)
                    {
                        AddItemsToRotator(contenido);
                        rotator.IsVisible = true;
                        TopVideo.IsVisible = false;
                    }
                    else if (link.idTipoLink == DaltaRa.StaticValues.TipoLink.VIDEO)
                    {
                        rotator.IsVisible = false;
                        TopVideo.IsVisible = true;
                        TopVideo.Source = link.valor;

                        // iOS also sends the video URL to the shared media manager. Other
                        // platforms rely on TopVideo's autoplay.
                        if (Device.RuntimePlatform == "iOS")
                        {
                            await MediaManager.CrossMediaManager.Current.Play(link.valor);
                        }
                        else
                        {
                            TopVideo.AutoPlay = true;
                        }
                    }

                    audioLink = contenido.link.Find(l => l.idTipoLink == DaltaRa.StaticValues.TipoLink.AUDIO);
                    AudioContent.IsVisible = (audioLink != null);

                    // Set after the links are handled, so the XAML bindings see the newly loaded
                    // content.
                    BindingContext = contenido;

                    if (audioLink != null)
                    {
                        // On iOS, the audio URL replaces TopVideo's source, so TopVideo carries
                        // the audio, and the play icon controls TopVideo there.
                        if (Device.RuntimePlatform == "iOS")
                        {
                            TopVideo.Source = audioLink.valor;
                            await MediaManager.CrossMediaManager.Current.Play(audioLink.valor);
                        }
                        else
                        {
                            // Play followed by Pause loads the track into the shared player and
                            // leaves it paused until the play icon is tapped.
                            await MediaManager.CrossMediaManager.Current.Play(audioLink.valor);
                            await MediaManager.CrossMediaManager.Current.Pause();
                        }

                    }
                }
                else
                {
                    await DisplayAlert("Se ha producido un error inesperado", "Favor vuelva a intentarlo más tarde", "Ok");
                }
            }
            catch (Exception ex)
            {
                // The request may throw before GetContenidoAsync hides its spinner, so both
                // indicators are reset here.
                refreshView.IsRefreshing = false;
                ProgressDialog.IsVisible = false;
                await DisplayAlert("Se ha producido un error inesperado", "Favor vuelva a intentarlo más tarde", "Ok");
            }
        }

        /// <summary>
        /// Wraps a Comentario in a ComentarioStackLy and appends it to ComentariosContent.
        /// </summary>
        private void AddComentario(Comentario comentario)
        {
            ComentarioStackLy comentarioLy = new ComentarioStackLy(comentario);
            ComentariosContent.Children.Add(comentarioLy);
        }

        private async Task<Contenido> GetContenidoAsync()
        {
            ProgressDialog.IsVisible = true;
            // Sends an unauthenticated GET to API_URL + "LadoPublico/Mobile/Noticias/" + id. For
            // id 42, the path ends in "Noticias/42".
            RespuestaServer respuesta = await ServerClient.OperarMetodoGetNoAuth(StaticData.API_URL + "LadoPublico/Mobile/Noticias/" + idContenido.ToString());
            ProgressDialog.IsVisible = false;

            // On 200, only the "data" property is deserialized, with the shared settings. Any
            // other status returns null. Parse errors go to GetContenido's catch.
            if (respuesta.statusCode == HttpStatusCode.OK)
            {
                JObject json = JObject.Parse(respuesta.respuesta);
                return Newtonsoft.Json.JsonConvert.DeserializeObject<Contenido>(json.GetValue("data").ToString(), StaticData.JSON_SETTINGS);
            }

            return null;
        }
        private async void PlayIcon_Tapped(object sender, EventArgs e)
        {
            try
            {
                if (audioLink != null)
                {
                    // The icon is chosen from the old flag, before the toggle below: playing shows
                    // play, stopped shows pause.
                    PlayIcon.Source = audioPlay ? "play_icon" : "pause_icon";
                    if (Device.RuntimePlatform == "iOS")
                    {
                        if (audioPlay == true)
                        {
                            TopVideo.Pause();
                        }
                        else
                        {
                            TopVideo.Play();
                        }
                    }
                    else
                    {
                        // Android checks the player's actual state rather than the flag, so a
                        // pause or resume outside this page is still respected.
                        if (MediaManager.CrossMediaManager.Current.State == MediaManager.Player.MediaPlayerState.Playing)
                        {
                            await MediaManager.CrossMediaManager.Current.Pause();
                        }
                        else
                        {
                            await MediaManager.CrossMediaManager.Current.Play();
                        }
                    }

                    // Flipped after the action. On Android, State_CHanged may set it again from
                    // the real state.
                    audioPlay = !audioPlay;
                }
            }
            catch (Exception ex)
            {
            }
        }
        protected override void OnDisappearing()
        {
            isPresented = false;
            // The handlers stay attached while the page still has a parent, so the refresh message
            // from NuevoComentarioPage still reaches it. They are removed only once Parent is
            // null.
            if (Parent == null)
            {
                MessagingCenter.Unsubscribe<NuevoComentarioPage>(this, "RefreshComentarios");
                MediaManager.CrossMediaManager.Current.PropertyChanged -= Current_MediaItemChanged;
                MediaManager.CrossMediaManager.Current.MediaItemChanged -= Current_MediaItemChanged;
                MediaManager.CrossMediaManager.Current.StateChanged -= State_CHanged;
            }
        }

        private void NuevoComentario_Tapped(object sender, EventArgs e)
        {
            if (contenido != null)
            {
            }
        }

        private void MainLink_Tapped(object sender, EventArgs e)
        {
            // Acts only when the video header is shown. It toggles the shared player by the
            // videoPlay flag, not by its real state.
            if (TopVideo.IsVisible)
            {
                if (videoPlay == true)
                {
                    MediaManager.CrossMediaManager.Current.Pause();
                }
                else
                {
                    MediaManager.CrossMediaManager.Current.Play();
                }

                videoPlay = !videoPlay;
            }

        }



        private void TopVideo_Paused(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Shows TopVideo's current position, not its duration, in the same "min/seg" format. A
        /// position of zero leaves the label unchanged.
        /// </summary>
        private void TopVideo_BindingContextChanged(object sender, EventArgs e)
        {
            var currentTime = TopVideo.CurrentTime;
            var totalSeconds = TopVideo.CurrentTime.TotalSeconds;

            var minutes = Math.Floor(totalSeconds / 60);
            var seconds = Math.Floor(totalSeconds % 60);

            if (totalSeconds > 0)
            {
                TiempoText.Text = minutes.ToString() + " min " + seconds.ToString() + " seg";
            }
        }

        /// <summary>
        /// Refreshes the label with the current position on every player state change, like the
        /// handler above.
        /// </summary>
        private void TopVideo_PlayerStateChanged(object sender, Octane.Xamarin.Forms.VideoPlayer.Events.VideoPlayerStateChangedEventArgs e)
        {
            var currentTime = TopVideo.CurrentTime;
            var totalSeconds = TopVideo.CurrentTime.TotalSeconds;

            var minutes = Math.Floor(totalSeconds / 60);
            var seconds = Math.Floor(totalSeconds % 60);

            if (totalSeconds > 0)
            {
                TiempoText.Text = minutes.ToString() + " min " + seconds.ToString() + " seg";
            }
        }
    }
}
