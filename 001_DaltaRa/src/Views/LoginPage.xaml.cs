/*
 * Runs a login screen with two ways in: a one-time code sent by email, or a ClaveUnica sign-in
 * whose RUT is checked against the backend. The email path takes two steps. EnviarCodigo posts the
 * address from Rut_Text and, on success, swaps the email panel for the code panel. VerificarCodigo
 * then posts that same address with the typed code, so it only works after the first step. Every
 * successful login saves the deserialized response through FileManager and replaces the
 * application's main page with a MasterPage. ProgressDialog is shown while each backend request is
 * in flight.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Microsoft.Identity.Client;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Plugin.FirebasePushNotification;
using DaltaRa.Interfaces;
using DaltaRa.Manager;
using DaltaRa.Resources;
using DaltaRa.StaticValues;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DaltaRa.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginPage : ContentPage
    {
        private readonly ICustomWebAuthenticator _customWebAuthenticator;
        private readonly Prism.Services.IPageDialogService _pageDialogService;
        private IdentityService identityService;

        private IdentityModel.Client.AuthorizeResponse authorizeResponse;

        public LoginPage()
        {
            // The XAML controls used below (BackImage, claveUnicaImage, Rut_Text and the rest)
            // exist only after InitializeComponent, so it must run before they are touched.
            this.InitializeComponent();

            identityService = new IdentityService(new RequestProvider());

            // GetBackImage is async void, so the constructor starts the download and carries on
            // without waiting. The background image appears whenever the request finishes.
            GetBackImage();
            DependencyService.Get<IFirebaseAnalyticsService>()?.SetView("Login", "");

            // Only the major part of the version string is compared. For example, "13.7" splits to
            // "13", which is below 14, so the ClaveUnica button is hidden.
            if(Device.RuntimePlatform == "iOS" && Int32.Parse(DeviceInfo.VersionString.Split('.')[0]) < 14)
            {
                claveUnicaImage.IsVisible = false;
            }
        }

        /// <summary>
        /// Step one of the email login. The backend's status code picks the outcome: 200 moves the
        /// user on to code entry, 204 means the address was rejected, and any other status shows a
        /// generic error.
        /// </summary>
        private async void EnviarCodigo()
        {
            try
            {
                AppCenterManager.setEvent("Clic Botón Login 1");
                ProgressDialog.IsVisible = true;

                HttpClient client = new HttpClient();

                JObject body = new JObject();
                body.Add("correo", Rut_Text.Text);
                body.Add("idEmpresa", StaticData.ID_EMPRESA);
                body.Add("nombreApp", StaticData.NOMBE_APP);
                HttpResponseMessage response = await client.PostAsync(StaticData.LOGIN_API + "EnviarCodigo",
                    new StringContent(body.ToString(), Encoding.UTF8, "application/json"));

                // The spinner is hidden before the status is checked, so every branch below leaves
                // it off.
                ProgressDialog.IsVisible = false;
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    // Hiding the email panel and showing the code panel is the only thing that
                    // lets the user reach LoginButton2 and VerificarCodigo.
                    CorreoContent.IsVisible = false;
                    CodigoContent.IsVisible = true;
                } else if(response.StatusCode == HttpStatusCode.NoContent)
                {
                    await DisplayAlert("El correo ingresado no es válido", "Favor validar correo antes de continuar.", "Ok");
                }else
                {
                    await DisplayAlert("Se ha producido un error inesperado", "Favor vuelve a intentarlo más tarde.", "Ok");
                }

            }
            catch (Exception e)
            {
                ProgressDialog.IsVisible = false;
                await DisplayAlert("No se ha podido enviar el código", "Verifica tu cuenta", "Ok");
            }
        }

        /// <summary>
        /// ClaveUnicaManager handles the external sign-in and returns a RUT. That RUT is then
        /// exchanged with the backend for the same login response the email path produces.
        /// </summary>
        public async Task ClaveUnica()
        {
            try
            {
                var result = await ClaveUnicaManager.ClaveUnica();
                if (result.respuestaOk)
                {
                    HttpClient client = new HttpClient();
                    JObject body = new JObject();
                    // The apiKey header is added only on this request. The email-code requests are
                    // sent without it.
                    client.DefaultRequestHeaders.Add("apiKey", StaticData.API_KEY);
                    body.Add("Rut", result.rut);
                    body.Add("IdEmpresa", StaticData.ID_EMPRESA);
                    // The spinner goes up only after the external sign-in has returned, so it
                    // covers just the backend call.
                    ProgressDialog.IsVisible = true;
                    HttpResponseMessage response = await client.PostAsync(StaticData.LOGIN_RUT_URL,
                    new StringContent(body.ToString(), Encoding.UTF8, "application/json"));

                    ProgressDialog.IsVisible = false;
                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        var loginJson = await response.Content.ReadAsStringAsync();

                        RespuestaLoginClass answer = JsonConvert.DeserializeObject<RespuestaLoginClass>(loginJson, StaticData.JSON_SETTINGS);

                        FileManager.WriteInfoUsuario(JsonConvert.SerializeObject(answer));

                        // On iOS, MasterPage becomes the root directly. On other platforms it is
                        // wrapped in a NavigationPage.
                        if (Device.RuntimePlatform == "iOS")
                        {
                            Application.Current.MainPage = new MasterPage(answer);
                        }
                        else
                        {
                            Application.Current.MainPage = new NavigationPage(new MasterPage(answer));
                        }
                    }
                    else
                    {
                        // The RUT was refused, so the ClaveUnica session is ended before the
                        // alert. The next attempt then starts from a fresh sign-in.
                        await ClaveUnicaManager.ClaveUnicaLogout();
                        await DisplayAlert("El RUT ingresado no es válido", "Favor validar RUT antes de continuar.", "Ok");
                    }
                }
                else
                {
                    // The external sign-in did not succeed, so its own message and detail are
                    // shown, and this page is popped from the navigation stack.
                    await DisplayAlert(result.mensaje, result.detalle, "Ok");
                    await Navigation.PopAsync();
                }

            }
            catch (Exception e)
            {
                // Any exception, whether from the external sign-in, the request or
                // deserialization, hides the spinner and ends the ClaveUnica session before
                // reporting a generic login error.
                ProgressDialog.IsVisible = false;
                await ClaveUnicaManager.ClaveUnicaLogout();
                await DisplayAlert(AppResources.error_inicio_sesion, "", "Ok");
            }
        }

        /// <summary>
        /// Opens the ClaveUnica logout page through the platform web authenticator. It redirects to
        /// Constants.LogoutUri and waits on Constants.RedirectUri. Any failure is swallowed.
        /// </summary>
        private async Task ClaveUnicaLogout()
        {
            try
            {
                ICustomWebAuthenticator webAuth = DependencyService.Get<ISaveAndLoad>().GetWebAuth();
                Uri BrowserUrl = new Uri("https://accounts.claveunica.gob.cl/api/v1/accounts/app/logout?redirect=" + Constants.LogoutUri);

                await webAuth.AuthenticateAsync(BrowserUrl, new Uri(Constants.RedirectUri));
            }
            catch (Exception e)
            {

            }
        }


        /// <summary>
        /// Step two of the email login. It sends the same address as EnviarCodigo along with the
        /// entered code. Any non-200 status is treated as a wrong code.
        /// </summary>
        private async void VerificarCodigo()
        {
            try
            {
                AppCenterManager.setEvent("Clic Botón Login 2");
                ProgressDialog.IsVisible = true;

                HttpClient client = new HttpClient();

                JObject body = new JObject();
                body.Add("correo", Rut_Text.Text);
                body.Add("idEmpresa", StaticData.ID_EMPRESA);
                body.Add("codigo", CodigoText.Text);
                body.Add("nombreApp", StaticData.NOMBE_APP);
                HttpResponseMessage response = await client.PostAsync(StaticData.LOGIN_API + "CodeValidatorLogin",
                    new StringContent(body.ToString(), Encoding.UTF8, "application/json"));

                ProgressDialog.IsVisible = false;
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    string result = await response.Content.ReadAsStringAsync();

                    RespuestaLoginClass answer = JsonConvert.DeserializeObject<RespuestaLoginClass>(result, StaticData.JSON_SETTINGS);

                    // The response is serialized back to JSON before it is saved, so the stored
                    // user info follows RespuestaLoginClass rather than the raw server text.
                    FileManager.WriteInfoUsuario(JsonConvert.SerializeObject(answer));

                    if (Device.RuntimePlatform == "iOS")
                    {
                        Application.Current.MainPage = new MasterPage(answer);
                    }
                    else
                    {
                        Application.Current.MainPage = new NavigationPage(new MasterPage(answer));
                    }
                }
                else
                {
                    await DisplayAlert("No se ha podido validar el código", "Verifica el código ingresado", "Ok");
                }
            }
            catch (Exception e)
            {
                ProgressDialog.IsVisible = false;
                await DisplayAlert("Se ha producido un error inesperado", "Favor vuelve a intentarlo más tarde.", "Ok");
            }

        }

        async void OnTokenUpdated(object o, FirebasePushNotificationTokenEventArgs p)
        {
        }
        /// <summary>
        /// Looks up this company's MOBILE instance settings and uses imgLogin from the first
        /// element of the "data" array as the background. On a non-200 status, a missing field or
        /// an exception, the existing image stays as it is.
        /// </summary>
        async void GetBackImage()
        {
            try
            {
                HttpClient client = new HttpClient();
                HttpResponseMessage response = await client.GetAsync(StaticData.API_URL + "Instancias/Empresa/" + StaticData.ID_EMPRESA.ToString() + "/MOBILE");

                if (response.StatusCode == HttpStatusCode.OK)
                {
                    string result = await response.Content.ReadAsStringAsync();
                    JObject json = JObject.Parse(result);
                    BackImage.Source = json.GetValue("data").First["imgLogin"].ToString();
                }

            }
            catch (Exception e)
            {

            }

        }

        /// <summary>
        /// An empty or null entry stops here with an alert. Otherwise EnviarCodigo runs without
        /// being awaited, because it is async void and reports its own errors.
        /// </summary>
        async void LoginButton_Clicked(object sender, EventArgs e)
        {
            if (string.IsNullOrEmpty(Rut_Text.Text))
            {
                await DisplayAlert("Debe ingresar un correo válido", "", "Ok");
            }
            else
            {
                EnviarCodigo();
            }
        }

        /// <summary>
        /// Same guard for the code entry. A non-empty code is sent through VerificarCodigo.
        /// </summary>
        async void LoginButton2_Clicked(object sender, EventArgs e)
        {
            if (string.IsNullOrEmpty(CodigoText.Text))
            {
                await DisplayAlert("Debe ingresar un código válido", "", "Ok");
            }
            else
            {
                VerificarCodigo();
            }
        }

        /// <summary>
        /// Fetches the mobile cover and deserializes its "data" node into Structure.Portada.
        /// Returns null on any non-200 status, so callers must check for null.
        /// </summary>
        private async Task<Structure.Portada> ObtenerPortada()
        {
            HttpClient client = new HttpClient();
            HttpResponseMessage response = await client.GetAsync(StaticData.API_URL + "Portadas/Mobile/12");

            if (response.StatusCode == HttpStatusCode.OK)
            {
                var result = await response.Content.ReadAsStringAsync();
                JObject json = JObject.Parse(result);
                string data = json.GetValue("data").ToString();
                return JsonConvert.DeserializeObject<Structure.Portada>(data, StaticData.JSON_SETTINGS);
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Rebuilds a RUT in dotted form. Existing dots and dashes are stripped, the last character
        /// becomes the suffix after a dash, and the rest is walked right to left with a dot after
        /// every third digit. For example, "123456789" gives "-9", then "678" and a dot, then "345"
        /// and a dot, then "12", for "12.345.678-9". The check on i stops a leading dot when the
        /// digit count is a multiple of three. A single character such as "5" gives "-5", and an
        /// empty string gives "".
        /// </summary>
        public string formatearRut(string rut)
        {
            try
            {
                int cont = 0;
                if (rut.Length == 0)
                {
                    return "";
                }
                else
                {
                    rut = rut.Replace(".", "");
                    rut = rut.Replace("-", "");
                    string format;
                    format = "-" + rut.Substring(rut.Length - 1);
                    for (int i = rut.Length - 2; i >= 0; i--)
                    {
                        format = rut.Substring(i, 1) + format;
                        cont++;
                        if (cont == 3 && i != 0)
                        {
                            format = "." + format;
                            cont = 0;
                        }
                    }
                    return format;
                }

            }
            catch (Exception e)
            {
                // A null input throws on Length and lands here, so null is returned unchanged.
                return rut;
            }
        }

        void Rut_Text_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Setting Text below raises TextChanged again. Detaching the handler first keeps it
            // from re-entering itself on its own edit.
            Rut_Text.TextChanged -= Rut_Text_TextChanged;

            Rut_Text.Text = formatearRut(Rut_Text.Text);

            Rut_Text.TextChanged += Rut_Text_TextChanged;
        }

        async void Rut_Text_Focused(object sender, FocusEventArgs e)
        {

        }

        void CodigoText_Focused(object sender, FocusEventArgs e)
        {
            
        }

        async void Rut_Text_Unfocused(object sender, FocusEventArgs e)
        {

        }
        void Numero_Tapped(object sender, EventArgs e)
        {
            try
            {
                // The cast assumes the event comes from a TapGestureRecognizer whose
                // CommandParameter holds the number to dial. That number is passed to the dialer
                // as a tel: URI.
                var tappedEventArgs = (TappedEventArgs)e;
                Launcher.OpenAsync("tel:" + tappedEventArgs.Parameter.ToString());
            }
            catch (FeatureNotSupportedException fbsEx)
            {
            }
            catch (Exception ex)
            {
            }
        }

        async void Link_Tapped(object sender, EventArgs e)
        {

            // Opens the web mail logon page in the browser the system prefers, outside the app.
            await Browser.OpenAsync("https://mail.customer.example/owa/auth/logon.aspx", BrowserLaunchMode.SystemPreferred);

        }

        async void claveUnicaImage_Clicked(object sender, EventArgs e)
        {
            // The tap handler awaits ClaveUnica, which already catches its own errors and shows
            // the alerts.
            await ClaveUnica();
        }

        async void politica_Tapped(object sender, EventArgs e)
        {
            // Opens the privacy policy page in the browser the system prefers.
            await Browser.OpenAsync("https://www.app.example/politica-de-privacidad", BrowserLaunchMode.SystemPreferred);
        }

    }
}
