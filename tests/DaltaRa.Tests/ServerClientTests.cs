/*
 * Checks the sign-in plumbing against a running test server whose base URL comes from
 * DALTARA_SERVER_URL. Each test writes a session file through FileManager, then calls ServerClient
 * and checks the status, the body, whether the session file is gone and how many Logout messages
 * were sent. The constructor readies the platform, registers SaveAndLoad as the ISaveAndLoad
 * service, and counts Logout messages in logouts, which Session resets to zero. The last test
 * checks the RUT formatting of the login page.
 */
using System;
using System.Collections.Generic;
using System.IdentityModel.Tokens.Jwt;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using DaltaRa.Droid.Services;
using DaltaRa.Manager;
using DaltaRa.Platform;
using DaltaRa.StaticValues;
using DaltaRa.Views;
using Xamarin.Forms;
using Xunit;

namespace DaltaRa.Tests
{
    /// <summary>The rules that sign-in rests on: ServerClient's token and status handling, FileManager, LoginPage.formatearRut.</summary>
    public class ServerClientTests : AppTest
    {
        /// <summary>
        /// Base of the server's versioned API, joined to endpoint paths in the tests.
        /// </summary>
        readonly string api;
        /// <summary>
        /// Number of Logout messages since the last Session call.
        /// </summary>
        int logouts;

        public ServerClientTests()
        {
            api = Environment.GetEnvironmentVariable("DALTARA_SERVER_URL") + "/api/v1/";
            Phone.Init();
            DependencyService.Register<ISaveAndLoad, SaveAndLoad>();
            Application.Current = new Application();
            // Each Logout message sent with an Application sender bumps the counter; a sign-out is
            // expected to send exactly one.
            MessagingCenter.Subscribe<Application>(this, "Logout", _ => logouts++);
        }

        /// <summary>
        /// An unsigned token carrying only an expiry: enough for the client's expiry check, but not
        /// accepted by the server.
        /// </summary>
        static string Jwt(DateTime expires) => new JwtSecurityTokenHandler().WriteToken(new JwtSecurityToken(expires: expires));

        /// <summary>
        /// Writes user 101's login record as the session, optionally with another token, and resets
        /// the logout count so each call is counted on its own.
        /// </summary>
        void Session(string token = null)
        {
            var login = Store.LoginJson(Store.User(101));
            if (token != null)
                login["token"] = token;
            FileManager.WriteInfoUsuario(login.ToJsonString());
            logouts = 0;
        }

        /// <summary>
        /// One call for each authenticated method, so a test loop can check that GET, POST and
        /// DELETE behave alike.
        /// </summary>
        static IEnumerable<Func<Task<RespuestaServer>>> Calls(string get, string post, string delete) => new Func<Task<RespuestaServer>>[]
        {
            () => ServerClient.OperarMetodoGet(get),
            () => ServerClient.OperarMetodoPost(post, "{\"UserId\":101,\"DeviceToken\":\"t\"}"),
            () => ServerClient.OperarMetodoDelete(delete),
        };

        [Fact]
        public async Task An_expired_token_signs_out_without_sending()
        {
            // Nothing listens on port 1: a request that went out would end as BadRequest.
            foreach (var call in Calls("http://127.0.0.1:1/x", "http://127.0.0.1:1/x", "http://127.0.0.1:1/x"))
            {
                // Written again on every pass because the previous call deleted the session file.
                Session(Jwt(DateTime.UtcNow.AddMinutes(-1)));
                var r = await call();
                Assert.Equal(HttpStatusCode.Unauthorized, r.statusCode);
                Assert.Null(r.respuesta);
                Assert.Null(FileManager.GetInfoUsuario());
                Assert.Equal(1, logouts);
            }
        }

        [Fact]
        public async Task A_401_from_the_server_signs_out()
        {
            // Unexpired here, but not signed by the server.
            foreach (var call in Calls(api + "Contenidos/Mobile/4", api + "Usuarios/UpdateToketDevice", api + "Comentarios/Like/Contenido/4"))
            {
                // A token five minutes from expiry passes the local check, so the request is sent
                // and the server's 401 is what clears the session.
                Session(Jwt(DateTime.UtcNow.AddMinutes(5)));
                var r = await call();
                Assert.Equal(HttpStatusCode.Unauthorized, r.statusCode);
                Assert.Null(FileManager.GetInfoUsuario());
                Assert.Equal(1, logouts);
            }
        }

