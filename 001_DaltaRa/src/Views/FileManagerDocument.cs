/*
 * Holds a bindable item with a title, body text, an icon and an observable collection of child
 * items of the same type, so items can nest into a tree. Setting Archivos, Titulo, Cuerpo or Icono
 * raises PropertyChanged with that property's name; writing the public fields directly sends no
 * notification.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using Xamarin.Forms;

namespace DaltaRa.Views
{
    public class FileManagerDocument : INotifyPropertyChanged
    {
        private string _titulo;
        public string urlArchivo;
        public string nombreArchivo;
        public string categoria;
        private ObservableCollection<FileManagerDocument> _archivos;

        public ObservableCollection<FileManagerDocument> Archivos
        {
            get { return _archivos; }
            // Only replacing the whole collection raises this; items added to or removed from it
            // are reported by ObservableCollection's own events.
            set { _archivos = value; RaisedOnPropertyChanged("Archivos"); }
        }
        public string Titulo
        {
            get { return _titulo; }
            set { _titulo = value; RaisedOnPropertyChanged("Titulo"); }
        }
        /// <summary>
        /// Writing this field bypasses Cuerpo and leaves bound views stale.
        /// </summary>
        public string cuerpo;
        public string Cuerpo {
            get { return cuerpo; }
            set { cuerpo = value; RaisedOnPropertyChanged("Cuerpo"); }
        }

        private ImageSource _icono;

        public ImageSource Icono
        {
            get { return _icono; }
            set { _icono = value;RaisedOnPropertyChanged("Icono"); }
        }


        public event PropertyChangedEventHandler PropertyChanged;

        public void RaisedOnPropertyChanged(string _PropertyName)
        {
            // With no subscribers the handler is null, so the call does nothing.
            if (PropertyChanged != null)
                PropertyChanged.Invoke(this, new PropertyChangedEventArgs(_PropertyName));
        }
    }
}
