// Stand-in for Xamarin.Essentials' WebAuthenticator: the browser sign-in, done with an HttpClient on this
// machine. It GETs the URL, follows Location redirects until one points at the callback URL's scheme, and
// returns the parameters of that redirect's query and fragment. Each sign-in has its own cookies.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class WebAuthenticator
    {
        public static Task<WebAuthenticatorResult> AuthenticateAsync(Uri url, Uri callbackUrl)
            => AuthenticateAsync(new WebAuthenticatorOptions { Url = url, CallbackUrl = callbackUrl });

        public static async Task<WebAuthenticatorResult> AuthenticateAsync(WebAuthenticatorOptions webAuthenticatorOptions)
        {
            var url = webAuthenticatorOptions.Url;
            using (var client = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false }))
            {
                // Xamarin.Essentials lets the user sign in within a browser; here no page is
                // shown, so sign-in succeeds only if redirects alone, at most 20, reach the
                // callback scheme.
                for (var hops = 0; hops < 20; hops++)
                {
                    using (var response = await client.GetAsync(url))
                    {
                        var code = (int)response.StatusCode;
                        if (code < 300 || code > 399 || response.Headers.Location == null)
                            throw new TaskCanceledException($"The sign-in stopped at {url} ({code}) before reaching {webAuthenticatorOptions.CallbackUrl}.");
                        url = new Uri(url, response.Headers.Location);
                    }
                    if (string.Equals(url.Scheme, webAuthenticatorOptions.CallbackUrl.Scheme, StringComparison.OrdinalIgnoreCase))
                        return new WebAuthenticatorResult(Parameters(url));
                }
            }
            throw new HttpRequestException($"Too many redirects from {webAuthenticatorOptions.Url}.");
        }

        static Dictionary<string, string> Parameters(Uri uri)
        {
            var parameters = new Dictionary<string, string>();
            var text = uri.OriginalString;
            var start = text.IndexOfAny(new[] { '?', '#' });
            if (start < 0) return parameters;
            foreach (var pair in text.Substring(start + 1).Split('?', '#', '&'))
            {
                if (pair.Length == 0) continue;
                var i = pair.IndexOf('=');
                parameters[Decode(i < 0 ? pair : pair.Substring(0, i))] = i < 0 ? "" : Decode(pair.Substring(i + 1));
            }
            return parameters;
        }

        static string Decode(string s) => Uri.UnescapeDataString(s.Replace('+', ' '));
    }

    public class WebAuthenticatorOptions
    {
        public Uri Url { get; set; }
        public Uri CallbackUrl { get; set; }
        /// <summary>
        /// Ignored here; Xamarin.Essentials uses it on iOS to ask for a private browser session.
        /// </summary>
        public bool PrefersEphemeralWebBrowserSession { get; set; }
    }

    public class WebAuthenticatorResult
    {
        public WebAuthenticatorResult(Dictionary<string, string> properties) => Properties = properties;
        public Dictionary<string, string> Properties { get; }
    }
}