        [Fact]
        public async Task A_200_gives_the_body_and_other_statuses_give_none_without_signing_out()
        {
            Session();
            var ok = await ServerClient.OperarMetodoGet(api + "Contenidos/Mobile/4");
            Assert.Equal(HttpStatusCode.OK, ok.statusCode);
            Assert.Contains("Semana de la vida sana", ok.respuesta);

            // Statuses other than 200 give a null body, here 404 and, just below, 201 Created.
            var missing = await ServerClient.OperarMetodoGet(api + "Contenidos/Mobile/999");
            Assert.Equal(HttpStatusCode.NotFound, missing.statusCode);
            Assert.Null(missing.respuesta);

            var created = await ServerClient.OperarMetodoPost(api + "Comentarios", "{\"IdContenido\":4,\"Texto\":\"Buena idea\"}");
            Assert.Equal(HttpStatusCode.Created, created.statusCode);
            Assert.Null(created.respuesta);

            // The no-auth call reaches public endpoints; a protected one answers 401, yet the
            // client neither clears the session nor sends Logout, as the last two checks show.
            var publico = await ServerClient.OperarMetodoGetNoAuth(api + "LadoPublico/Mobile/Noticias/1");
            Assert.Contains("Inauguramos el nuevo edificio institucional", publico.respuesta);
            var refused = await ServerClient.OperarMetodoGetNoAuth(api + "Contenidos/Mobile/4");
            Assert.Equal(HttpStatusCode.Unauthorized, refused.statusCode);
            Assert.Null(refused.respuesta);

            Assert.Equal("101", FileManager.GetInfoUsuario().loginUserInfo.userId);
            Assert.Equal(0, logouts);
        }

        [Fact]
        public void FileManager_keeps_the_session_and_the_introduction_flag_and_a_missing_or_unreadable_file_gives_nothing()
        {
            // Before any session is written, the readers return null, an empty holiday list and
            // false.
            Assert.Null(FileManager.GetInfoUsuario());
            Assert.Empty(FileManager.getListFeriados());
            Assert.False(FileManager.IntroduccionOk());

            Session();
            var info = FileManager.GetInfoUsuario();
            Assert.Equal(Store.User(101)["email"].ToString(), info.loginUserInfo.email);

            // An empty or malformed session file, and a malformed holiday file, read back as
            // nothing rather than throwing.
            FileManager.WriteInfoUsuario("");
            Assert.Null(FileManager.GetInfoUsuario());
            File.WriteAllText(Path.Combine(DataFolder, "AlteNoMas.User.txt"), "{ not json");
            Assert.Null(FileManager.GetInfoUsuario());
            File.WriteAllText(Path.Combine(DataFolder, "AlteNoMas.Feriados.txt"), "{ not json");
            Assert.Empty(FileManager.getListFeriados());

            FileManager.SetIntroduccionOk();
            Assert.True(FileManager.IntroduccionOk());
        }

        [Fact]
        public void LoginPage_formatearRut_groups_the_digits_by_thousands_before_the_check_digit()
        {
            StaticData.API_URL = api;
            var page = Phone.Invoke(() => new LoginPage());
            // The last character is the check digit after a hyphen, and the rest is grouped in
            // threes from the right: 123456785 gives 12.345.678-5 and 1234567 gives 123.456-7.
            // Input that is already formatted comes back unchanged, and empty and null pass
            // through.
            Assert.Equal("12.345.678-5", page.formatearRut("123456785"));
            Assert.Equal("12.345.678-5", page.formatearRut("12.345.678-5"));
            Assert.Equal("1.234.567-K", page.formatearRut("1234567-K"));
            Assert.Equal("123.456-7", page.formatearRut("1234567"));
            Assert.Equal("", page.formatearRut(""));
            Assert.Null(page.formatearRut(null));
        }
    }
}
