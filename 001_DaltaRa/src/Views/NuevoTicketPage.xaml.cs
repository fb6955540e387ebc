/*
 * A Xamarin.Forms page where the logged-in user buys a lunch ticket. The constructor starts two
 * independent requests: one shows the count of available lunches, the other makes sure the user's
 * profile has a non-empty "foto" attribute. If that attribute is present, the name, rut, date and
 * price fields are filled in. If it is missing, an upload area is shown. In that area, the first
 * tap of tomarFotoButton takes a photo into archivoEnMemoria, and the second tap uploads it and
 * reloads the attributes. Buying posts a ticket, broadcasts "RefrescarTickets" and replaces this
 * page with a TicketPage for the new ticket.
 */
using DynamicExpresso;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Plugin.Media;
using Plugin.Media.Abstractions;
using DaltaRa.StaticValues;
using DaltaRa.Structure;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DaltaRa.Manager;
using DaltaRa.Interfaces;

namespace DaltaRa.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NuevoTicketPage : ContentPage
    {
        /// <summary>
        /// The user's loginUserInfo.atributos list is replaced after each attribute reload. The
        /// page reads its "foto", "valor" and "tipocliente" entries.
        /// </summary>
        RespuestaLoginClass usuario;
        /// <summary>
        /// Stays null until a photo is taken. Once it is set, tomarFotoButton uploads instead of
        /// opening the camera.
        /// </summary>
        ArchivoEnMemoria archivoEnMemoria;

        public NuevoTicketPage(RespuestaLoginClass usuario)
        {
            InitializeComponent();

            this.usuario = usuario;
            // Both methods are async void and are not awaited, so the constructor returns at once
            // and the two requests finish in any order.
            consultarFoto();
            getAlmuerzosDisponibles();

        }

        async void getAlmuerzosDisponibles()
        {
            try
            {
                // The body is read as JSON with an integer under "data"; for example, {"data": 3}
                // shows "Almuerzos Disponibles: 3".
                RespuestaServer respuesta = await ServerClient.OperarMetodoGet(StaticData.API_CASINO + "ticket/GetAlmuerzosDisponibles");
                if (respuesta.statusCode == HttpStatusCode.OK)
                {
                    var info = JObject.Parse(respuesta.respuesta);
                    int data = JsonConvert.DeserializeObject<int>(info.GetValue("data").ToString());
                    almuerzosDisponiblesText.Text = "Almuerzos Disponibles: " + data;
                }
                else
                {
                    // A non-OK status shows 0, while any exception in the request or parsing shows
                    // "-" instead.
                    almuerzosDisponiblesText.Text = "Almuerzos Disponibles: 0";
                }
            }
            catch
            {
                almuerzosDisponiblesText.Text = "Almuerzos Disponibles: -";
            }
        }

        async void consultarFoto()
        {
            // Names are lowercased before comparing, so "Foto" and "foto" both match. An attribute
            // whose valor is empty counts as having no photo.
            Atributo foto = usuario.loginUserInfo.atributos.Find(a => a.nombre.ToLower().Equals("foto"));
            if (foto != null && !string.IsNullOrEmpty(foto?.valor))
            {
                setDatosNuevoTicket();
            }
            else
            {
                // The stored attributes lack a usable photo, so the full attribute list is fetched
                // again from the server.
                JObject parametros = new JObject();
                parametros.Add("IdUsuario", usuario.loginUserInfo.userId);
                ProgressDialog.IsVisible = true;
                RespuestaServer respuesta = await ServerClient.OperarMetodoPost(StaticData.API_CASINO + "PerfilUsuario/GetAll", parametros.ToString());
                ProgressDialog.IsVisible = false;
                if (respuesta.statusCode == HttpStatusCode.OK)
                {
                    var info = JObject.Parse(respuesta.respuesta);
                    List<Atributo> data = JsonConvert.DeserializeObject<List<Atributo>>(info.GetValue("data").ToString());
                    // An empty attribute list is treated as a failure: the user is alerted and the
                    // page is popped.
                    if (data.Count > 0)
                    {
                        usuario.loginUserInfo.atributos = data;
                        // The refreshed user, with the new attributes, is serialized and handed to
                        // FileManager so later sessions see the same list.
                        FileManager.WriteInfoUsuario(JsonConvert.SerializeObject(usuario));

                        Atributo foto2 = usuario.loginUserInfo.atributos.Find(a => a.nombre.ToLower().Equals("foto"));
                        if (foto2 != null && !string.IsNullOrEmpty(foto2?.valor))
                        {
                            setDatosNuevoTicket();
                        }
                        else
                        {
                            // The ticket fields stay empty until a photo is saved through
                            // tomarFotoButton.
                            uploadImageContent.IsVisible = true;
                        }
                    }
                    else
                    {
                        await DisplayAlert("Se ha producido un error inesperado", "Favor vuelva a intentarlo más tarde", "Ok");
                        await Navigation.PopAsync();
                    }
                }
                else
                {
                    await DisplayAlert("Se ha producido un error inesperado", "Favor vuelva a intentarlo más tarde", "Ok");
                    await Navigation.PopAsync();
                }
            }
        }

        private void setDatosNuevoTicket()
        {
            // Fills the ticket form from the user object; it is called only after a non-empty
            // "foto" attribute has been confirmed.
            BindingContext = usuario;
            nombeEntry.Text = usuario.loginUserInfo.nombres + " " + usuario.loginUserInfo.apellidos;
            rutEntry.Text = usuario.loginUserInfo.rut;
            // Shows local time, whereas comprarButton_Clicked sends UTC values to the server.
            fechaEntry.Text = DateTime.Now.ToString("dd/MM/yyyy HH:mm");
            // If there is no "valor" attribute, the field shows just "$".
            valorEntry.Text = "$" + usuario.loginUserInfo.atributos.Find(a => a.nombre.ToLower().Equals("valor"))?.valor;
        }

        async void ShowCamera()
        {
            try
            {
                var storeCameraMediaOptions = new StoreCameraMediaOptions
                {
                    Name = "alteno_photo_" + DateTime.Now.ToString("yyyyMMddHHmmss") + ".jpg",
                    CustomPhotoSize = 40,
                    PhotoSize = PhotoSize.Small,
                    CompressionQuality = 50
                };
                // Returns null when the user cancels the camera, in which case nothing changes.
                MediaFile file = await CrossMedia.Current.TakePhotoAsync(storeCameraMediaOptions);
                if (file != null)
                {
                    using (System.IO.Stream ImageStream = file.GetStream())
                    {
                        // The bytes are read from the file on disk at file.Path, not from
                        // ImageStream.
                        using var stream = new FileStream(file.Path, FileMode.Open, FileAccess.Read);
                        byte[] fileBytes = new byte[stream.Length];
                        stream.Read(fileBytes, 0, Convert.ToInt32(stream.Length));

                        // Photos larger than 500000 bytes are shrunk through the platform
                        // IMediaService to 500 by 500 before being kept and uploaded.
                        if (fileBytes.Length > 500000)
                        {
                            fileBytes = DependencyService.Get<IMediaService>().ResizeImage(fileBytes, 500, 500);
                        }

                        // The short name is the last path segment; for example, "/a/b/foto.jpg"
                        // gives "foto.jpg".
                        var data = file.Path.Split('/');
                        archivoEnMemoria = new ArchivoEnMemoria(file.Path, file.Path, fileBytes, data[data.Length - 1]);
                        // Relabelling the button marks that the next tap uploads the stored photo.
                        tomarFotoButton.Text = "Guardar";
                        MostrarImagen(fileBytes);
                    }
                }
            }
            catch (Exception Ex)
            {
                Console.WriteLine("Exception choosing file: " + Ex.ToString());
                await DisplayAlert("Se ha producido un error inesperado", "Favor vuelva a intentarlo más tarde", "Ok");
            }
        }

        async void MostrarImagen(byte[] imageData)
        {
            try
            {
                Stream imgStream = new MemoryStream(imageData);
                // Only the preview is reduced: over 50000 bytes it is resized to 400 by 400, while
                // archivoEnMemoria keeps the bytes from ShowCamera.
                if (imageData.Length > 50000)
                {
                    imgStream = new MemoryStream(DependencyService.Get<IMediaService>().ResizeImage(imageData, 400, 400));
                }
                // The lambda returns the same MemoryStream on every call rather than a fresh one.
                fotoImage.Source = ImageSource.FromStream(() => imgStream);
            }
            catch (OutOfMemoryException ex)
            {
                await DisplayAlert("Se ha producido un error inesperado", "Dispositivo sin memoria", "Ok");
            }
            catch (Exception ex)
            {
                await DisplayAlert("Se ha producido un error inesperado", "Favor vuelva a intentarlo", "Ok");
            }
        }

        /// <summary>
        /// Maps the file name's suffix to an image subtype, case-sensitively. For example, "x.jpg"
        /// gives "jpeg", while "x.PNG" or an unknown suffix gives "".
        /// </summary>
        private string GetMime(string fileName)
        {
            if (fileName.EndsWith("png"))
                return "png";
            if (fileName.EndsWith("jpg"))
                return "jpeg";
            if (fileName.EndsWith("jpeg"))
                return "jpeg";
            return "";
        }

        async void tomarFotoButton_Clicked(object sender, EventArgs e)
        {
            // The presence of a stored photo chooses between capturing and uploading.
            if (archivoEnMemoria == null)
            {
                ShowCamera();
            }
            else
            {
                // The photo travels as base64. Nombre is the short file name, and Type is derived
                // from the full path.
                EnvioArchivoClass archivo = new EnvioArchivoClass
                {
                    ImageArray = Convert.ToBase64String(archivoEnMemoria.dataBytes),
                    Nombre = archivoEnMemoria.nombreCorto,
                    Type = GetMime(archivoEnMemoria.nombre),
                };

                EnvioAtributoClass atributo = new EnvioAtributoClass
                {
                    IdUsuario = usuario.loginUserInfo.userId,
                    NombreAtributo = "Foto",
                    File = archivo
                };

                ProgressDialog.IsVisible = true;
                RespuestaServer respuesta = await ServerClient.OperarMetodoPost(StaticData.API_CASINO + "PerfilUsuario/CrearAtributo", JsonConvert.SerializeObject(atributo));
                ProgressDialog.IsVisible = false;

                if (respuesta.statusCode == HttpStatusCode.OK)
                {
                    // After a successful upload, the attributes are fetched again so the server's
                    // new "foto" value is checked rather than assumed.
                    JObject parametros = new JObject();
                    parametros.Add("IdUsuario", usuario.loginUserInfo.userId);
                    ProgressDialog.IsVisible = true;
                    respuesta = await ServerClient.OperarMetodoPost(StaticData.API_CASINO + "PerfilUsuario/GetAll", parametros.ToString());
                    ProgressDialog.IsVisible = false;
                    if (respuesta.statusCode == HttpStatusCode.OK)
                    {
                        var info = JObject.Parse(respuesta.respuesta);
                        List<Atributo> data = JsonConvert.DeserializeObject<List<Atributo>>(info.GetValue("data").ToString());
                        if (data.Count > 0)
                        {
                            usuario.loginUserInfo.atributos = data;
                            FileManager.WriteInfoUsuario(JsonConvert.SerializeObject(usuario));

                            Atributo foto = usuario.loginUserInfo.atributos.Find(a => a.nombre.ToLower().Equals("foto"));
                            // The upload area is hidden and the form filled only when the reloaded
                            // "foto" is non-empty. Every failure along this path alerts and pops
                            // the page.
                            if (foto != null && !string.IsNullOrEmpty(foto?.valor))
                            {
                                uploadImageContent.IsVisible = false;
                                setDatosNuevoTicket();
                            }
                            else
                            {
                                await DisplayAlert("Se ha producido un error inesperado", "Favor vuelva a intentarlo más tarde", "Ok");
                                await Navigation.PopAsync();
                            }
                        }
                        else
                        {
                            await DisplayAlert("Se ha producido un error inesperado", "Favor vuelva a intentarlo más tarde", "Ok");
                            await Navigation.PopAsync();
                        }
                    }
                    else
                    {
                        await DisplayAlert("Se ha producido un error inesperado", "Favor vuelva a intentarlo más tarde", "Ok");
                        await Navigation.PopAsync();
                    }
                }
                else
                {
                    await DisplayAlert("Se ha producido un error inesperado", "Favor vuelva a intentarlo más tarde", "Ok");
                    await Navigation.PopAsync();
                }
            }
        }

        async void comprarButton_Clicked(object sender, EventArgs e)
        {
            // Nothing is sent unless the confirmation box is checked.
            if (confirmacionCheck.IsChecked)
            {
                JObject parametros = new JObject();
                parametros.Add("IdUsuario", usuario.loginUserInfo.userId);
                // Fecha is the UTC date with its time part always 00:00:00, and Hora carries the
                // UTC time. Near midnight these can differ from the local date shown in
                // fechaEntry.
                parametros.Add("Fecha", DateTime.UtcNow.Date.ToString("yyyy-MM-ddTHH:mm:ss"));
                parametros.Add("Hora", DateTime.UtcNow.ToString("HH:mm"));
                parametros.Add("Nombre", usuario.loginUserInfo.nombres + " " + usuario.loginUserInfo.apellidos);
                parametros.Add("Rut", usuario.loginUserInfo.rut);
                parametros.Add("Tipo", usuario.loginUserInfo.atributos.Find(a => a.nombre.ToLower().Equals("tipocliente"))?.valor);
                // The numeric codes 1 used here and for IdTipoMenu follow the meanings given in
                // the inline comments.
                parametros.Add("IdFormaPagoTicket", 1);    //1 DESCUENTO POR LIQUIDACION
                // The price must parse as an int. For example, "3500" works, while "3.500" or a
                // missing attribute shows an alert and sends no request.
                if (!int.TryParse(usuario.loginUserInfo.atributos.Find(a => a.nombre.ToLower().Equals("valor"))?.valor, out int valor))
                {
                    await DisplayAlert("Se ha producido un error inesperado", "Favor vuelva a intentarlo más tarde", "Ok");
                    return;
                }
                parametros.Add("Valor", valor);
                parametros.Add("Anulado", false);
                parametros.Add("Estado", "Emitido");
                parametros.Add("Modalidad", "App");
                parametros.Add("IdTipoMenu", 1);    //ALMUERZO
                ProgressDialog.IsVisible = true;
                RespuestaServer respuesta = await ServerClient.OperarMetodoPost(StaticData.API_CASINO + "Ticket/CrearTicket", parametros.ToString());
                ProgressDialog.IsVisible = false;
                if (respuesta.statusCode == HttpStatusCode.OK)
                {
                    // Even with an OK status, response.isValid decides success; otherwise the
                    // server's errorMessage is shown and the page stays open.
                    TicketApiResponse response = JsonConvert.DeserializeObject<TicketApiResponse>(respuesta.respuesta, StaticData.JSON_SETTINGS);
                    if (response.isValid)
                    {
                        // The message is sent before navigating, so subscribers can reload their
                        // ticket list. PopAsync is not awaited before the TicketPage push for
                        // response.data.
                        MessagingCenter.Send<NuevoTicketPage>(this, "RefrescarTickets");
                        Navigation.PopAsync();
                        Navigation.PushAsync(new TicketPage(usuario, response.data), true);
                    }
                    else
                    {
                        await DisplayAlert("¡Atención!", response.error.errorMessage, "Ok");
                    }
                }
                else
                {
                    await DisplayAlert("Se ha producido un error inesperado", "Favor vuelva a intentarlo mas tarde", "Ok");
                }
            }
        }
    }
}
