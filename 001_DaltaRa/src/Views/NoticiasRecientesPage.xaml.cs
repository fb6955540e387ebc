/*
 * Shows a paged news list for the logged-in user's company. Pages are fetched from the server and
 * appended to an observable collection that serves as the binding context. The constructor starts
 * the first load and wires pull-to-refresh, and reaching the last visible item loads the next
 * page. Like taps flip the local like state and count, broadcast the item, then post or delete the
 * like on the server. Messages from other pages copy their like state into matching items here.
 * Loading and paging share numeroPagina and cantidadPaginas, and each server reply overwrites
 * both.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using DaltaRa.Manager;
using DaltaRa.Resources;
using DaltaRa.StaticValues;
using DaltaRa.Structure;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DaltaRa.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class NoticiasRecientesPage : ContentPage
	{
		private readonly RespuestaLoginClass usuario;
		private int numeroPagina = 1;
		/// <summary>
		/// Stays zero until the first successful response, so LoadMore does nothing before then.
		/// </summary>
		private int cantidadPaginas;
		public ObservableCollection<Contenido> contenidos = new ObservableCollection<Contenido>();
		private double previousScrollPosition;
		/// <summary>
		/// Guards SetLike so that taps arriving while a like request is pending are ignored.
		/// </summary>
		public bool likeBusy = false;

		public NoticiasRecientesPage(RespuestaLoginClass usuario)
		{
			InitializeComponent();
			this.usuario = usuario;

			if (Device.RuntimePlatform == Device.iOS)
			{
				Title = AppResources.Noticias_Recientes;
			}
			ProgressDialog.IsVisible = true;

			SetContenidos();

			var refresh = new Command(RefreshContenidos);
			NoticiasListView.RefreshCommand = refresh;


			// Only the like count and flag are copied, into every item with the same id.
			MessagingCenter.Subscribe<NoticiaPage, Contenido>(this, "RefrescarContenido", (sender1, cont) =>
			{
				foreach (var item in contenidos)
				{
					if (item.idContenido == cont.idContenido)
					{
						item.cantidadLikes = cont.cantidadLikes;
						item.usuarioLike = cont.usuarioLike;
					}
				}
			});

			MessagingCenter.Subscribe<PortadaPage, Widget>(this, "RefrescarContenido", (sender1, cont) =>
			{
				foreach (var item in contenidos)
				{
					if (item.idContenido == cont.idcontenido)
					{
						item.cantidadLikes = cont.cantidadLikes;
						item.usuarioLike = cont.usuarioLike;
					}
				}
			});


		}


		/// <summary>
		/// Clearing first makes the reloaded page 1 replace the old items instead of being appended
		/// after them.
		/// </summary>
		private void RefreshContenidos()
		{
			ProgressDialog.IsVisible = true;
			contenidos.Clear();
			numeroPagina = 1;
			SetContenidos();
		}

		private void LoadMore() {
			// Indicator2 acts as the in-flight flag and is hidden again once the response arrives.
			// For example, with page 2 of 3 loaded, this requests page 3 once, and later calls do
			// nothing once numeroPagina reaches 3.
			if (!Indicator2.IsVisible && numeroPagina < cantidadPaginas)
			{
				Indicator2.IsVisible = true;
				numeroPagina++;
				SetContenidos();
			}

	    }

	    private async void SetContenidos() {
			try
			{
				// A non-OK status makes GetContenidosAsync return null, and enumerating null
				// throws, so that case also ends in the alert below.
				foreach (var item in await GetContenidosAsync())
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



		private async Task<ObservableCollection<Contenido>> GetContenidosAsync() {
			// The path carries the user's company id, content type 1 and the current page number.
			RespuestaServer respuesta = await ServerClient.OperarMetodoGet(StaticData.API_URL + "ContenidosPorPagina/Mobile/Empresa/" + usuario.loginUserInfo.idEmpresa + "/TipoContenido/1" + "/NumeroPagina/" + numeroPagina);

			// Both indicators are hidden before the status check, so they clear for any response.
			ProgressDialog.IsVisible = false;
			Indicator2.IsVisible = false;
			if (respuesta.statusCode == HttpStatusCode.OK)
			{
				JObject data = JObject.Parse(respuesta.respuesta);
				var pagination = JsonConvert.DeserializeObject<PaginacionClass>(data.GetValue("pagination").ToString(), StaticData.JSON_SETTINGS);
				cantidadPaginas = pagination.pageTotal;
				// The page number is taken from the server, which keeps it in step with what was
				// actually returned.
				numeroPagina = pagination.pageNumber;
				return JsonConvert.DeserializeObject<ObservableCollection<Contenido>>(data.GetValue("data").ToString(), StaticData.JSON_SETTINGS);
			}
			return null;
	    }

	    private void NoticiasListView_ItemTapped(object sender, ItemTappedEventArgs e)
	    {
			var contenido = (Contenido)e.Item;
			if (contenido != null) {
				AppCenterManager.setEvent("Clic Noticia", contenido.idContenido);
				MessagingCenter.Send<Application, Page>(Application.Current, "PushPage", new NoticiaPage(contenido, usuario));
			}
	    }

	    private void UserIcon_Clicked(object sender, EventArgs e)
	    {
			AppCenterManager.setEvent("Clic Perfil");
			MessagingCenter.Send<Application, Page>(Application.Current, "PushPage", new ProfilePage(usuario));
	    }

	    protected override void OnAppearing()
		{
			var analytics = DependencyService.Get<IFirebaseAnalyticsService>();
			analytics?.SetView("Noticias Recientes", "Noticias Recientes");


		}

		void OnScrolled(object sender, ScrolledEventArgs e)
		{}

		void NoticiasListView_ItemAppearing(object sender, ItemVisibilityEventArgs e)
		{
			try
			{
				// When the last item of the bound list appears, the next page is requested. Any
				// exception here, such as Last() on an empty list, is swallowed.
				if (e.Item == ((ObservableCollection<Contenido>)NoticiasListView.ItemsSource).Last())
				{
					LoadMore();
				}
			}
			catch (Exception)
			{}
	    }
	    private void Like_Tapped(object sender, EventArgs e)
	    {
			var tapEvent = (TappedEventArgs)e;

			// Parameters that are not exactly Contenido are ignored.
			if (tapEvent.Parameter.GetType() == typeof(Contenido)) {
				SetLike((Contenido)tapEvent.Parameter);
			}
	    }

		private async void SetLike(Contenido cont)
		{
			if (!likeBusy)
			{
				likeBusy = true;
				// isLiked reflects the state after the toggle. If no item matches, it stays true
				// and a POST is sent.
				bool isLiked = true;
				foreach (Contenido item in contenidos)
				{
					if (cont.idContenido == item.idContenido)
					{
						if (item.usuarioLike)
						{
							AppCenterManager.setEvent("Clic Dislike Noticia", item.idContenido);
							item.cantidadLikes = item.cantidadLikes - 1;
							isLiked = false;
						}
						else
						{
							AppCenterManager.setEvent("Clic Like Noticia", item.idContenido);
							item.cantidadLikes = item.cantidadLikes + 1;
						}
						item.usuarioLike = !item.usuarioLike;
						// This page subscribes only to NoticiaPage and PortadaPage senders, so it
						// does not receive its own message.
						MessagingCenter.Send(this, "RefrescarContenido", item);
					}
					
				}

				// The local state changes before the request. The flag is released only after the
				// request completes.
				if (isLiked)
				{
					await ServerClient.OperarMetodoPost(StaticData.API_URL + "Comentarios/Like/Contenido/" + cont.idContenido, "");
				}
				else
				{
					await ServerClient.OperarMetodoDelete(StaticData.API_URL + "Comentarios/Like/Contenido/" + cont.idContenido);
				}
				likeBusy = false;
			}

		}
	}
}
