/*
 * Contract for a generic POST that takes data and client credentials, and for a GET that returns a
 * string, with the token defaulting to empty.
 */
using System.Threading.Tasks;

namespace DaltaRa.Interfaces
{
    public interface IRequestProvider
    {
        Task<TResult> PostAsync<TResult>(string uri, string data, string clientId, string clientSecret);
        Task<string> GetAsync(string uri, string token = "");
    }
}
