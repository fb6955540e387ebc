// Stand-in for Syncfusion's SfImageEditor (Syncfusion.SfImageEditor.XForms): shows its image and a Save button with
// no editing tools; saving raises ImageSaved with the image's file as its location, and GetStream() gives the
// image's bytes.
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Syncfusion.SfImageEditor.XForms
{
    public class ImageSavedEventArgs : EventArgs
    {
        public ImageSavedEventArgs(string location) => Location = location;
        public string Location { get; }
    }

    public class SfImageEditor : ContentView
    {
        public static readonly BindableProperty SourceProperty = BindableProperty.Create(nameof(Source), typeof(ImageSource), typeof(SfImageEditor),
            propertyChanged: (b, o, n) => ((SfImageEditor)b).image.Source = (ImageSource)n);

        readonly Image image = new Image();

        public SfImageEditor()
        {
            var save = new Button { Text = "Save" };
            save.Clicked += (s, e) => ImageSaved?.Invoke(this, new ImageSavedEventArgs((Source as FileImageSource)?.File));
            Content = new StackLayout { Children = { image, save } };
        }

        public event EventHandler<ImageSavedEventArgs> ImageSaved;

        public ImageSource Source { get => (ImageSource)GetValue(SourceProperty); set => SetValue(SourceProperty, value); }

        public async Task<Stream> GetStream()
        {
            switch (Source)
            {
                case FileImageSource file: return File.OpenRead(file.File);
                case StreamImageSource stream: return await stream.Stream(CancellationToken.None);
                default: return null;
            }
        }
    }
}
