using Newtonsoft.Json;

namespace DaltaRa.Views
{
    /// <summary>
    /// The token endpoint's answer to an authorization code.
    /// </summary>
    public class UserToken
    {
        [JsonProperty("access_token")]
        public string AccessToken { get; set; }

        [JsonProperty("id_token")]
        public string IdToken { get; set; }
    }
}
