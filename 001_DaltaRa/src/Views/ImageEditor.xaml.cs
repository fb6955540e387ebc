/*
 * Shows an image in an editor page. When the user saves, it reads the edited image as a stream,
 * sends it with the save location as an "ImagenEditada" message, and closes the page. If reading
 * the stream fails, it shows an alert and stays open.
 */
using DaltaRa.StaticValues;
using System;
using System.IO;
using Syncfusion.SfImageEditor.XForms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DaltaRa.Views
{
    [Xamarin.Forms.Internals.Preserve(AllMembers = true)]
    public class ImageEditorInfo
    {
        public string location { get; set; }
        public Stream stream { get; set; }
        
    }
     [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ImageEditor : ContentPage
    {
        public ImageEditor(ArchivoEnMemoria archivoEnMemoria)
        {
           
                InitializeComponent();
                imageEditor.Source = archivoEnMemoria.nombre;
                DependencyService.Get<IFirebaseAnalyticsService>()?.SetView("Editor Imagen", "");
            
        }

        private async void imageEditor_ImageSaved(object sender, ImageSavedEventArgs args)
        {
          
            
            
            
            // The alert and the navigation touch the UI, so they run on the main thread.
            Device.BeginInvokeOnMainThread(async () =>
            {
                
                Stream stream = null;
                try
                {
                    stream = await imageEditor.GetStream();
                }
                catch(Exception ex) { await DisplayAlert("Se ha producido un error inesperado", "Favor vuelva a intentarlo más tarde", "Ok"); return; }
                // Subscribers must register for sender type ImageEditor and this message name. The
                // stream is passed on without being disposed here.
                MessagingCenter.Send(this, "ImagenEditada", new ImageEditorInfo { stream = stream, location = args.Location });
                 Navigation.PopAsync();
                
                
            });


        }
    }
}
