/*
 * A Xamarin.Forms page that loads a company's contacts from the server one page at a time,
 * optionally filtered by search text, and shows each contact as a coloured row with icons that
 * start a call or an email. SetContactos is the single loading path: on the main thread it awaits
 * ObtenerContactos, which fetches and parses the JSON, stores the pagination block in the shared
 * paginacion field and rebuilds the page-number labels, and then it rebuilds the contact rows.
 * Tapping a page number, the previous and next icons, and leaving the search box all call
 * SetContactos with the current search text and a target page. The toolbar avatar is loaded at
 * construction and again whenever ProfilePage sends "ReloadImage".
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using DaltaRa.Controls;
using DaltaRa.GraphicStructure;
using DaltaRa.Manager;
using DaltaRa.Resources;
using DaltaRa.StaticValues;
using DaltaRa.Structure;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace DaltaRa.Views
{
	public partial class ContactosPage : ContentPage
	{
		/// <summary>
		/// Replaced by the stored user info on every setPhoto call, so later requests use the saved
		/// login data rather than the constructor argument.
		/// </summary>
		private RespuestaLoginClass usuario;
		private List<Contacto> contactos;
		private Random random { get; set; } = new Random();
		/// <summary>
		/// Each row gets one of these colours at random, so colours can change on every reload.
		/// </summary>
		private List<Color> coloresContactos = new List<Color>()
		{
			Color.FromHex("#577FA3"),
			Color.FromHex("#E7A746"),
			Color.FromHex("#96A621"),
			Color.FromHex("#1FB1BE")
		};
		/// <summary>
		/// Mirrors the rows currently in ContactosContent and is cleared on every reload.
		/// </summary>
		private List<ContactoStackLy> listaLy { get; set; } = new List<ContactoStackLy>();
		public bool isPresented;
		/// <summary>
		/// Pagination block from the last successful response. It stays null until then, and the
		/// previous and next handlers do nothing while it is null.
		/// </summary>
		public PaginacionResponse paginacion;

		public ContactosPage(RespuestaLoginClass infoUsuario)
		{
			InitializeComponent();
			this.usuario = infoUsuario;
			if (Device.RuntimePlatform == "iOS")
			{
				Title = AppResources.contactos;
			}
			// SetContactos is async void, so the constructor starts the first load and returns
			// without waiting for it.
			this.SetContactos();

			setPhoto();
			// Refreshes the avatar after the profile page changes the photo.
			MessagingCenter.Subscribe<ProfilePage>(this, "ReloadImage", (sender) =>
			{
				setPhoto();
			});

		}

		private async void setPhoto()
		{
			usuario = FileManager.GetInfoUsuario();
			if (!string.IsNullOrEmpty(usuario?.loginUserInfo?.foto))
			{
				// The photo is downloaded only on Android. On other platforms a user with a photo
				// keeps whatever icon is already set.
				if (Device.RuntimePlatform == "Android")
				{
					try
					{
						using (HttpClient client = new HttpClient())
						{
							byte[] returnedBytes = await client.GetByteArrayAsync(usuario.loginUserInfo.foto);
							RoundToolbarItem roundedToolbar = DependencyService.Get<ISaveAndLoad>().setToolBarItem(returnedBytes);
							userIcon.IconImageSource = roundedToolbar.IconImageSource;
						}
					}
					catch (Exception)
					{
						userIcon.IconImageSource = "user_icon";
					}
				}
			} else {
				userIcon.IconImageSource = "user_icon";
			}
		}

		private async void SetContactos(string busqueda = "", int pagina = 1)
		{
			Device.BeginInvokeOnMainThread(async () => {
				ContactosContent.Children.Clear();
				List<Contacto> respuesta = await ObtenerContactos(busqueda, pagina);
				// Cleared again after the await, which removes rows that another SetContactos call
				// may have added while this request was in flight.
				ContactosContent.Children.Clear();
				listaLy.Clear();
				this.contactos = respuesta;

				// Null means the request threw or returned a non-OK status, so the list stays
				// empty.
				if (this.contactos != null)
				{
					// An empty result for a search resets to the unfiltered first page. For
					// example, searching "zz" with no matches clears the box and calls
					// SetContactos("", 1).
					if (this.contactos.Count == 0 && !string.IsNullOrEmpty(busqueda))
					{
						BuscadorEntry.Text = "";
						SetContactos("", 1);
						return;
					}

					for (int i = 0; i < this.contactos.Count; i++)
					{
						AddContacto(this.contactos[i], coloresContactos[random.Next(coloresContactos.Count)]);
					}
				}
			});
		}

		void UserIcon_Clicked(object sender, EventArgs e)
		{
			MessagingCenter.Send<Application, Page>(Application.Current, "PushPage", new ProfilePage(usuario));
		}

		private void AddContacto(Contacto contacto, Color color)
		{
			ContactoStackLy stackContacto = new ContactoStackLy(contacto, color);
			// The tap commands capture this row's contacto, and any exception they raise is
			// swallowed.
			stackContacto.phoneIcon.GestureRecognizers.Add(new TapGestureRecognizer()
			{
				Command = new Command(() =>
				{
					try
					{
						AppCenterManager.setEvent("Clic Telefono Contacto", contacto.idContacto);
						Launcher.OpenAsync($"tel:{contacto.telefono}");
					}
					catch (Exception ex)
					{
					}
				})
			});

			stackContacto.mailIcon.GestureRecognizers.Add(new TapGestureRecognizer()
			{
				Command = new Command(() =>
				{
					try
					{
						AppCenterManager.setEvent("Clic Mail Contacto", contacto.idContacto);
						Device.OpenUri(new Uri($"mailto:{contacto.email}"));
					}
					catch (Exception ex)
					{
					}
				})
			});

			listaLy.Add(stackContacto);
			ContactosContent.Children.Add(stackContacto);
		}

		private async Task<List<Contacto>> ObtenerContactos(string busqueda = "", int pagina = 1)
		{
			try
			{
				// For idEmpresa 7, page 2 and search "ana m" the path ends in
				// "Contactos/Mobile/Empresa/7/2/ana%20m". An empty search leaves a trailing slash.
				RespuestaServer results = await ServerClient.OperarMetodoGet(StaticData.API_URL + "Contactos/Mobile/Empresa/" + usuario.loginUserInfo.idEmpresa.ToString()+"/"+pagina.ToString()+ "/"+Uri.EscapeDataString(busqueda));
				if (results.statusCode == System.Net.HttpStatusCode.OK)
				{
					// The body must have "pagination" and "data" properties. If either is missing,
					// the call throws and ends in the alert and a null result.
					Newtonsoft.Json.Linq.JObject o = Newtonsoft.Json.Linq.JObject.Parse(results.respuesta);
					paginacion = Newtonsoft.Json.JsonConvert.DeserializeObject<PaginacionResponse>(o.GetValue("pagination").ToString(),StaticData.JSON_SETTINGS);
					GenerarNumeros();

					return Newtonsoft.Json.JsonConvert.DeserializeObject<List<Contacto>>(o.GetValue("data").ToString(), StaticData.JSON_SETTINGS);
				}
			}
			catch (Exception e)
			{
				await DisplayAlert("Se ha producido un error inesperado", "Favor vuelva a intentarlo más tarde", "Ok");
			}
			// A non-OK status also reaches here, but without showing an alert.
			return null;
		}

		private void GenerarNumeros() {
			NumerosContent.Children.Clear();
			if (paginacion != null)
			{
				// One label for each page from 1 to PageTotal. A PageTotal of 0 shows no labels.
				for (int i=1; i <= paginacion.PageTotal; i++)
				{
					GenerarNumero(i);
				}
			}
		}
		private void GenerarNumero(int numero) {
			Label numeroLbl = new Label()
			{
				Text = numero.ToString(),
				TextColor = Color.FromHex("#1D3D64"),
				FontSize = 25
			};
			numeroLbl.Margin = new Thickness(8,0,8,0);
			numeroLbl.HorizontalOptions = LayoutOptions.CenterAndExpand;
			if (numero == paginacion.PageNumber) {
				numeroLbl.FontAttributes = FontAttributes.Bold;
			}
			numeroLbl.GestureRecognizers.Add(new TapGestureRecognizer()
			{
				Command = new Command(() =>
				{
					// A page tap keeps the current search text.
					if (BuscadorEntry.Text != null)
					{
						SetContactos(BuscadorEntry.Text, numero);
					}
					else
					{
						SetContactos("", numero);
					}
				})
			});
			NumerosContent.Children.Add(numeroLbl);
		}
		private void BuscadorEntry_TextChanged(object sender, TextChangedEventArgs e)
		{

		}

		private void BuscadorEntry_Unfocused(object sender, EventArgs e)
		{
			// If no page has loaded yet, leaving the box reloads the unfiltered list even when it
			// holds text.
			if (paginacion != null && !string.IsNullOrEmpty(BuscadorEntry.Text))
			{
				SetContactos(BuscadorEntry.Text, 1);
			}
			else
			{
				SetContactos("", 1);
			}
		}

		private void PreviousIcon_Clicked(object sender, EventArgs e)
		{
			if (paginacion != null)
			{
				if (paginacion.PageNumber > 1)
				{
					if (BuscadorEntry.Text != null)
					{
						SetContactos(BuscadorEntry.Text, paginacion.PageNumber - 1);
					}
					else
					{
						SetContactos("", paginacion.PageNumber - 1);
					}
				}
			}
		}

		private void NextIcon_Clicked(object sender, EventArgs e)
		{
			if (paginacion != null)
			{
				// Next uses the server's PageNext. For example, PageNumber 2, PageTotal 5 and
				// PageNext 3 load page 3.
				if (paginacion.PageNumber < paginacion.PageTotal && paginacion.PageNumber > 0)
				{
					if (BuscadorEntry.Text != null)
					{
						SetContactos(BuscadorEntry.Text, paginacion.PageNext);
					}
					else
					{
						SetContactos("", paginacion.PageNext);
					}
				}
			}
		}

		protected override void OnAppearing()
		{
			var firebaseAnalyticsService = DependencyService.Get<IFirebaseAnalyticsService>();
			firebaseAnalyticsService?.SetView("Contactos", "Contactos");
		}
	}

	/// <summary>
	/// Shape of the "pagination" JSON object. Preserve keeps its setters from being stripped by the
	/// linker, so deserialization can still fill them.
	/// </summary>
	[Preserve(AllMembers = true)]
	public class PaginacionResponse
	{
		public int PageNumber { get; set; }
		public int PageSize { get; set; }
		public int PageTotal { get; set; }
		public int PageNext { get; set; }

	}
}
