// Stand-in for Xamarin.Essentials' Launcher, Browser and Share: each shows its URI through Xamarin.Forms'
// Device.OpenUri (the platform stand-in prints `OPEN <uri>`).
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Xamarin.Essentials
{
    public enum BrowserLaunchMode { SystemPreferred }

    public static class Launcher
    {
        public static Task OpenAsync(string uri) => OpenAsync(new Uri(uri));
        public static Task OpenAsync(Uri uri) { Device.OpenUri(uri); return Task.CompletedTask; }
    }

    public static class Browser
    {
        public static Task OpenAsync(string uri, BrowserLaunchMode launchMode = BrowserLaunchMode.SystemPreferred) => OpenAsync(new Uri(uri), launchMode);
        public static Task OpenAsync(Uri uri, BrowserLaunchMode launchMode = BrowserLaunchMode.SystemPreferred) => Launcher.OpenAsync(uri);
    }

    public static class Share
    {
        /// <summary>
        /// Xamarin.Essentials offers the file on a share sheet; this ignores Title and opens the
        /// path as a URI.
        /// </summary>
        public static Task RequestAsync(ShareFileRequest request) => Launcher.OpenAsync(new Uri(request.File.FullPath));
    }

    public class ShareFileRequest
    {
        public string Title { get; set; }
        public ShareFile File { get; set; }
    }

    public class ShareFile : FileBase
    {
        public ShareFile(string fullPath) : base(fullPath) { }
    }
}
