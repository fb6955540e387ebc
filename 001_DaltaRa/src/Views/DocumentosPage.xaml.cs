/*
 * Fetches a user's document tree from the server by email, fills in missing titles and icons, and
 * binds the list to the tree view; tapping a node with a file URL opens it in the browser. The
 * constructor starts the load without awaiting it, so the tree fills in later. A non-OK response
 * yields null, so the loop throws and the generic error alert is shown instead.
 */
using DaltaRa.Manager;
using DaltaRa.StaticValues;
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;
using Syncfusion.XForms.TreeView;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xamarin.Essentials;

namespace DaltaRa.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class DocumentosPage : ContentPage
	{
		
		public DocumentosPage (RespuestaLoginClass usuario, string titulo = "Documentos")
		{
			InitializeComponent ();
			GetContenido(usuario.loginUserInfo.email);
			Title = titulo;
			DependencyService.Get<IFirebaseAnalyticsService>()?.SetView("Documentos","Documentos");
		}

		public async void GetContenido(string email)
		{
			try
			{
				List<FileManagerDocument> lista = await GetContenidoAsync(email);




				foreach (FileManagerDocument conf in lista)
				{
					if (string.IsNullOrEmpty(conf.Titulo))
					{
						// Nodes without a title show their category name instead.
						conf.Titulo = conf.categoria;
					}

					if (conf.Icono == null)
					{
						conf.Icono = "folder_icon";
					}
					
				}

				treeView.ItemsSource = lista;



			}
			catch (Exception ex) { await DisplayAlert("Se ha producido un error inesperado", "Favor vuelva a intentarlo más tarde", "Ok"); }
			return;
		}



		private async Task<List<FileManagerDocument>> GetContenidoAsync(string email)
		{
			RespuestaServer response = await ServerClient.OperarMetodoGet(StaticData.API_URL + "Contenidos/Mobile/ArbolArchivo/" + email);

			if (response.statusCode == HttpStatusCode.OK)
			{
				JObject resultado = JObject.Parse(response.respuesta);

				// Only the "data" property holds the tree, so it is turned back into JSON text and
				// deserialized with the shared settings.
				var arbolJson = resultado.GetValue("data").ToString();


				return JsonConvert.DeserializeObject<List<FileManagerDocument>>(arbolJson, StaticData.JSON_SETTINGS);
			}

			return null;
		}

		private async void treeView_ItemTapped(object sender, Syncfusion.XForms.TreeView.ItemTappedEventArgs e)
		{
			FileManagerDocument file = ((FileManagerDocument)e.Node.Content);

			if (file != null && file.urlArchivo != null)
			{
				await Browser.OpenAsync(file.urlArchivo);

			}


		}

		private void TreeView_QueryNodeSize(System.Object sender, Syncfusion.XForms.TreeView.QueryNodeSizeEventArgs e)
		{
			// Marking the event handled makes the tree view use the measured content height rather
			// than a fixed row height.
			e.Height = e.GetActualNodeHeight();
			e.Handled = true;
		}
	}
}
