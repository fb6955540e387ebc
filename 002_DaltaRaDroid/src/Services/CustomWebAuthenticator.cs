using System;
using System.Threading.Tasks;
using DaltaRa.Interfaces;
using Xamarin.Essentials;

namespace DaltaRa.Droid.Services
{
    /// <summary>
    /// The browser sign-in, the same as the device's WebAuthenticator.
    /// </summary>
    public class CustomWebAuthenticator : ICustomWebAuthenticator
    {
        public bool BrowserCheck()
        {
            return true;
        }

        public Task<WebAuthenticatorResult> AuthenticateAsync(Uri url, Uri callbackUrl)
        {
            return WebAuthenticator.AuthenticateAsync(url, callbackUrl);
        }
    }
}
