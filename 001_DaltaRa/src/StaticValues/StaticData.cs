/*
 * App-wide settings held in mutable static fields: feature flags, the company id and workflow
 * code, service base addresses and shared JSON options. USA_CLAVE_UNICA gates
 * ClaveUnicaManager.ClaveUnicaLogout, which reads it on each call.
 */
using System.Globalization;
using Newtonsoft.Json;

namespace DaltaRa.StaticValues
{
    public static class StaticData
    {
        public static string NOMBE_APP = "Portal Funcionarios";
        public static bool AZURE_LOGIN = false;

        public static bool USA_CLAVE_UNICA = false;

        public static bool TIENE_INTRO = true;
        public static int ID_EMPRESA = 15;
        public static string WORKFLOW_CODE = "WF-CYD-001";


        //Prod
        public static string API_RRHH = "https://rrhh-api.example/api/";
        public static string LOGIN_API = "https://codeauth.example/";
        public static string API_KEY = "YOUR_API_KEY";
        public static string API_WORKFLOW = "https://workflow.example/api/v1/";
        public static string API_CASINO = "https://casino.example/api/v1/";
        public static string API_URL = "https://api.example/api/v1/";


        public static int VERSION_PRUEBA = 0;


        public static string TRANSVERSAL_API_URL = "https://autorizationcore-dev.example/api/";
        public static string LOGIN_RUT_URL = "https://login-api.example/api/Login/LoginWithRut";
        public static string FERIADOS_URL = "https://apis.digital.gob.cl/fl/feriados/";

        /// <summary>
        /// FileManager uses these options when reading saved JSON. Null values and unknown members
        /// are skipped, and the fixed en-US culture makes numbers and dates parse the same way
        /// whatever the device locale.
        /// </summary>
        public static JsonSerializerSettings JSON_SETTINGS = new JsonSerializerSettings()
        {
            NullValueHandling = NullValueHandling.Ignore,
            MissingMemberHandling = MissingMemberHandling.Ignore,
            Culture = new CultureInfo("en-US")
        };
    }
}
