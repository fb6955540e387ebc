using System;
using System.IO;
using DaltaRa.Controls;
using DaltaRa.Interfaces;
using DaltaRa.Manager;
using DaltaRa.Structure;
using Xamarin.Forms;

namespace DaltaRa.Droid.Services
{
    /// <summary>
    /// The app's named text files in the data folder (setting DALTARA_DATA), its log (log.txt there),
    /// the last notification, the browser sign-in and toolbar icons made from image bytes.
    /// </summary>
    public class SaveAndLoad : ISaveAndLoad
    {
        public static string Folder => Environment.GetEnvironmentVariable("DALTARA_DATA") ?? "data";

        private Notificacion notificacion;

        public void SaveText(string filename, string text)
        {
            Directory.CreateDirectory(Folder);
            File.WriteAllText(Path.Combine(Folder, filename), text);
        }

        public string LoadText(string filename)
        {
            string path = Path.Combine(Folder, filename);
            return File.Exists(path) ? File.ReadAllText(path) : null;
        }

        public void LogText(string text)
        {
            Directory.CreateDirectory(Folder);
            File.AppendAllText(Path.Combine(Folder, "log.txt"), DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss ") + text + Environment.NewLine);
        }

        public void SetNotificacion(Notificacion notificacion)
        {
            this.notificacion = notificacion;
        }

        public Notificacion GetNotificacion()
        {
            return notificacion;
        }

        public ICustomWebAuthenticator GetWebAuth()
        {
            return new CustomWebAuthenticator();
        }

        public RoundToolbarItem setToolBarItem(byte[] bytes)
        {
            return new RoundToolbarItem { IconImageSource = ImageSource.FromStream(() => new MemoryStream(bytes)), UseOriginalImage = true };
        }
    }
}
