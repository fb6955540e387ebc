/*
 * Shows the logged-in user's requests. The constructor keeps the user and starts the load, which
 * fetches the list from the workflow API while a progress indicator shows. Each request with
 * non-blank data becomes a SolicitudView added to the page's container, and a non-OK or invalid
 * response adds nothing.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Newtonsoft.Json;

using DaltaRa.Manager;
using DaltaRa.StaticValues;
using DaltaRa.Structure;
using DaltaRa.GraphicStructure;

namespace DaltaRa.Views.Solicitudes
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ListaSolicitudesPage : ContentPage
    {
        private RespuestaLoginClass usuario;
        public ListaSolicitudesPage(RespuestaLoginClass usuario)
        {
            InitializeComponent();
            this.usuario = usuario;

            // This call is not awaited, so the page appears before the requests arrive.
            this.getSolicitudes();
        }

        private async void getSolicitudes()
        {
            this.ProgressDialog.IsVisible = true;
            RespuestaServer resp = await ServerClient.OperarMetodoGet(StaticData.API_WORKFLOW + "Solicitud/GetByUser/" + StaticData.ID_EMPRESA.ToString() + "/" + this.usuario.loginUserInfo.userId);
            // The indicator is hidden before the status check, so it disappears whatever the
            // status code is.
            this.ProgressDialog.IsVisible = false;
            if (resp.statusCode == System.Net.HttpStatusCode.OK)
            {
                ResSolicitudesJefatura solicitudesUsuario = JsonConvert.DeserializeObject<ResSolicitudesJefatura>(resp.respuesta, StaticData.JSON_SETTINGS);
                if (solicitudesUsuario.isValid)
                {
                    foreach(SolicitudJefatura solicitud in solicitudesUsuario.solicitudes)
                    {
                        this.addSolicitud(solicitud);
                    }
                }
            }
        }

        private async void addSolicitud(SolicitudJefatura solicitud)
        {
            // A request whose data is null, empty or only whitespace gets no view.
            if(!string.IsNullOrEmpty(solicitud.data) && !string.IsNullOrWhiteSpace(solicitud.data))
            {
                SolicitudView solicitudView = new SolicitudView(solicitud);
                this.solicitudesContent.Children.Add(solicitudView);
            }
        }
    }
}
