/*
 * Lets the user write a comment on a content item and post it to the server's Comentarios
 * endpoint. The constructor keeps the content and the logged-in user, and the send button is
 * enabled only while the entry holds text. On a click, it builds a JSON body from the user id,
 * content id and text, posts it, and shows a progress overlay while waiting. A 201 Created
 * response closes the page and sends the "RefreshComentarios" message. Any other status shows the
 * server's error message, or a generic alert if that can't be read.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using DaltaRa.Manager;
using DaltaRa.StaticValues;
using DaltaRa.Structure;
using System;
using System.Net;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DaltaRa.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NuevoComentarioPage : ContentPage
    {
        Contenido contenido;
        RespuestaLoginClass usuario;

        public NuevoComentarioPage(Contenido contenido, RespuestaLoginClass usuario)
        {
            InitializeComponent();
            this.contenido = contenido;
            this.usuario = usuario;
            Title = contenido.titulo;
            ComentarioEntry.Text = string.Empty;
        }

        protected override void OnAppearing()
        {
            ComentarioEntry.Focus();
        }

        async void SendIcon_Clicked(object sender, EventArgs e)
        {
            AppCenterManager.setEvent("Clic Crear Comentario");
            if (!string.IsNullOrEmpty(ComentarioEntry.Text))
            {
                // Disabled while the request runs so repeated taps can't post the same comment
                // twice.
                SendIcon.IsEnabled = false;

                JObject comentarioJson = new JObject();
                comentarioJson.Add("UserId", usuario.loginUserInfo.userId);
                comentarioJson.Add("IdContenido", contenido.idContenido);
                comentarioJson.Add("Texto", ComentarioEntry.Text);


                ProgressDialog.IsVisible = true;
                RespuestaServer respuesta = await ServerClient.OperarMetodoPost(StaticData.API_URL + "Comentarios", comentarioJson.ToString());
                ProgressDialog.IsVisible = false;

                if (respuesta.statusCode == HttpStatusCode.Created)
                {
                    await Navigation.PopAsync();
                    // Sent after the page is popped, with this page as sender, for subscribers to
                    // reload comments.
                    MessagingCenter.Send(this, "RefreshComentarios");
                }
                else
                {
                    try
                    {
                        // If the body isn't the expected error JSON, or holds no error object, the
                        // catch shows the generic alert.
                        RespuestaGenerica error = JsonConvert.DeserializeObject<RespuestaGenerica>(respuesta.respuesta, StaticData.JSON_SETTINGS);
                        await DisplayAlert(error.error.errorMessage, "", "Ok");
                    }
                    catch
                    {
                        await DisplayAlert("Se ha producido un error inesperado", "", "Ok");
                    }
                }
                // Also runs after a success, when the page has already been popped.
                SendIcon.IsEnabled = true;
            }
        }

        private void ComentarioEntry_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Whitespace-only text still counts as non-empty here and in the send handler.
            SendIcon.IsEnabled = !string.IsNullOrEmpty(ComentarioEntry.Text);
        }
    }
}
