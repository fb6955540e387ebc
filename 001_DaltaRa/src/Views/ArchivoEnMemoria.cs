/*
 * Two plain data holders: one keeps a file's path, names and raw bytes in memory, the other
 * carries an id, a type and the image as a string.
 */
using Plugin.Media;
using Plugin.Media.Abstractions;
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Web;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace DaltaRa.Views
{
    /// <summary>
    /// Preserve with AllMembers keeps every member from being stripped by the Xamarin linker.
    /// </summary>
    [Xamarin.Forms.Internals.Preserve(AllMembers = true)]
    public class ArchivoParaEnviar
    {
        public string Id { get; set; }
        public string Type { get; set; }
        public string ImageArray { get; set; }
    }

    [Xamarin.Forms.Internals.Preserve(AllMembers = true)]
    public class ArchivoEnMemoria
    {
        public ArchivoEnMemoria(string path, string nombre, Byte[] dataBytes, string nombreCorto)
        {
            this.path = path;
            this.nombre = nombre;
            // The array reference is stored as given, not copied, so later changes by the caller
            // show here.
            this.dataBytes = dataBytes;
            this.nombreCorto = nombreCorto;
        }
        public String path { get; set; }
        public String nombre { get; set; }
        public String nombreCorto { get; set; }
        public Byte[] dataBytes { get; set; }
    }
}
