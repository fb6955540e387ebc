/*
 * Compile-time OAuth constants for the application id, the requested API scope and the redirect
 * URI.
 */
namespace DaltaRa.Models
{
    public static class OAuthSettings
    {
        public const string ApplicationId = "YOUR_APPLICATION_ID";
        public const string Scopes = "api://YOUR_API_ID/access_as_user";
        public const string RedirectUri = "msauth://YOUR_PACKAGE_NAME/YOUR_SIGNATURE_HASH";
    }
}
