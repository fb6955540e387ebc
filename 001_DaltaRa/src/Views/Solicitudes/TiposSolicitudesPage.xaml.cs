/*
 * Posts the user's userId and idEmpresa to the workflow API's TipoSolicitud/GetByUser endpoint. It
 * binds the returned list as the page's BindingContext and opens a NuevoFormularioPage for a
 * tapped item. Loading runs once from the constructor and again on each pull-to-refresh. Both the
 * loading and the navigation reuse the stored usuario.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using DaltaRa.Manager;
using DaltaRa.StaticValues;
using DaltaRa.Structure;
using System;
using System.Collections.Generic;
using System.Net;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DaltaRa.Views.Solicitudes
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class TiposSolicitudesPage : ContentPage
	{
		private RespuestaLoginClass usuario;

		public TiposSolicitudesPage(RespuestaLoginClass usuario)
		{
			InitializeComponent ();
			this.usuario = usuario;
			getSolicitudes();

            // Pull-to-refresh reruns the same load that the constructor already started.
            this.solicitudesListView.RefreshCommand = new Command(() => getSolicitudes());
        }

		/// <summary>
		/// Because this is async void, neither the constructor nor the command awaits it, and
		/// exceptions are not returned to them.
		/// </summary>
		private async void getSolicitudes()
		{
			// The refresh spinner is cleared at once so that ProgressDialog shows progress
			// instead.
			solicitudesListView.IsRefreshing = false;
			ProgressDialog.IsVisible = true;

            JObject _filter = new JObject();
            _filter.Add("idusuario", usuario.loginUserInfo.userId);
            _filter.Add("idempresa", usuario.loginUserInfo.idEmpresa);

            RespuestaServer _respuesta = await ServerClient.OperarMetodoPost(StaticData.API_WORKFLOW + "TipoSolicitud/GetByUser", _filter.ToString());

            // The dialog is hidden for any status, but only a 200 OK replaces the BindingContext;
            // on any other status the previous list stays.
            ProgressDialog.IsVisible = false;
            if (_respuesta.statusCode == HttpStatusCode.OK)
            {
				ResTipoSolicitudes listaSolicitudes = JsonConvert.DeserializeObject<ResTipoSolicitudes>(_respuesta.respuesta, StaticData.JSON_SETTINGS);
				this.BindingContext = listaSolicitudes.tipoSolicitudes;
			}
        }

		private void solicitudesListView_ItemTapped(object sender, ItemTappedEventArgs e)
		{
			// If the item is not a TipoSolicitudPermiso, the as cast returns null and that null is
			// passed to the new page.
			TipoSolicitudPermiso solicitud = e.Item as TipoSolicitudPermiso;

            Navigation.PushAsync(new NuevoFormularioPage(usuario, solicitud), true);
        }
	}

	/// <summary>
	/// Wrapper matching the response JSON, whose tipoSolicitudes property holds the list.
	/// </summary>
	public class ResTipoSolicitudes
    {
		public List<TipoSolicitudPermiso> tipoSolicitudes { get; set; }
    }
}
