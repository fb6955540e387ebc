/*
 * Contract grouping several operations: storing and reading a notification, getting the web
 * authenticator, saving and loading text by file name, logging text, and building a
 * RoundToolbarItem from image bytes.
 */
using DaltaRa.Controls;
using DaltaRa.Interfaces;
using DaltaRa.Structure;

namespace DaltaRa.Manager
{
    public interface ISaveAndLoad
    {
        void SetNotificacion(Notificacion notificacion);

        ICustomWebAuthenticator GetWebAuth();

        Notificacion GetNotificacion();

        void SaveText(string filename, string text);

        string LoadText(string filename);

        void LogText(string text);

        RoundToolbarItem setToolBarItem(byte[] bytes);
    }
}
