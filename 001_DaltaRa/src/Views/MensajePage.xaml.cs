/*
 * Shows one content message: each constructor stores the user and content id, then starts
 * GetContenido, which fetches the content from the server and binds it to the page. The first link
 * in the content's list that is external or internal decides two things: whether the "ver más"
 * area is shown, and where a tap on it navigates. External links open in the system browser or an
 * in-app web view. Internal links choose a target page by their mime code and parse the link value
 * as that page's id.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using HtmlAgilityPack;
using DaltaRa.Manager;
using DaltaRa.Structure;
using DaltaRa.StaticValues;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using static DaltaRa.StaticValues.StaticData;

namespace DaltaRa.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class MensajePage : ContentPage
	{

		/// <summary>
		/// Assigned only by GetContenido; stays null if the fetch returns no content or throws.
		/// </summary>
		private Contenido contenido;
		private int contenidoid;
		private RespuestaLoginClass usuario;

		public MensajePage(WidgetZone widgetZone, Widget widget, RespuestaLoginClass usuario)
		{
			InitializeComponent();
			this.usuario = usuario;
			contenidoid = widget.idcontenido;
			ContenidoImage.Source = widget.imageUrl;
			GetContenido();
		}
        public MensajePage(int contenidoId,RespuestaLoginClass usuario)
        {
            InitializeComponent();
            this.usuario = usuario;
            contenidoid = contenidoId;
            GetContenido();
        }

        /// <summary>
        /// Called from both constructors without being awaited, so the page appears before the
        /// content arrives. A non-OK status and any exception during fetch or parsing both end in
        /// the same alert.
        /// </summary>
        public async void GetContenido()
		{
			try
			{
				contenido = await GetContenidoAsync();
				if (contenido != null)
				{
					// An EMOJI link, when present, replaces the image the widget constructor
					// already set.
					var imageLink = contenido.link?.Find(l => l.idTipoLink == TipoLink.EMOJI);
					if (imageLink != null)
					{
						ContenidoImage.Source = imageLink.valor;
					}
					// Runs before BindingContext is assigned and also sets VerMasText from the
					// link name.
					VerMasContent.IsVisible = VerMasContentVisibible();
					BindingContext = contenido;
					HtmlDocument doc = new HtmlDocument();
					doc.LoadHtml(contenido.cuerpo);

					var analytics = DependencyService.Get<IFirebaseAnalyticsService>();
					analytics?.SetView("Mensaje", contenido.titulo);
				}
				else
				{
					await DisplayAlert("Se ha producido un error inesperado", "Favor vuelva a intentarlo más tarde", "Ok");
				}
			}
			catch (Exception)
			{
				await DisplayAlert("Se ha producido un error inesperado", "Favor vuelva a intentarlo más tarde", "Ok");
			}
		}

        /// <summary>
        /// Uses the first external or internal link. Any external link returns true. Internal links
        /// with mime "2" or "10" return true regardless of value, while "", "20" and "30" also need
        /// a non-empty value. For example, an internal link with mime "20" and an empty value
        /// returns false, so the area stays hidden.
        /// </summary>
        bool VerMasContentVisibible()
        {
            var link = contenido.link?.Find(l => l.idTipoLink == TipoLink.LINK_EXTERNO || l.idTipoLink == TipoLink.LINK_INTERNO);
            if (link != null)
            {
                if(link.nombreLink != null)
                {
                    VerMasText.Text = link.nombreLink;
                }
                if (link.idTipoLink == TipoLink.LINK_EXTERNO)
                {
                    return true;
                }
                if (link.mime.Equals("") && !String.IsNullOrEmpty(link.valor))
                {
                    return true;
                }
                if (link.mime.Equals("10"))
                {
                    return true;
                }
                if (link.mime.Equals("2"))
                {
                    return true;
                }
                if (link.mime.Equals("20") && !String.IsNullOrEmpty(link.valor))
                {
                    return true;
                }
                if (link.mime.Equals("30") && !String.IsNullOrEmpty(link.valor))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// For contenidoid 42 the request goes to API_URL + "Contenidos/Mobile/42". On OK only the
        /// "data" property of the JSON body is deserialized; if it is absent, ToString throws and
        /// GetContenido's catch handles it.
        /// </summary>
        private async Task<Contenido> GetContenidoAsync()
		{
			RespuestaServer respuesta =
				await ServerClient.OperarMetodoGet(API_URL + "Contenidos/Mobile/" + contenidoid);

			if (respuesta.statusCode == HttpStatusCode.OK)
			{
				return Newtonsoft.Json.JsonConvert.DeserializeObject<Contenido>(
					Newtonsoft.Json.Linq.JObject.Parse(respuesta.respuesta).GetValue("data").ToString(),
					JSON_SETTINGS);
			}
			else
			{
				return null;
			}
		}
        /// <summary>
        /// Repeats the link selection from VerMasContentVisibible, so the tap acts on the same link
        /// that made the area visible.
        /// </summary>
        async void VerMas_Tapped(System.Object sender, System.EventArgs e)
        {
            var link = contenido.link?.Find(l => l.idTipoLink == TipoLink.LINK_EXTERNO || l.idTipoLink == TipoLink.LINK_INTERNO);
            if (link != null)
            {
                if (link.idTipoLink == TipoLink.LINK_EXTERNO)
                {
                    // esExterno picks the system browser; otherwise the URL opens in WebViewPage
                    // titled with the content title.
                    if(link.esExterno)
                        await Browser.OpenAsync(new Uri(link.valor));
                    else
                        await Navigation.PushAsync(new WebViewPage(link.valor, contenido.titulo));
                }
                else
                {
                    // Mime "2" notifies subscribers of "EnviarANoticiasRecientes" and then pops
                    // this page, instead of pushing a new one.
                    if (link.mime.Equals("2"))
                    {
                        MessagingCenter.Send(this, "EnviarANoticiasRecientes");
                        await Navigation.PopAsync();
                    }
                    // The mime conditions here exclude each other, so at most one push runs per
                    // tap.
                    if (link.mime.Equals("") && !String.IsNullOrEmpty(link.valor))
                    {
                        await Navigation.PushAsync(new MensajePage(int.Parse(link.valor), usuario));
                    }
                    if (link.mime.Equals("10") && !String.IsNullOrEmpty(link.valor))
                    {
                        await Navigation.PushAsync(new NoticiaPage(int.Parse(link.valor), usuario));
                    }
                    // Mime "10" with no value opens the message list instead of a single item.
                    if (link.mime.Equals("10") && String.IsNullOrEmpty(link.valor))
                    {
                        await Navigation.PushAsync(new PortadaMensajesPage(usuario));
                    }
                    if (link.mime.Equals("20") && !String.IsNullOrEmpty(link.valor))
                    {
                        await Navigation.PushAsync(new PaginaPage(usuario,int.Parse(link.valor)));
                    }
                    if (link.mime.Equals("30") && !String.IsNullOrEmpty(link.valor))
                    {
                        await Navigation.PushAsync(new CalendarPage(usuario, int.Parse(link.valor)));
                    }
                }
            }
        }
    }
}
