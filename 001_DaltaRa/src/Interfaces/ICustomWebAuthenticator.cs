/*
 * Contract with a boolean browser check and an async web authentication that takes a URL and a
 * callback URL.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace DaltaRa.Interfaces
{
    public interface ICustomWebAuthenticator
    {
        bool BrowserCheck();

        Task<WebAuthenticatorResult> AuthenticateAsync(Uri url, Uri callbackUrl);
    }
}
