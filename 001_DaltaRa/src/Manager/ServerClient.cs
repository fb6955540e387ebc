/*
 * Wraps HTTP GET, DELETE and POST calls and reports each outcome as a RespuestaServer holding the
 * status code and, only for 200, the body text. The authenticated methods read the stored user
 * through FileManager and check the JWT expiry before sending. A missing or expired token, or a
 * 401 reply, clears the stored user and broadcasts "Logout" through MessagingCenter. Any exception
 * inside a call yields the preset BadRequest result with no body. GetFinalFile is separate: it
 * serves a file from a fixed local folder as an HttpResponseMessage.
 */
using Newtonsoft.Json;
using System;
using System.IdentityModel.Tokens.Jwt;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace DaltaRa.Manager
{
    public static class ServerClient
    {
        /// <summary>
        /// Only decodes the token and compares its expiry with the current UTC time; it does not
        /// check the signature. A malformed string makes ReadToken throw, which the callers' try
        /// blocks turn into a BadRequest result.
        /// </summary>
        public static bool ValidateToken(string token)
        {
            var handler = new JwtSecurityTokenHandler();
            var jsonToken = handler.ReadToken(token) as JwtSecurityToken;

            if (jsonToken == null)
            {
                return false;
            }
            else
            {
                var validTo = jsonToken.ValidTo;

                if(DateTime.UtcNow > validTo)
                {
                    return false;
                }
            }

            return true;
        }

        public async static Task<RespuestaServer> OperarMetodoGet(string url)
        {
            RespuestaServer resp = new RespuestaServer();
            // BadRequest is preset so that the catch block, which returns resp unchanged, reports
            // any thrown exception (network failure, bad URL, unreadable token) as BadRequest with
            // a null respuesta.
            resp.statusCode = System.Net.HttpStatusCode.BadRequest;

            // A new client is created per call and disposed when the method returns.
            using var client = new HttpClient();
            try
            {
                // An expired token signs the user out before any request goes out, and with no stored
                // user nothing goes out either. The caller then gets Unauthorized with no body.
                var info = FileManager.GetInfoUsuario();
                if(info == null || !ValidateToken(info.token))
                {
                    if (FileManager.GetInfoUsuario() != null)
                    {
                        MessagingCenter.Send<Application>(Application.Current, "Logout");
                        FileManager.WriteInfoUsuario("");
                    }
                    
                    return new RespuestaServer { statusCode = HttpStatusCode.Unauthorized };
                }

                // The token is read again from storage rather than taken from info, so it is the
                // value stored at this moment.
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", FileManager.GetInfoUsuario().token);
                using var responseMessage = await client.GetAsync(url);

                resp.statusCode = responseMessage.StatusCode;

                // Only exactly 200 fills respuesta; a 201 or 204 keeps the server's status but
                // leaves respuesta null.
                if (responseMessage.StatusCode == HttpStatusCode.OK)
                {
                    var content = await responseMessage.Content.ReadAsStringAsync();
                    resp.respuesta = content;
                }
                else if(responseMessage.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                {
                    // A 401 from the server ends the session locally the same way an expired token
                    // does, and resp still carries Unauthorized back to the caller.
                    if (FileManager.GetInfoUsuario() != null)
                    {
                        FileManager.WriteInfoUsuario("");
                        Xamarin.Forms.MessagingCenter.Send<Xamarin.Forms.Application>(Xamarin.Forms.Application.Current, "Logout");
                    }
                }

                return resp;
            }
            catch (Exception e)
            {
                return resp;
            }
        }

        /// <summary>
        /// Sends no Authorization header and ignores the stored user, so a 401 here is only
        /// returned and never clears the session or sends "Logout".
        /// </summary>
        public async static Task<RespuestaServer> OperarMetodoGetNoAuth(string url)
        {
            RespuestaServer resp = new RespuestaServer();
            resp.statusCode = System.Net.HttpStatusCode.BadRequest;

            using var client = new HttpClient();
            try
            {
                using var responseMessage = await client.GetAsync(url);

                resp.statusCode = responseMessage.StatusCode;

                if (responseMessage.StatusCode == HttpStatusCode.OK)
                {
                    var content = await responseMessage.Content.ReadAsStringAsync();
                    resp.respuesta = content;
                }

                return resp;
            }
            catch (Exception e)
            {
                return resp;
            }
        }

        public async static Task<RespuestaServer> OperarMetodoDelete(string url)
        {
            RespuestaServer resp = new RespuestaServer();
            resp.statusCode = System.Net.HttpStatusCode.BadRequest;

            using var client = new HttpClient();
            try
            {
                var info = FileManager.GetInfoUsuario();
                // Same gate as the GET call: no stored user means Unauthorized with nothing sent,
                // and an expired token also clears storage and sends "Logout" first.
                if (info == null || !ValidateToken(info.token))
                {
                    if (FileManager.GetInfoUsuario() != null)
                    {
                        FileManager.WriteInfoUsuario("");
                        MessagingCenter.Send<Application>(Application.Current, "Logout");
                    }
                    return new RespuestaServer { statusCode = HttpStatusCode.Unauthorized };
                }

                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", FileManager.GetInfoUsuario().token);
                // The status and body handling after this point follow the GET call: body kept
                // only on 200, and session cleared on 401.
                using var responseMessage = await client.DeleteAsync(url);

                resp.statusCode = responseMessage.StatusCode;

                if (responseMessage.StatusCode == HttpStatusCode.OK)
                {
                    var content = await responseMessage.Content.ReadAsStringAsync();
                    resp.respuesta = content;
                }
                else if (responseMessage.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                {
                    if (FileManager.GetInfoUsuario() != null)
                    {
                        FileManager.WriteInfoUsuario("");
                        Xamarin.Forms.MessagingCenter.Send<Xamarin.Forms.Application>(Xamarin.Forms.Application.Current, "Logout");
                    }
                }

                return resp;
            }
            catch (Exception e)
            {
                return resp;
            }
        }

        public async static Task<RespuestaServer> OperarMetodoPost(string url, string jsonString)
        {
            RespuestaServer resp = new RespuestaServer();
            resp.statusCode = System.Net.HttpStatusCode.BadRequest;

            using var client = new HttpClient();
            try
            {
                var info = FileManager.GetInfoUsuario();
                // Same token gate as GET and DELETE; the request body is never sent when it fails.
                if (info == null || !ValidateToken(info.token))
                {
                    if (FileManager.GetInfoUsuario() != null)
                    {
                        FileManager.WriteInfoUsuario("");
                        MessagingCenter.Send<Application>(Application.Current, "Logout");
                    }
                    return new RespuestaServer { statusCode = HttpStatusCode.Unauthorized };
                }

                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", FileManager.GetInfoUsuario().token); 
                // jsonString is sent unchanged as UTF-8 with content type application/json;
                // serializing it is left to the caller.
                using var responseMessage = await client.PostAsync(url, new StringContent(jsonString, Encoding.UTF8, "application/json"));

                resp.statusCode = responseMessage.StatusCode;

                if (responseMessage.StatusCode == HttpStatusCode.OK)
                {
                    var content = await responseMessage.Content.ReadAsStringAsync();
                    resp.respuesta = content;
                }
                else if (responseMessage.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                {
                    if (FileManager.GetInfoUsuario() != null)
                    {
                        FileManager.WriteInfoUsuario("");
                        Xamarin.Forms.MessagingCenter.Send<Xamarin.Forms.Application>(Xamarin.Forms.Application.Current, "Logout");
                    }
                }

                return resp;
            }
            catch (Exception e)
            {
                return resp;
            }
        }

        /// <summary>
        /// Returns NotFound when the file is missing; otherwise it copies the whole file into
        /// memory and returns it as the OK response content.
        /// </summary>
        public static HttpResponseMessage GetFinalFile(string fileName)
        {
            var path = "D:\\TestShareFiles\\" + fileName;
            var response = new HttpResponseMessage();

            if (!System.IO.File.Exists(path))
            {
                response.StatusCode = HttpStatusCode.NotFound;
                return response;
            }

            System.IO.MemoryStream retval = new System.IO.MemoryStream();
            using (System.IO.FileStream file = System.IO.File.Open(path, System.IO.FileMode.Open))
            {
                // Copying into a MemoryStream lets the file handle close here while the response
                // still holds the data.
                file.CopyTo(retval);
                file.Close();
            }

            // The copy leaves the position at the end, so it is rewound; without this
            // StreamContent would read zero bytes.
            retval.Position = 0;

            response.StatusCode = HttpStatusCode.OK;
            response.Content = new StreamContent(retval);

            return response;
        }
    }

    /// <summary>
    /// Result of the ServerClient calls; respuesta holds the raw response text only when statusCode
    /// is OK and is null otherwise.
    /// </summary>
    public class RespuestaServer
    {
        public System.Net.HttpStatusCode statusCode { get; set; }
        public string respuesta { get; set; }
    }
}
