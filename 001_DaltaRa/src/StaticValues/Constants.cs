/*
 * Fixed settings for the browser sign-in flow: authorization, logout and token addresses, the
 * client values, the scopes and the app's redirect scheme.
 */
using Xamarin.Forms;

namespace DaltaRa.StaticValues
{
    public static class Constants
    {
        public static string APPNAME = "APPMOVIL";
        public static string AuthorizeUri = "https://auth.example/Auth/claveunica";
        public static string LogoutUri = "https://auth.example/Auth/claveunicalogout";
        public static string TokenUri = "https://demo.identityserver.io/connect/token";
        /// <summary>
        /// Static fields initialize in text order, so APPNAME must stay above this line, or the
        /// redirect becomes just ://.
        /// </summary>
        public static string RedirectUri = $"{APPNAME}://";
        public static string ClientId = "YOUR_CLIENT_ID";
        public static string ClientSecret = "YOUR_CLIENT_SECRET";
        public static string Scope = "openid profile api";

        private const string HOST = "https://auth.example";

        // Return url App
        public const string ClaveUnicaReturnUrl = "APPMOVIL://";
        public const string ClaveUnicaLogout = HOST + "/auth/claveunicalogout";
    }
}
