/*
 * Downloads a PDF from a URL and shows it in a Syncfusion viewer with its built-in toolbar turned
 * off. The constructor sets the page title from the content item and starts the download without
 * waiting for it. GetStreamFromUrl fetches the file and hands the stream to AddSourceToPdf, which
 * loads it into the viewer. Any error during the fetch or the load shows an alert in Spanish.
 */
using Syncfusion.SfPdfViewer.XForms;
using System;
using System.ComponentModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.IO;
using System.Net.Http;
using System.Net;
using System.Threading.Tasks;
using Xamarin.Essentials;
using DaltaRa.Structure;
using Xamarin.Forms.Internals;
using Microsoft.AppCenter.Analytics;

namespace DaltaRa.Views
{
    public partial class PdfPage : ContentPage
    {
        string imagedir;
        string filename;

        string filePath;
        bool esPdf;
        public PdfPage(Contenido contenido, string url)
        {
            InitializeComponent();

            BackgroundImageSource = "backimage";
            Title = contenido.titulo;
            pdfViewer.Toolbar.Enabled = false;
            pdfViewer.IsVisible = true;

            // This is an async void call, so the constructor returns before the document arrives,
            // and failures are handled inside the method.
            AddSourceToPdf(url);

            // The null-conditional skips view logging when no Firebase service is registered.
            DependencyService.Get<IFirebaseAnalyticsService>()?.SetView("Pdf");
        }

        void AddToolBarItems()
        {
            // Adds a share icon whose command runs DownloadAndShareFile.
            ToolbarItems.Add(new ToolbarItem()
            {
                IconImageSource = "share_icon",
                Command = new Command(DownloadAndShareFile)
            });
        }

        private void Share_Clicked(object sender, EventArgs e)
        {
            DownloadAndShareFile();
        }

        void DownloadAndShareFile()
        {
        }

        async void ShareFile()
        {
            // Opens the platform share sheet for the file at filePath, using filename as the
            // title.
            await Share.RequestAsync(new ShareFileRequest
            {
                Title = filename,
                File = new ShareFile(filePath)

            });
        }

        void ShowProgress()
        {
            // Runs on the UI thread, so it can be called from background continuations.
            Device.BeginInvokeOnMainThread(() =>
            {
                IndicatorProgress.IsVisible = true;
            });
        }
        void HideProgress()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                IndicatorProgress.IsVisible = false;
            });
        }

        protected override void OnAppearing()
        {
        }

        async void AddSourceToPdf(string pdfDir)
        {
            try
            {
                Stream Pstream = await GetStreamFromUrl(pdfDir);
                // An exception from either the download or the load lands in the catch below.
                pdfViewer.LoadDocument(Pstream);
            }
            catch (Exception) { await DisplayAlert("Se ha producido un error inesperado", "Favor vuelva a intentarlo más tarde", "Ok"); }
        }

        async Task<Stream> GetStreamFromUrl(string URL)
        {
            using HttpClient httpClient = new HttpClient();
            var response = await httpClient.GetAsync(URL);
            // Only 302 Found is followed by hand. Any other status, such as 301 or 404, has its
            // body returned as it is.
            if (response.StatusCode == HttpStatusCode.Found)
            {
                // Only one redirect is followed. If the second response also redirects, its body
                // is returned as well.
                var redirectResponse = await httpClient.GetAsync(response.Headers.Location.AbsoluteUri);
                return await redirectResponse.Content.ReadAsStreamAsync();
            }
            else
            {
                return await response.Content.ReadAsStreamAsync();
            }

        }

        private void OnPropetyChanged(object sender, PropertyChangedEventArgs e)
        {
            e.PropertyName.Equals("IsLoading");
        }
    }
}
