using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using DaltaRa.Interfaces;
using DaltaRa.StaticValues;
using Newtonsoft.Json;

namespace DaltaRa.Manager
{
    /// <summary>
    /// HTTP calls of the sign-in flow: a form POST with the client's basic credentials, and a GET
    /// with an optional bearer token.
    /// </summary>
    public class RequestProvider : IRequestProvider
    {
        private readonly HttpClient _client = new HttpClient();

        public async Task<TResult> PostAsync<TResult>(string uri, string data, string clientId, string clientSecret)
        {
            var request = new HttpRequestMessage(HttpMethod.Post, uri)
            {
                Content = new StringContent(data, Encoding.UTF8, "application/x-www-form-urlencoded")
            };
            request.Headers.Authorization = new AuthenticationHeaderValue("Basic",
                Convert.ToBase64String(Encoding.UTF8.GetBytes(clientId + ":" + clientSecret)));
            var response = await _client.SendAsync(request);
            response.EnsureSuccessStatusCode();
            return JsonConvert.DeserializeObject<TResult>(await response.Content.ReadAsStringAsync(), StaticData.JSON_SETTINGS);
        }

        public async Task<string> GetAsync(string uri, string token = "")
        {
            var request = new HttpRequestMessage(HttpMethod.Get, uri);
            if (!string.IsNullOrEmpty(token))
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
            var response = await _client.SendAsync(request);
            response.EnsureSuccessStatusCode();
            return await response.Content.ReadAsStringAsync();
        }
    }
}
