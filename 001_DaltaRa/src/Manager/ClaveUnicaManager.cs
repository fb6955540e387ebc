/*
 * Signs a user in to ClaveÚnica in a browser, reading the run value from the redirect's
 * properties, and signs them out again. ClaveUnica builds the authorization address with
 * IdentityService, runs the browser flow and turns every outcome into a ClaveUnicaResponse instead
 * of throwing. Failures other than a user cancel also call ClaveUnicaLogout. ClaveUnicaLogout does
 * nothing unless StaticData.USA_CLAVE_UNICA is true.
 */
using DaltaRa.Interfaces;
using DaltaRa.StaticValues;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace DaltaRa.Manager
{
    public static class ClaveUnicaManager
    {
        /// <summary>
        /// Returns respuestaOk true with rut set only when the result holds run. A cancel, a
        /// missing run or any other exception gives respuestaOk false with a Spanish message and,
        /// where known, a cause in detalle.
        /// </summary>
        public static async Task<ClaveUnicaResponse> ClaveUnica()
        {
            try
            {

                WebAuthenticatorResult webAuthResult = null;
                var identityService = new IdentityService(new RequestProvider());
                var _authenticationUri = identityService.CreateAuthorizationRequest();
                // iOS goes through the platform service behind ISaveAndLoad.GetWebAuth, and other
                // platforms through Xamarin.Essentials WebAuthenticator; both return to
                // Constants.RedirectUri.
                if (Device.RuntimePlatform == "iOS")
                {
                    webAuthResult = await DependencyService.Get<ISaveAndLoad>().GetWebAuth().AuthenticateAsync(new Uri(_authenticationUri), new Uri(Constants.RedirectUri));
                }
                else
                {
                    webAuthResult = await WebAuthenticator.AuthenticateAsync(new WebAuthenticatorOptions
                    {
                        Url = new Uri(_authenticationUri),
                        CallbackUrl = new Uri(Constants.RedirectUri),
                        PrefersEphemeralWebBrowserSession = true
                    });
                }
                // A null result from either path makes this line throw, which ends in the generic
                // catch and a logout.
                System.Collections.Generic.Dictionary<string, string> propiedades = webAuthResult.Properties;
                string rut = "";
                if (propiedades.TryGetValue("run", out rut))
                {
                    return new ClaveUnicaResponse
                    {
                        mensaje = "",
                        detalle = "",
                        respuestaOk = true,
                        rut = rut
                    };
                }
                else
                {
                    // ClaveUnicaLogout catches all of its own errors, so this failure response is
                    // always returned.
                    await ClaveUnicaLogout();
                    return new ClaveUnicaResponse
                    {
                        mensaje = "Error al iniciar sesión en ClaveÚnica",
                        detalle = "",
                        respuestaOk = false
                    };
                }
            }
            catch (TaskCanceledException)
            {
                // A user cancel arrives as TaskCanceledException. This catch must stay above the
                // general one, which would otherwise take the cancel and also log out.
                return new ClaveUnicaResponse
                {
                    mensaje = "Error al iniciar sesión en ClaveÚnica",
                    detalle = "Proceso cancelado",
                    respuestaOk = false,
                };
            }
            catch (Exception)
            {
                await ClaveUnicaLogout();
                return new ClaveUnicaResponse
                {
                    mensaje = "Error al iniciar sesión en ClaveÚnica",
                    detalle = "Error inesperado",
                    respuestaOk = false
                };
            }
        }

        public static async Task ClaveUnicaLogout()
        {
            bool usaClaveUnica = StaticData.USA_CLAVE_UNICA;
            if (usaClaveUnica)
            {
                try
                {
                    // On iOS the return address is a fixed app scheme equal to
                    // Constants.RedirectUri, which the other platforms use.
                    if (Device.RuntimePlatform == "iOS")
                    {
                        Uri logoutUri = new Uri("https://accounts.claveunica.gob.cl/api/v1/accounts/app/logout?redirect=https://auth.example/auth/claveunicalogout");
                        Uri redirectUri = new Uri("APPMOVIL://");
                        await DependencyService.Get<ISaveAndLoad>().GetWebAuth().AuthenticateAsync(logoutUri, redirectUri);
                    }
                    else
                    {
                        await WebAuthenticator.AuthenticateAsync(new Uri("https://accounts.claveunica.gob.cl/api/v1/accounts/app/logout?redirect=https://auth.example/auth/claveunicalogout"), new Uri(Constants.RedirectUri));
                    }
                }
                catch (Exception)
                {
                    // Only on Android, a failed logout is retried once after a one-second pause,
                    // against the auth host's own logout endpoint; a second failure is ignored.
                    if (Device.RuntimePlatform == "Android")
                    {
                        try
                        {
                            await Task.Delay(1000);
                            await WebAuthenticator.AuthenticateAsync(new Uri("https://auth.example/auth/claveunicalogout"), new Uri(Constants.RedirectUri));
                        }
                        catch
                        {
                            // No hace nada
                        }
                    }
                }
            }

        }
    }

    /// <summary>
    /// Result of ClaveUnica: rut is set only on success, and mensaje and detalle hold Spanish text
    /// for the user on failure and are empty on success.
    /// </summary>
    public class ClaveUnicaResponse
    {
        public String mensaje { get; set; }

        public String detalle { get; set; }

        public bool respuestaOk { get; set; }

        public String rut { get; set; }
    }
}
