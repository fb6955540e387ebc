/*
 * Lets the user attach a PDF or a photo to a form field. The file is uploaded as Base64 JSON to
 * the workflow API, and the file URL the server returns becomes the field's value. A button tap
 * leads to ShowFilePicker or ShowCamera, which load the chosen file fully into archivoEnMemoria,
 * show its short name and start UploadImg with the document or image endpoint. UploadImg shows the
 * spinner during the POST; on a valid reply with a URL it writes campo.valor, turns the name blue
 * and raises valueChanged. The failure paths that return without raising an exception clear the
 * name instead.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Plugin.Media;
using Plugin.Media.Abstractions;
using DaltaRa.Interfaces;
using DaltaRa.Manager;
using DaltaRa.StaticValues;
using DaltaRa.Structure;
using DaltaRa.Views;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace DaltaRa.GraphicStructure.Formularios
{
    public class FormularioTipoFile : StackLayout
    {
        public EventHandler valueChanged;
        /// <summary>
        /// The last file loaded into memory; UploadImg reads its bytes and names, so it must be set
        /// before each upload starts.
        /// </summary>
        public ArchivoEnMemoria archivoEnMemoria;
        ImageButton photoButton;
        ImageButton fileButton;
        Label archivoText;
        ActivityIndicator indicator;
        CampoFormulario campo;
        public FormularioTipoFile(CampoFormulario campo)
        {
            HorizontalOptions = LayoutOptions.FillAndExpand;
            Orientation = StackOrientation.Vertical;
            this.campo = campo;


            // Visible for "fileSelection" and "filePhotoSelection"; the camera button covers
            // "photoSelection" and "filePhotoSelection", so the combined type shows both.
            fileButton = new ImageButton
            {
                Source = "select_file_icon",
                HeightRequest = 70,
                WidthRequest = 70,
                BackgroundColor = Color.Transparent,
                IsVisible = campo.tipoDato.Equals("fileSelection") || campo.tipoDato.Equals("filePhotoSelection"),
                Margin = new Thickness(10, 0, 10, 0)
            };

            photoButton = new ImageButton
            {
                Source = "select_camera_icon",
                HeightRequest = 70,
                WidthRequest = 70,
                BackgroundColor = Color.Transparent,
                IsVisible = campo.tipoDato.Equals("photoSelection") || campo.tipoDato.Equals("filePhotoSelection"),
                Margin = new Thickness(10, 0, 10, 0)
            };

            // Empty until a file is chosen; its colour also shows upload status, the title colour
            // while pending and blue once the server has accepted the file.
            archivoText = new Label
            {
                Text = null,
                FontSize = 13,
                MaxLines = 1,
                LineBreakMode = LineBreakMode.MiddleTruncation,
                TextColor = SolicitudesStaticValues.COLOR_TITULOS,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                HorizontalTextAlignment = TextAlignment.Center
            };

            // The spinner runs all the time and is shown or hidden only through IsVisible around
            // the upload request.
            indicator = new ActivityIndicator()
            {
                IsEnabled = true,
                IsRunning = true,
                IsVisible = false,
                HeightRequest = 20,
                WidthRequest = 20,
                Color = SolicitudesStaticValues.COLOR_TITULOS,
                BackgroundColor = Color.Transparent
            };

            fileButton.Clicked += (object s, EventArgs o) =>
            {
                ShowFilePicker();
            };
            photoButton.Clicked += (object s, EventArgs o) =>
            {
                ShowCamera();
            };


            StackLayout stackLayout = new StackLayout()
            {
                Orientation = StackOrientation.Vertical,
            };

            stackLayout.HorizontalOptions = LayoutOptions.FillAndExpand;

            Label label = new Label()
            {
                Text = campo.titulo,
                TextColor = SolicitudesStaticValues.COLOR_TITULOS,
                FontSize = SolicitudesStaticValues.TITLE_FONT_SIZE,
                Margin = new Thickness(0, 0, 10, 0),
                FontAttributes = FontAttributes.Bold,
                VerticalOptions = LayoutOptions.Center,
            };

            stackLayout.Children.Add(label);
            StackLayout stackViewButtons = new StackLayout()
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };
            stackViewButtons.Children.Add(fileButton);
            stackViewButtons.Children.Add(photoButton);
            stackLayout.Children.Add(stackViewButtons);

            StackLayout stackViewText = new StackLayout()
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };
            stackViewText.Children.Add(indicator);
            stackViewText.Children.Add(archivoText);
            stackLayout.Children.Add(stackViewText);

            Children.Add(stackLayout);
        }

        /// <summary>
        /// Declared async void and called from the click handler without being awaited, so
        /// exceptions are caught here because none would reach the caller.
        /// </summary>
        async void ShowFilePicker()
        {

            try
            {

                // Restricted to PDF; a null result means the user cancelled, and nothing changes.
                var fileData = await FilePicker.PickAsync(new PickOptions
                {
                    PickerTitle = "Selecciona un archivo",
                    FileTypes = FilePickerFileType.Pdf
                });



                if (fileData != null)
                {
                    var path = fileData.FullPath;

                    using var fileStream = await fileData.OpenReadAsync();
                    var memoryStream = new MemoryStream();
                    // The whole file is buffered in memory, because the upload sends it as one
                    // Base64 string.
                    fileStream.CopyTo(memoryStream);
                    string str = Encoding.UTF8.GetString(memoryStream.ToArray());

                    // The arguments are full path, file name, contents and the file name again;
                    // the last one is the short name shown in the label and used for the type.
                    archivoEnMemoria = new ArchivoEnMemoria(
                        fileData.FullPath, fileData.FileName,
                        memoryStream.ToArray(),
                        fileData.FileName);

                    archivoText.Text = archivoEnMemoria.nombreCorto;
                    // Not awaited, so this method continues at once, and the upload reports its
                    // outcome only through the label and valueChanged.
                    UploadImg("Upload/Doc");

                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Exception choosing file: " + ex.ToString());
                await App.Current.MainPage.DisplayAlert("Se ha producido un error inesperado", "Favor vuelva a intentarlo más tarde", "Ok");
            }
        }

        async void ShowCamera()
        {
            try
            {

                // Any answer other than the two option labels leaves file null, and the method
                // ends without changes.
                string action = await App.Current.MainPage.DisplayActionSheet("Seleccione", "Cancelar", null, new string[] { "Galería", "Cámara" });

                MediaFile file = null;

                if (!string.IsNullOrEmpty(action))
                {
                    if (action.Equals("Cámara"))
                    {
                        file = await CrossMedia.Current.TakePhotoAsync(new Plugin.Media.Abstractions.StoreCameraMediaOptions() { PhotoSize = Plugin.Media.Abstractions.PhotoSize.Medium });
                    }
                    else if (action.Equals("Galería"))
                    {
                        file = await CrossMedia.Current.PickPhotoAsync(new Plugin.Media.Abstractions.PickMediaOptions { CustomPhotoSize = 30 });
                    }
                }

                if (file != null)
                {
                    // The plugin's stream is closed and the photo is read again from file.Path, so
                    // the bytes come from the saved file.
                    file.GetStream().Dispose();

                    using FileStream fs = new FileStream(file.Path, FileMode.Open, FileAccess.Read);

                    Byte[] dataBytes = new byte[fs.Length];

                    fs.Read(dataBytes, 0, Convert.ToInt32(fs.Length));

                    // Photos over 5,000,000 bytes go through the platform IMediaService resize
                    // with 1000 by 1000 arguments; for example, a 6,000,000-byte picture is
                    // resized, and a 4,800,000-byte one is sent as it is.
                    if(dataBytes.Length > 5000000)
                    {
                        dataBytes = DependencyService.Get<IMediaService>().ResizeImage(dataBytes, 1000, 1000);
                    }

                    // The short name is the last '/' segment of the path, so
                    // "/storage/Pictures/IMG_01.jpg" gives "IMG_01.jpg"; a path without '/' is
                    // used whole.
                    string[] pathSplit = file.Path.Split('/');
                    archivoEnMemoria = new ArchivoEnMemoria(
                         file.Path, pathSplit[pathSplit.Length - 1],
                        dataBytes,
                        pathSplit[pathSplit.Length - 1]);
                    archivoText.Text = archivoEnMemoria.nombreCorto;
                    // Photos go to the image endpoint and PDFs to the document endpoint; both
                    // share the same request shape.
                    UploadImg("Upload/Img");
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Exception choosing file: " + ex.ToString());
                await App.Current.MainPage.DisplayAlert("Se ha producido un error inesperado", "Favor vuelva a intentarlo más tarde", "Ok");
            }
        }

        /// <summary>
        /// url is a relative endpoint appended to StaticData.API_WORKFLOW; nothing is returned, so
        /// the result shows only through the label, campo.valor and valueChanged.
        /// </summary>
        async void UploadImg(string url)
        {
            try
            {
                // Resets the colour so a name left blue by an earlier upload does not look
                // accepted while the new upload runs.
                archivoText.TextColor = SolicitudesStaticValues.COLOR_TITULOS;
                JObject requestObj = new JObject();
                requestObj.Add("FileArray", Convert.ToBase64String(archivoEnMemoria.dataBytes));
                // Type is the text after the last '.', so "report.v2.pdf" gives "pdf"; a name with
                // no dot sends the whole name.
                requestObj.Add("Type", archivoEnMemoria.nombreCorto.Split('.').Last());
                requestObj.Add("Nombre", archivoEnMemoria.nombre);

                indicator.IsVisible = true;
                RespuestaServer responseServer = await Manager.ServerClient.OperarMetodoPost(StaticData.API_WORKFLOW + url,
                                                            JsonConvert.SerializeObject(requestObj));
                indicator.IsVisible = false;

                // Any status other than 200 clears the name and leaves campo.valor unchanged.
                if (responseServer.statusCode == HttpStatusCode.OK)
                {

                    ResUloadImg response = JsonConvert.DeserializeObject<ResUloadImg>(
                                                responseServer.respuesta,
                                                StaticData.JSON_SETTINGS);

                    // Only a valid reply that carries a non-empty urlFile is accepted; isValid set
                    // to true with an empty URL counts as a failure.
                    if (response.isValid)
                    {
                        if (!string.IsNullOrEmpty(response?.urlFile))
                        {
                            // The field stores the server URL rather than the local path, so later
                            // readers of valor see the uploaded location.
                            campo.valor = response.urlFile;
                            archivoText.TextColor = Color.Blue;

                            if (valueChanged != null)
                            {
                                valueChanged(campo, null);
                            }
                            return;
                        }
                    }
                    archivoText.Text = null;
                    return;
                }
                archivoText.Text = null;
            }
            catch
            {
                // Network, parsing and other errors all end here without rethrowing; only the
                // cleared label shows the failure.
                archivoText.Text = null;
                return;
            }

        }
    }

    /// <summary>
    /// Reply from the upload endpoint, deserialised with StaticData.JSON_SETTINGS; urlFile and
    /// isValid drive the success check in UploadImg.
    /// </summary>
    public class ResUloadImg
    {
        public string urlFile { get; set; }
        public bool isValid { get; set; }
        public string errorMessage { get; set; }
    }
}
