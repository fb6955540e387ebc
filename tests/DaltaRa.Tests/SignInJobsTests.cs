/*
 * Walks the sign-in flows through the text-driven phone: the e-mailed code, the login page's image
 * sign-in, a stored session with a valid or expired token, and push notifications. Tests read
 * results from the last alert, from the screen text after each command, and from the session that
 * FileManager reads back.
 */
using System;
using System.Collections.Generic;
using System.IdentityModel.Tokens.Jwt;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using DaltaRa.Manager;
using DaltaRa.Platform;
using DaltaRa.StaticValues;
using Plugin.FirebasePushNotification;
using Xunit;

namespace DaltaRa.Tests
{
    public class SignInJobsTests : AppTest
    {
        /// <summary>
        /// Null when no alert has been shown yet.
        /// </summary>
        static string AlertTitle() => TextScreen.LastAlert?.Title;

        [Fact]
        public void Sign_in_by_e_mailed_code_alerts_on_empty_unknown_and_wrong_input_then_opens_the_members_area()
        {
            // No stored session, so the app starts in the public area.
            Start();
            Do("tap Ingresar");
            // Empty, unknown and then known addresses: only the last sends a code, and each
            // refusal is dismissed with ok before the next try.
            Do("tap Enviar código");
            Assert.Equal("Debe ingresar un correo válido", AlertTitle());
            Do("ok");
            Do("type Rut_Text nadie@example.com");
            Do("tap Enviar código");
            Assert.Equal("El correo ingresado no es válido", AlertTitle());
            Do("ok");
            Do("type Rut_Text ana@example.com");
            Do("tap Enviar código");
            Do("tap Iniciar sesión");
            Assert.Equal("Debe ingresar un código válido", AlertTitle());
            Do("ok");
            Do("type CodigoText abc");
            Do("tap Iniciar sesión");
            Assert.Equal("No se ha podido validar el código", AlertTitle());
            Do("ok");
            // The six-digit code is read from the sent-mail log for that address.
            string code = Regex.Match(Mail.ToString(), @"ana@example.com: (\d{6})").Groups[1].Value;
            Do("type CodigoText " + code);
            // The login endpoint is swapped out and restored so the same code is tried twice: the
            // failed request must leave no error or loading text on screen, and the code still
            // works afterwards.
            string api = StaticData.LOGIN_API;
            StaticData.LOGIN_API = "http://127.0.0.1:1/";   // nothing listens there: the request fails
            string screen = Do("tap Iniciar sesión");
            Assert.DoesNotContain("ERROR", screen);
            Assert.DoesNotContain("(loading)", screen);
            Assert.Equal("Se ha producido un error inesperado", AlertTitle());
            Do("ok");
            StaticData.LOGIN_API = api;
            screen = Do("tap Iniciar sesión");
            // A successful sign-in lands on the Portada page with its news and stores user 101's
            // session.
            Assert.Contains("PAGE Portada", screen);
            Assert.Contains("Corte programado de energía", screen);
            Assert.Equal("101", FileManager.GetInfoUsuario().loginUserInfo.userId);
        }

        [Fact]
        public void Sign_in_through_ClaveUnica_from_the_login_page_opens_the_members_area()
        {
            Start();
            Do("tap Ingresar");
            // Tapping the image completes the sign-in and opens the members area as a different
            // user than the stored one.
            string screen = Do("tap claveUnicaImage");
            Assert.Contains("PAGE Portada", screen);
            Assert.Equal("bruno.rojas@example.com", FileManager.GetInfoUsuario().loginUserInfo.email);
        }

        [Fact]
        public void A_stored_session_opens_the_members_area_and_an_expired_one_signs_out_to_the_public_area()
        {
            string screen = Start(userId: 101);
            Assert.Contains("PAGE Portada", screen);
            Assert.Contains("Corte programado de energía", screen);
            // A valid stored session opens without any alert.
            Assert.Null(TextScreen.Alert);

            var login = Store.LoginJson(Store.User(101));
            // The same user record, but with a token that expired a minute ago, is written
            // straight into the session file before a fresh start.
            login["token"] = new JwtSecurityTokenHandler().WriteToken(new JwtSecurityToken(expires: DateTime.UtcNow.AddMinutes(-1)));
            File.WriteAllText(Path.Combine(DataFolder, "AlteNoMas.User.txt"), login.ToJsonString());
            Start();
            Assert.Equal("Su sesión ha expirado", AlertTitle());
            screen = Do("ok");
            // Dismissing the expiry alert lands on the public news page with the session file
            // removed.
            Assert.Contains("PAGE Noticias Recientes", screen);
            Assert.Null(FileManager.GetInfoUsuario());
        }

        [Fact]
        public void Push_sends_the_device_token_and_an_opened_notification_opens_its_screen()
        {
            Start(userId: 101);
            // Starting signed in sends the device's push token to the server, which stores it on
            // the user.
            Assert.Equal(CrossFirebasePushNotification.Current.Token, Store.User(101)["deviceToken"]?.ToString());
            // Opened from the tray while the app is in the background: Android delivers it before the resume.
            Do("pause");
            // The notification arrives while paused, and the resume then shows the screen it
            // points to, news item 4 under Portada.
            Do("push 20 4");
            string screen = Do("resume");
            Assert.Contains("NAV Portada > Noticia", screen);
            Assert.Contains("Semana de la vida sana", screen);
            Do("back");
            // After a wait, a notification in the foreground navigates directly, without a resume.
            Do("wait 3");
            screen = Do("push 30 85");
            Assert.Contains("NAV Portada > Calendario institucional", screen);

            // A notification received in the foreground, or acted on, without a link.
            var push = CrossFirebasePushNotification.Current;
            // The plugin's private event fields are read by reflection and invoked with data that
            // has no link; with no assertion, the test only requires that neither handler throws.
            foreach (var name in new[] { "OnNotificationReceived", "OnNotificationAction" })
                ((EventHandler<FirebasePushNotificationDataEventArgs>)push.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(push))
                    (push, new FirebasePushNotificationDataEventArgs(new Dictionary<string, object> { { "funcionalidad", "10" } }));
        }
    }
}
