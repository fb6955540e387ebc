/*
 * Loads a form definition for a request type from the workflow API, shows it on the page, checks
 * the entered values and posts them to create a request. The constructor starts getFormulario
 * without awaiting it, and that call sets the formulario and formularioView fields.
 * verificarCampos and enviarButton_Clicked both read formularioView, which is only set after a
 * successful load. A failed load shows an alert and pops the page. A submit pops the page only
 * when the server's reply is marked valid.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using DaltaRa.Controls;
using DaltaRa.GraphicStructure.Formularios;
using DaltaRa.Manager;
using DaltaRa.StaticValues;
using DaltaRa.Structure;
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DaltaRa.Views.Solicitudes
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NuevoFormularioPage : ContentPage
    {
        Formulario formulario;
        /// <summary>
        /// Built from formulario once it loads; its camposView list holds the field views that
        /// validation and submission walk through in order.
        /// </summary>
        FormularioView formularioView;
        TipoSolicitudPermiso tipoSolicitudPermiso;
        RespuestaLoginClass usuario;

        public NuevoFormularioPage(RespuestaLoginClass usuario, TipoSolicitudPermiso tipoSolicitudPermiso)
        {
            InitializeComponent();

            this.tipoSolicitudPermiso = tipoSolicitudPermiso;
            this.usuario = usuario;

            // Not awaited, so the constructor returns before the form arrives and the page fills
            // itself in when the request finishes.
            getFormulario();

        }

        async void getFormulario()
        {
            try
            {
                ProgressDialog.IsVisible = true;
                JObject request = new JObject();
                request.Add("IdTipoSolicitud", tipoSolicitudPermiso.id);
                request.Add("IdForm", tipoSolicitudPermiso.idForm);
                request.Add("IdEmpresa", StaticData.ID_EMPRESA);
                request.Add("Rut", usuario.loginUserInfo.rut);

                // The body identifies the request type, the form, the company and the user's rut;
                // the progress dialog is hidden as soon as any response comes back.
                RespuestaServer rs = await ServerClient.OperarMetodoPost(StaticData.API_WORKFLOW + "Formulario/GetAll", request.ToString());
                ProgressDialog.IsVisible = false;
                if (rs.statusCode == HttpStatusCode.OK)
                {
                    // A body that deserializes to null goes to the error branch below, just like a
                    // non-OK status.
                    formulario = JsonConvert.DeserializeObject<Formulario>(rs.respuesta, StaticData.JSON_SETTINGS);
                    if (formulario != null)
                    {
                        formularioView = new FormularioView(formulario);
                        Title = formulario.nombreFormulario;
                        instruccionesText.Text = formulario.instruccion;
                        // The instructions block is hidden when the instruction text is null or
                        // empty.
                        instruccionesContent.IsVisible = !string.IsNullOrEmpty(formulario.instruccion);
                        scrollContent.Children.Add(formularioView);
                    }
                    else
                    {

                        await DisplayAlert("Se ha producido un error al obtener el formulario", "", "Ok");
                        await Navigation.PopAsync();
                        return;
                    }

                }
                else
                {

                    await DisplayAlert("Se ha producido un error inesperado", "", "Ok");
                    await Navigation.PopAsync();
                    return;
                }


            }
            catch (Exception e)
            {
                // The full exception text is logged before the alert, then the page is closed so
                // the user never sees a half-built form.
                AppCenterManager.setError(e.ToString());
                await DisplayAlert("Se ha producido un error inesperado", "Error de código", "Ok");
                await Navigation.PopAsync();
                return;
            }
        }

        /// <summary>
        /// Stops at the first failing field, shows its message and returns false. A field with a
        /// validateCondition is judged only by that condition, not by campoValido or by whether it
        /// is visible.
        /// </summary>
        async Task<bool> verificarCampos()
        {
            foreach (FormularioBaseView campoView in formularioView.camposView)
            {
                if (campoView.campo.validateCondition != null)
                {
                    // Each comma-separated entry that is numeric is passed on as a literal; any
                    // other entry must match another field's label, and that field's current valor
                    // is used instead. For example, "edad,18" becomes [value of field "edad",
                    // "18"].
                    string[] labels = campoView.campo.validateCondition.labels.Split(',');
                    List<string> valoresToValidate = new List<string>();

                    foreach (string label in labels)
                    {
                        if (GenericManager.isNumeric(label))
                        {
                            valoresToValidate.Add(label);
                        }
                        else
                        {
                            valoresToValidate.Add(formularioView.camposView.Find(c => c.campo.label.Equals(label)).campo.valor);
                        }

                    }
                    // The named function receives the values in the order the labels were listed.
                    bool valido = FormularioFunctions.getValidation(campoView.campo.validateCondition.function, valoresToValidate);
                    if (!valido)
                    {
                        await DisplayAlert(campoView.campo.validateCondition.errorMessage, "", "Ok");
                        return false;
                    }
                    continue;
                }
                else if (!campoView.campo.campoValido() && campoView.IsVisible)
                {
                    // Reached only for fields without a condition; an invalid field blocks
                    // submission only while its view is visible, so hidden fields are skipped.
                    await DisplayAlert("Debe completar los campos", "Favor validar " + campoView.campo.titulo, "Ok");
                    return false;
                }


            }
            return true;
        }

        async void enviarButton_Clicked(object sender, EventArgs e)
        {
            if(await verificarCampos())
            {
                JObject data = new JObject();
                foreach(FormularioBaseView campoView in formularioView.camposView)
                {
                    // Every field is sent, hidden ones included, keyed by its label; JObject.Add
                    // throws if two fields share a label.
                    data.Add(campoView.campo.label, campoView.campo.valor);
                }

                JObject request = new JObject();
                request.Add("IdEmpresa", StaticData.ID_EMPRESA);
                request.Add("IdTipoSolicitud", tipoSolicitudPermiso.id);
                request.Add("IdUsuario", usuario.loginUserInfo.userId);
                request.Add("WorkflowCode", StaticData.WORKFLOW_CODE);
                // The field values travel as one JSON string inside the request, not as a nested
                // object.
                request.Add("Data", data.ToString());
                ProgressDialog.IsVisible = true;
                RespuestaServer rs = await ServerClient.OperarMetodoPost(StaticData.API_WORKFLOW + "Solicitud/CrearSolicitud", JsonConvert.SerializeObject(request));
                ProgressDialog.IsVisible = false;
                if(rs.statusCode == HttpStatusCode.OK)
                {
                    NewSolicitudResponse newSolicitudResponse = JsonConvert.DeserializeObject<NewSolicitudResponse>(rs.respuesta, StaticData.JSON_SETTINGS);
                    // An OK status alone is not success; when isValid is false the page stays open
                    // with the entered values so the user can try again.
                    if (newSolicitudResponse.isValid)
                    {
                        await DisplayAlert("Solicitud enviada exitosamente", "", "Ok");
                       
                        await Navigation.PopAsync();
                    }
                    else
                    {
                        await DisplayAlert("No se ha podido enviar la solicitud", newSolicitudResponse.errorMessage, "Ok");
                    }
                }
                else
                {
                    await DisplayAlert("Se ha producido un error inesperado", "Favor vuelva a intentarlo mas tarde", "Ok");

                }
            }

        }
    }
    /// <summary>
    /// Shape of the CrearSolicitud reply; this page reads only isValid and errorMessage.
    /// </summary>
    public class NewSolicitudResponse
    {
        public int idSolicitud { get; set; }
        public int idEmpresa { get; set; }
        public string idUsuario { get; set; }
        public int idTipoSolicitud { get; set; }
        public string data { get; set; }
        public DateTime fechaCreacion { get; set; }
        public bool isValid { get; set; }
        public string errorMessage { get; set; }
    }
}
