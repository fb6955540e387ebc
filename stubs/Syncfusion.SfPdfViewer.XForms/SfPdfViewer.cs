// Stand-in for Syncfusion's SfPdfViewer (Syncfusion.SfPdfViewer.XForms): keeps the bytes of the document given to
// LoadDocument (or bound to InputFileStream) and shows their size in a Label; nothing is rendered.
using System.IO;
using Xamarin.Forms;

namespace Syncfusion.SfPdfViewer.XForms
{
    public class ToolbarSettings
    {
        public bool Enabled { get; set; } = true;
    }

    public class SfPdfViewer : ContentView
    {
        public static readonly BindableProperty InputFileStreamProperty = BindableProperty.Create(nameof(InputFileStream), typeof(Stream), typeof(SfPdfViewer),
            propertyChanged: (b, o, n) => { if (n is Stream stream) ((SfPdfViewer)b).LoadDocument(stream); });

        readonly Label size = new Label();
        byte[] document;

        public SfPdfViewer() => Content = size;

        public ToolbarSettings Toolbar { get; } = new ToolbarSettings();
        public Stream InputFileStream { get => (Stream)GetValue(InputFileStreamProperty); set => SetValue(InputFileStreamProperty, value); }

        public void LoadDocument(Stream stream)
        {
            using (var memory = new MemoryStream())
            {
                stream.CopyTo(memory);
                document = memory.ToArray();
            }
            size.Text = $"PDF document: {document.Length} bytes";
        }
    }
}
