using System;
using DaltaRa.Droid.Services;
using DaltaRa.Interfaces;
using DaltaRa.Manager;
using DaltaRa.Platform;
using DaltaRa.StaticValues;
using DaltaRa.Views;
using Xamarin.Forms;

namespace DaltaRa.Droid
{
    /// <summary>
    /// The app's start on this machine, doing the Android MainActivity's part: Forms on the platform
    /// stand-in, the app's platform services, the back-end URLs from the settings, then the App.
    /// </summary>
    public static class MainActivity
    {
        public static void Main()
        {
            OnCreate();
            TextScreen.Run(Console.In, Console.Out);
        }

        public static App OnCreate()
        {
            string server = (Environment.GetEnvironmentVariable("DALTARA_SERVER_URL") ?? "http://127.0.0.1:5080").TrimEnd('/') + "/";
            StaticData.LOGIN_API = server + "codeauth/";
            StaticData.API_URL = server + "api/v1/";
            StaticData.API_RRHH = server + "rrhh/api/";
            StaticData.API_WORKFLOW = server + "workflow/api/v1/";
            StaticData.API_CASINO = server + "casino/api/v1/";
            StaticData.TRANSVERSAL_API_URL = server + "transversal/api/";
            StaticData.LOGIN_RUT_URL = server + "login-api/api/Login/LoginWithRut";
            StaticData.FERIADOS_URL = server + "feriados/";
            Constants.AuthorizeUri = server + "Auth/claveunica";
            Constants.LogoutUri = server + "Auth/claveunicalogout";

            Phone.Init();
            DependencyService.Register<ISaveAndLoad, SaveAndLoad>();
            DependencyService.Register<ICloseApplication, CloseApplication>();
            DependencyService.Register<IFirebaseAnalyticsService, FirebaseAnalyticsService>();
            DependencyService.Register<IMediaService, MediaService>();
            DependencyService.Register<ICustomWebAuthenticator, CustomWebAuthenticator>();
            return Phone.Start(() => (App)(Application.Current = new App()));
        }
    }
}
