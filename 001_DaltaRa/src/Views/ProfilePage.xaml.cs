/*
 * Shows the stored user's profile and lets them edit their name, surname and RUT, choose a new
 * photo from the camera, the gallery or an "ImagenEditada" message, and log out. Each image source
 * fills the archivoEnMemoria field and shows a preview. The save button first posts the text
 * fields; if an image is pending, EditarImagen then uploads it as base64, saves the returned photo
 * URL and sends "ReloadImage". The usuario field is the shared model that saves change and persist
 * through FileManager. RutValido and Digito check a RUT against its modulo-11 check digit, where
 * "K" stands for 10.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using FFImageLoading.Forms;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Plugin.Media;
using Plugin.Media.Abstractions;
using DaltaRa.Interfaces;
using DaltaRa.Manager;
using DaltaRa.Resources;
using DaltaRa.StaticValues;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DaltaRa.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProfilePage : ContentPage
    {
        /// <summary>
        /// Model the page binds to and updates; it is written back to storage after each successful
        /// save.
        /// </summary>
        RespuestaLoginClass usuario;
        public ProfilePage(RespuestaLoginClass usuario)
        {
            InitializeComponent();
            // Page state comes from the stored user info, so later saves and the stored copy stay
            // the same object graph.
            this.usuario = FileManager.GetInfoUsuario();
            // An invalid or null foto URL throws here and is swallowed, leaving the image from the
            // XAML. Caching is off so a new photo at the same URL is downloaded again.
            try
            {
                ProfileImage.Source = new UriImageSource { CachingEnabled = false, Uri = new System.Uri(this.usuario.loginUserInfo.foto) };

            }
            catch (Exception)
            {

            }

            // XAML bindings read their values from the stored user model.
            this.BindingContext = this.usuario;

            // Edited images from ImageEditor arrive here and become the pending upload.
            MessagingCenter.Subscribe<ImageEditor, ImageEditorInfo>(this, "ImagenEditada", (sender1, imageEditorInfo) =>
            {
                GenerarImagenEditor(imageEditorInfo);

            });

            var analyticsService = DependencyService.Get<IFirebaseAnalyticsService>();
            analyticsService?.SetView("Perfil", "Perfil");
        }
        /// <summary>
        /// Pending new photo; null means none was chosen, which decides whether saving also uploads
        /// an image.
        /// </summary>
        ArchivoEnMemoria archivoEnMemoria;
        /// <summary>
        /// Expects archivoEnMemoria to already exist from an earlier camera or gallery pick, since
        /// only its bytes and name are replaced and its nombreCorto is reused.
        /// </summary>
        private void GenerarImagenEditor(ImageEditorInfo imageEditorInfo)
        {
            var stream = imageEditorInfo.stream;
            MemoryStream memoryStream = new MemoryStream();
            stream.CopyTo(memoryStream);
            archivoEnMemoria.dataBytes = memoryStream.ToArray();
            // For example, location "/tmp" and nombreCorto "a.jpg" give "/tmp/a.jpg"; GetMime
            // later reads the type from this suffix.
            archivoEnMemoria.nombre = imageEditorInfo.location + "/" + archivoEnMemoria.nombreCorto;
            MostrarImagen(memoryStream.ToArray());
        }
        private async void EditarPerfilButton_Clicked(object sender, EventArgs e)
        {
            AppCenterManager.setEvent("Clic Editar Perfil");
            JObject jObject = new JObject();
            jObject.Add("UserId", usuario.loginUserInfo.userId);
            jObject.Add("Nombre", NombresEntry.Text);
            jObject.Add("Apellido", ApellidosEntry.Text);
            jObject.Add("Rut", RutEntry.Text);
            jObject.Add("Email", usuario.loginUserInfo.email);
            jObject.Add("Telefono", usuario.loginUserInfo.telefono);

            string mensaje = jObject.ToString();
            // The progress overlay stays up across the image upload when one follows; EditarImagen
            // hides it.
            ProgressDialog.IsVisible = true;
            var response = await ServerClient.OperarMetodoPost(StaticData.TRANSVERSAL_API_URL + "Login/UserUpdate",
                mensaje);

            if (archivoEnMemoria == null)
            {
                ProgressDialog.IsVisible = false;
            }

            // The local model and storage change only after the server accepts the update.
            if (response.statusCode == HttpStatusCode.OK)
            {
                usuario.loginUserInfo.nombres = NombresEntry.Text;
                usuario.loginUserInfo.apellidos = ApellidosEntry.Text;
                usuario.loginUserInfo.rut = RutEntry.Text;
                FileManager.WriteInfoUsuario(JsonConvert.SerializeObject(usuario));

                // With an image pending, the confirmation comes from EditarImagen instead, so only
                // one alert shows.
                if (archivoEnMemoria == null)
                {
                    await DisplayAlert(AppResources.informacion_actualizada, "", "Ok");
                }
            }
            else
            {
                await DisplayAlert(AppResources.error_inesperado, "", "Ok");
            }

            // The upload starts whatever the user update's status was, and it is not awaited.
            if (archivoEnMemoria != null)

            {
                EditarImagen();
            }
        }
        private async void EditarImagen()
        {
            try
            {
                JObject jObject = new JObject();
                jObject.Add("Id", usuario.loginUserInfo.userId);
                // An unrecognised extension sends an empty Type.
                jObject.Add("Type", GetMime(archivoEnMemoria.nombre));
                jObject.Add("ImageArray", Convert.ToBase64String(archivoEnMemoria.dataBytes));
                var resp = await ServerClient.OperarMetodoPost(StaticData.API_URL + "Usuarios/UpdateImgPerfil", jObject.ToString());
                ProgressDialog.IsVisible = false;
                if (resp.statusCode == HttpStatusCode.OK)
                {
                    await DisplayAlert(AppResources.informacion_actualizada, "", "Ok");
                    // The reply is read as {"data": {"urlFile": ...}}; a missing key throws into
                    // the catch below.
                    var response = JObject.Parse(resp.respuesta);
                    response = JObject.Parse(response.GetValue("data").ToString());
                    usuario.loginUserInfo.foto = response.GetValue("urlFile").ToString();
                    FileManager.WriteInfoUsuario(JsonConvert.SerializeObject(usuario));
                    try
                    {
                        // Other subscribers use this message to refresh the photo; errors from the
                        // send are ignored.
                        MessagingCenter.Send(this, "ReloadImage");
                    }
                    catch
                    {

                    }
                }
                else
                {
                    await DisplayAlert(AppResources.error_inesperado, "", "Ok");
                }
            }
            catch (Exception)
            {
                ProgressDialog.IsVisible = false;
                await DisplayAlert(AppResources.error_inesperado, "", "Ok");
            }
        }
        /// <summary>
        /// Case-sensitive suffix match without the dot: "a.jpg" gives "jpeg", while "a.JPG" gives
        /// "".
        /// </summary>
        private String GetMime(String fileName)
        {
            if (fileName.EndsWith("png"))
            {
                return "png";
            }
            else if (fileName.EndsWith("jpg"))
            {
                return "jpeg";
            }
            else if (fileName.EndsWith("jpeg"))
            {
                return "jpeg";
            }
            else
            {
                return "";
            }


        }
        private async void ShowCamera()
        {
            try
            {
                IMedia mediaPlugin = CrossMedia.Current;
                // The ".jpg" name makes GetMime return "jpeg" for camera shots.
                var mediaOptions = new StoreCameraMediaOptions { Name = "alteno_photo_" + DateTime.Now.ToString("yyyyMMddHHmmss") + ".jpg" };
                var file = await mediaPlugin.TakePhotoAsync(mediaOptions);
                if (file != null)
                {
                    using var stream = file.GetStream();
                    string path = file.Path;
                    using FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read);
                    // The whole file is read at once; sizes above int.MaxValue throw in ToInt32
                    // and end in the error alert.
                    byte[] fileBytes = new byte[fs.Length];
                    fs.Read(fileBytes, 0, System.Convert.ToInt32(fs.Length));
                    // Photos over 5,000,000 bytes go through the platform ResizeImage with 1000 by
                    // 1000 before being kept.
                    if (fileBytes.Length > 5000000)
                    {
                        fileBytes = DependencyService.Get<IMediaService>().ResizeImage(fileBytes, 1000, 1000);
                    }

                    // The last path segment becomes the short name, e.g. "/a/b/x.jpg" gives
                    // "x.jpg".
                    string[] Tramos = file.Path.Split('/');

                    archivoEnMemoria = new ArchivoEnMemoria(file.Path, file.Path, fileBytes, Tramos[Tramos.Length - 1]);
                    MostrarImagen(fileBytes);
                }
            }
            catch (Exception ex)
            {
                System.Console.WriteLine("Exception choosing file: " + ex.ToString());
                await DisplayAlert(AppResources.error_inesperado, "", "Ok");
            }
        }
        private async void ShowFilePicker()
        {
            try
            {
                await CrossMedia.Current.Initialize();
                var file = await CrossMedia.Current.PickPhotoAsync(new PickMediaOptions
                {
                    CustomPhotoSize = 30
                });

                if (file != null)
                {
                    string filePath = file.Path;
                    using var stream = file.GetStream();
                    MemoryStream memoryStream = new MemoryStream();
                    stream.CopyTo(memoryStream);
                    // Files without a png, jpg or jpeg suffix are dropped without a message,
                    // leaving any earlier pending image in place.
                    if (filePath.EndsWith("png") || filePath.EndsWith("jpg") || filePath.EndsWith("jpeg"))
                    {
                        string[] Tramos = file.Path.Split('/');
                        archivoEnMemoria = new ArchivoEnMemoria(file.AlbumPath, filePath, memoryStream.ToArray(), Tramos[Tramos.Length - 1]);
                        MostrarImagen(memoryStream.ToArray());
                    }
                }
            }
            catch (Exception ex)
            {
                System.Console.WriteLine("Exception choosing file: " + ex.ToString());
                await DisplayAlert(AppResources.error_inesperado, "", "Ok");
            }
        }
        /// <summary>
        /// Only the preview is shrunk: data over 50,000 bytes is shown through ResizeImage with 400
        /// by 400, while archivoEnMemoria keeps the full bytes for upload.
        /// </summary>
        private void MostrarImagen(byte[] imageData)
        {
            Stream imgStream = new MemoryStream(imageData);
            if (imageData.Length > 50000)
            {
                imgStream = new MemoryStream(DependencyService.Get<IMediaService>().ResizeImage(imageData, 400, 400));
            }

            ProfileImage.Source = ImageSource.FromStream(() => imgStream);

        }

        /// <summary>
        /// Cancel, or dismissing the sheet, matches neither option and does nothing.
        /// </summary>
        private async void ProfileImage_Tapped(object sender, EventArgs e)
        {
            string action = await DisplayActionSheet(null, "Cancelar", null, "Tomar Fotografía", "Galería");
            if (action != null)
            {
                if (action.Equals("Tomar Fotografía"))
                {
                    ShowCamera();
                }
                else if (action.Equals("Galería"))
                {
                    ShowFilePicker();
                }
            }

        }

        /// <summary>
        /// Offers the same choices as tapping the image.
        /// </summary>
        private async void Camera_Clicked(object sender, EventArgs e)
        {
            string action = await DisplayActionSheet(null, "Cancelar", null, "Tomar Fotografía", "Galería");
            if (action != null)
            {
                if (action.Equals("Tomar Fotografía"))
                {
                    ShowCamera();
                }
                else if (action.Equals("Galería"))
                {
                    ShowFilePicker();
                }
            }

        }

        /// <summary>
        /// Logout clears the stored user info by writing an empty string, then replaces the root
        /// page; outside iOS the public page is wrapped in a NavigationPage.
        /// </summary>
        private async void CerrarSesionButton_Clicked(object sender, EventArgs e)
        {
            bool action = await DisplayAlert("Cerrar Sesión", "¿Desea Cerrar Sesión?", "Cerrar Sesión", "Cancelar");
            if (action)
            {
                await ClaveUnicaManager.ClaveUnicaLogout();
                FileManager.WriteInfoUsuario("");

                if (Device.RuntimePlatform == "iOS")
                {
                    Application.Current.MainPage = new PublicMasterPage();
                }
                else
                {
                    Application.Current.MainPage = new NavigationPage(new PublicMasterPage());
                }

            }
        }

        /// <summary>
        /// Dots are removed and the text uppercased before checking. For example "12.345.678-5"
        /// becomes "12345678-5", and Digito(12345678) returns "5", so it is valid. Null, empty or
        /// too-large numbers throw and return false.
        /// </summary>
        public bool RutValido(string rut)
        {
            try
            {
                rut = rut.Replace(".", "").Replace(".", "").Replace(".", "").ToUpper();
                Regex expresion = new Regex(@"^([0-9]+-[0-9K])$");
                // Taken before the format check; an empty string throws here and ends in false.
                string dv = rut.Substring(rut.Length - 1, 1);
                if (!expresion.IsMatch(rut))
                {
                    return false;
                }
                char[] charCorte = { '-' };
                string[] rutTemp = rut.Split(charCorte);
                // int.Parse overflows for bodies above int.MaxValue, which the catch turns into
                // false.
                if (dv != Digito(int.Parse(rutTemp[0])))
                {
                    return false;
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Weights 2 to 7 repeat from the rightmost digit. For 12345678 the products
        /// 16+21+24+25+24+21+4+3 give 138; 138 % 11 = 6 and 11 - 6 = 5. Digito(0) skips the loop,
        /// so 11 - 0 = 11 and it returns "0".
        /// </summary>
        public string Digito(int rut)
        {
            int suma = 0;
            int multiplicador = 1;
            while (rut != 0)
            {
                multiplicador++;
                if (multiplicador == 8)
                    multiplicador = 2;
                suma += (rut % 10) * multiplicador;
                rut /= 10;
            }
            // A result of 11 maps to "0" and 10 maps to "K"; the rest are returned as their digit.
            suma = 11 - suma % 11;
            if (suma == 11)
            {
                return "0";
            }
            else if (suma == 10)
            {
                return "K";
            }
            else
            {
                return suma.ToString();
            }
        }


    }
}
