/*
 * Shows the workflow entries returned for the logged-in user as cards, each with approve and
 * reject buttons. getSolicitudes runs from the constructor and on pull-to-refresh. It clears the
 * card container, GETs Solicitud/GetByJefe for the company and user, and passes each entry to
 * addSolicitud. Each button posts a Workflow/NextState transition built from that entry's own
 * action list. On HTTP 200 it reloads the whole list, so the page keeps no state beyond the user
 * passed in and the cards currently shown.
 */
using System;
using System.Collections.Generic;
using System.Net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using DaltaRa.GraphicStructure;
using DaltaRa.Manager;
using DaltaRa.StaticValues;
using DaltaRa.Structure;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DaltaRa.Views.Solicitudes
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ListaSolicitudesJefaturaPage : ContentPage
    {
        /// <summary>
        /// Only loginUserInfo.userId is read from this object, to build the query URL.
        /// </summary>
        private RespuestaLoginClass usuario;

        public ListaSolicitudesJefaturaPage(RespuestaLoginClass usuario)
        {
            InitializeComponent();
            this.usuario = usuario;

            // The call is async void, so it returns at its first await and the constructor does
            // not wait for the data.
            getSolicitudes();

            // Pull-to-refresh reuses the loader, so manual refresh and post-action reload take one
            // path.
            refreshView.RefreshCommand = new Command(getSolicitudes);
        }

        private async void getSolicitudes()
        {
            // The RefreshView spinner is dismissed at once, and the ProgressDialog overlay shows
            // progress instead.
            refreshView.IsRefreshing = false;

            ProgressDialog.IsVisible = true;
            // Clearing before the request means that a non-200 status or isValid false leaves an
            // empty list rather than stale cards.
            solicitudesContent.Children.Clear();

            RespuestaServer respuesta = await ServerClient.OperarMetodoGet(StaticData.API_WORKFLOW + "Solicitud/GetByJefe/"+ StaticData.ID_EMPRESA+"/" + usuario.loginUserInfo.userId);

            ProgressDialog.IsVisible = false;
            // Other status codes are dropped with no alert, unlike in the action handlers.
            if (respuesta.statusCode == HttpStatusCode.OK)
            {
                ResSolicitudesJefatura res = JsonConvert.DeserializeObject<ResSolicitudesJefatura>(respuesta.respuesta, StaticData.JSON_SETTINGS);

                if (res.isValid)
                {
                    foreach (SolicitudJefatura solicitud in res.solicitudes)
                    {
                        addSolicitud(solicitud);
                    }
                }

            }
        }

        /// <summary>
        /// Only entries whose data is non-blank get a card; the rest are skipped with no message.
        /// </summary>
        private void addSolicitud(SolicitudJefatura solicitud)
        {
            if (!String.IsNullOrEmpty(solicitud.data) && !String.IsNullOrWhiteSpace(solicitud.data))
            {
                SolicitudJefaturaView item = new SolicitudJefaturaView(solicitud);

                // The handler captures this solicitud, so each card's buttons act on their own
                // entry only.
                item.aprobarButton.Clicked += async delegate (object s, EventArgs o)
                {
                    bool confirmar = await DisplayAlert("¿Confirmar solicitud de permiso de " + solicitud.nombres + " " + solicitud.apellidos + "?", solicitud.getValoresString(), "Confirmar", "Cancelar");

                    if (confirmar)
                    {
                        // The Aprobar entry from the request's own acciones supplies the
                        // IdWorkflow and ActionCode posted.
                        AccionSolicitud accion = solicitud.acciones.Find(a => a.actionCode.Equals("Aprobar"));

                        JObject data = new JObject();
                        data.Add("IdSolicitud", solicitud.idSolicitud);
                        data.Add("WorkflowCode", StaticData.WORKFLOW_CODE);
                        data.Add("IdWorkflow", accion.idWorkflow);
                        data.Add("ActionCode", accion.actionCode);
                        data.Add("IdUsuario", solicitud.idUsuario);
                        // Approval sends an empty Motivo; only the reject path fills it.
                        data.Add("Motivo", "");

                        ProgressDialog.IsVisible = true;
                        RespuestaServer r = await ServerClient.OperarMetodoPost(StaticData.API_WORKFLOW + "Workflow/NextState", data.ToString());
                        ProgressDialog.IsVisible = false;

                        if (r.statusCode == HttpStatusCode.OK)
                        {
                            await DisplayAlert("Solicitud aprobada con éxito", "", "Ok");
                            // The reload clears and rebuilds every card, including this one, from
                            // the server's current list.
                            getSolicitudes();
                        }

                        else
                        {
                            await DisplayAlert("Se ha producido un error inesperado", "Favor volver a intentar mas tarde", "Ok");
                        }
                    }
                };

                item.rechazarButton.Clicked += async delegate (object s, EventArgs o)
                {
                    // An empty reason fails the check below, so no rejection is posted without
                    // one.
                    string motivo = await DisplayPromptAsync("Ingrese motivo del rechazo", "", "Rechazar", "Cerrar");

                    if (!String.IsNullOrEmpty(motivo))
                    {
                        // This mirrors the approve path but looks up the Rechazar action and sends
                        // the typed reason as Motivo.
                        AccionSolicitud accion = solicitud.acciones.Find(a => a.actionCode.Equals("Rechazar"));

                        JObject data = new JObject();
                        data.Add("IdSolicitud", solicitud.idSolicitud);
                        data.Add("WorkflowCode", StaticData.WORKFLOW_CODE);
                        data.Add("IdWorkflow", accion.idWorkflow);
                        data.Add("ActionCode", accion.actionCode);
                        data.Add("IdUsuario", solicitud.idUsuario);
                        data.Add("Motivo", motivo);

                        ProgressDialog.IsVisible = true;
                        RespuestaServer r = await ServerClient.OperarMetodoPost(StaticData.API_WORKFLOW + "Workflow/NextState", data.ToString());
                        ProgressDialog.IsVisible = false;

                        if (r.statusCode == HttpStatusCode.OK)
                        {
                            await DisplayAlert("Solicitud rechazada con éxito", "", "Ok");
                            getSolicitudes();
                        }

                        else
                        {
                            await DisplayAlert("Se ha producido un error inesperado", "Favor volver a intentar mas tarde", "Ok");
                        }
                    }
                };

                solicitudesContent.Children.Add(item);
            }
        }
    }

    /// <summary>
    /// This is the body of the GetByJefe response; isValid gates rendering, and errorMessage is not
    /// read on this page.
    /// </summary>
    public class ResSolicitudesJefatura
    {
        public List<SolicitudJefatura> solicitudes { get; set; }
        public bool isValid { get; set; }
        public string errorMessage { get; set; }
    }
}
